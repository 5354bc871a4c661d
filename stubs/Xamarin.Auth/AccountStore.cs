// Stand-in for the Xamarin.Auth package (not served by any registry here): only the members the
// app calls. Accounts are kept per service in a small JSON file under the user's local
// application data folder, so a saved account is still there on the next start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
    }

    public class AccountStore
    {
        readonly string path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "Xamarin.Auth", "accounts.json");

        public static AccountStore Create()
        {
            return new AccountStore();
        }

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            var all = Read();
            return all.TryGetValue(serviceId, out var accounts) ? accounts : new List<Account>();
        }

        public void Save(Account account, string serviceId)
        {
            var all = Read();
            if (!all.TryGetValue(serviceId, out var accounts))
                all[serviceId] = accounts = new List<Account>();
            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Add(account);
            Write(all);
        }

        public void Delete(Account account, string serviceId)
        {
            var all = Read();
            if (all.TryGetValue(serviceId, out var accounts))
            {
                accounts.RemoveAll(a => a.Username == account.Username);
                Write(all);
            }
        }

        Dictionary<string, List<Account>> Read()
        {
            if (!File.Exists(path))
                return new Dictionary<string, List<Account>>();
            return JsonConvert.DeserializeObject<Dictionary<string, List<Account>>>(File.ReadAllText(path))
                ?? new Dictionary<string, List<Account>>();
        }

        void Write(Dictionary<string, List<Account>> all)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(all));
        }
    }
}
