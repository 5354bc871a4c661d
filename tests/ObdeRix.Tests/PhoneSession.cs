using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android;
using ExchangeServer;
using Microsoft.AspNetCore.Builder;

namespace ObdeRix.Tests
{
    /// <summary>
    /// The exchange stand-in on a free loopback port, fresh from its seed, and the app launched
    /// through the phone stand-in, pointed at it; everything the program prints is kept.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        static readonly string dataHome = Directory.CreateTempSubdirectory("obderix").FullName;
        readonly WebApplication server;
        readonly StringWriter output = new StringWriter();
        public readonly Exchange Exchange;
        public string Screen;

        public PhoneSession()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            server = Server.Start(0, out Exchange);
            Network(true);
            Console.SetOut(TextWriter.Synchronized(output));
            Console.SetError(Console.Out);
            Launch();
        }

        public string Output => output.ToString();

        public string Launch() => Screen = Phone.Launch();

        /// <summary>Cuts the app off from the exchange, or joins it to it again.</summary>
        public void Network(bool up) =>
            HttpClient.DefaultProxy = new System.Net.WebProxy(up ? Server.Address(server) : "http://127.0.0.1:1");

        public string Do(params string[] commands)
        {
            foreach (var command in commands)
                Screen = Phone.Do(command);
            return Screen;
        }

        public string SignIn(string username, string password) =>
            Do("type txtUsername " + username, "type txtPassword " + password, "tap btnLogin", "wait 1");

        /// <summary>Opens a market from the home list, picking a sport, an event and a market.</summary>
        public string OpenMarket(int sport, int eventIndex, int market)
        {
            Do("tap btnCloseit", "pick listNavigation " + sport, "pick listNavigation " + eventIndex, "pick listNavigation " + market);
            return Do("wait 2");
        }

        /// <summary>Places a bet at the exchange as another device of the user would.</summary>
        public void PlaceElsewhere(string username, string marketId, long selectionId, Side side, double price, double size)
        {
            lock (Exchange.Gate)
            {
                Exchange.Place(Exchange.User(username), new ExchangePlaceInstruction
                {
                    marketid = marketId,
                    placeInstructions = new List<PlaceInstruction>
                    {
                        new PlaceInstruction { SelectionId = selectionId, Side = side, LimitOrder = new LimitOrder { Price = price, Size = size } }
                    }
                });
            }
        }

        /// <summary>The lines of the screen between two lines that start with the given texts.</summary>
        public string[] Lines(string from, string to = null)
        {
            var lines = Screen.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).ToList();
            var start = lines.FindIndex(l => l.StartsWith(from));
            if (start < 0)
                return new string[0];
            var end = to == null ? lines.Count : lines.FindIndex(start + 1, l => l.StartsWith(to));
            return lines.Skip(start + 1).Take((end < 0 ? lines.Count : end) - start - 1).ToArray();
        }

        public void Dispose()
        {
            Phone.Do("quit");
            server.StopAsync().Wait();
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
        }
    }
}
