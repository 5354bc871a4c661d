/*
 * Checks the highlights page and the video page through a scripted phone session. The highlights
 * test changes a seeded price under the exchange's lock and then waits. This shows that the page
 * keeps refreshing while it is open, through a failed load and a visit to a market, and stops once
 * it is closed. The video tests check that each channel button plays a stream for the signed-in
 * user, and that closing the page or putting the app to sleep releases the player.
 */
using System.Linq;
using Android;
using LibVLCSharp.Forms.Shared;
using ObdeRix;
using Xamarin.Forms;
using Xunit;

namespace ObdeRix.Tests
{
    public class HighlightsVideoTests
    {
        static void SetBack(PhoneSession phone, double price)
        {
            lock (phone.Exchange.Gate)
                phone.Exchange.Market("1.300002").runners[0].back[0] = new[] { price, 100.0 };
            phone.Do("wait 6");
        }

        [Fact]
        public void HighlightsListMostMatchedFirstWithPricesAndOpenMarkets()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("punter", "punter123");
                phone.Do("tap btnCloseit", "tap btnHighlights", "wait 5");

                // Liverpool v Everton is expected ahead of Arsenal v Chelsea, each followed by
                // back and lay pairs for its three runners.
                Assert.Equal(new[] { "Liverpool v Everton", "[1.5]", "[1.52]", "[4.5]", "[4.6]", "[7.4]", "[7.6]", "Arsenal v Chelsea", "[2.2]", "[2.24]", "[3.6]", "[3.7]", "[3.4]", "[3.5]" },
                    phone.Lines("Soccer", "Cricket"));
                Assert.Equal("Djokovic v Alcaraz", phone.Lines("Tennis")[0]);
                Assert.Equal(new[] { "India v Australia", "[1.9]", "[1.92]" }, phone.Lines("Cricket").Take(3));

                lock (phone.Exchange.Gate)
                    phone.Exchange.Market("1.300002").runners[0].back[0] = new[] { 1.55, 100.0 };
                phone.Do("wait 5");
                Assert.Equal("[1.55]", phone.Lines("Liverpool v Everton")[0]);

                var page = (ObdeRix.ModalPages.Highlights)Phone.TopPage();
                // A load made while the network is off must not stop the refresh: once the network
                // is back, the next price change still appears.
                phone.Network(false);
                Phone.Loop.Invoke(() => page.LoadMarkets());
                phone.Do("wait 1");
                phone.Network(true);
                SetBack(phone, 1.6);
                Assert.Equal("[1.6]", phone.Lines("Liverpool v Everton")[0]);

                // Opening a market from the list and coming back must not stop the refresh either.
                var market = phone.Do("tap Arsenal v Chelsea");
                Assert.StartsWith("--- MarketPage ---", market);
                Assert.Contains(" Arsenal v Chelsea - Match Odds", phone.Do("wait 1"));
                phone.Do("back");
                SetBack(phone, 1.65);
                Assert.Equal("[1.65]", phone.Lines("Liverpool v Everton")[0]);

                // Leaving the page does stop it. After the next change to 1.7, the Liverpool back
                // button, which is the first child of the first row in the soccer grid, still
                // shows 1.65.
                phone.Do("back");
                SetBack(phone, 1.7);
                var liverpoolBack = (Button)page.FindByName<Grid>("gridSoccer").Children.OfType<StackLayout>().First().Children[0];
                Assert.Equal("1.65", liverpoolBack.Text);
            }
        }

        [Fact]
        public void VideoChannelsPlayTheUsersStreamAndCloseReleasesThePlayer()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("punter", "punter123");
                // Each channel's stream address is built from the lower-cased channel name and the
                // signed-in user's name.
                Assert.StartsWith("--- vedioplaying ---", phone.Do("tap btnVideo"));
                var page = (vedioplaying)Phone.TopPage();
                foreach (var channel in new[] { "C1", "C2", "C3", "R1", "R2", "S1", "S2", "T1", "T2" })
                    Assert.Contains("myvideo: rtmp://s1.videofeed.example/v/" + channel.ToLower() + ".stream?user=Pat Punter&p=mobile", phone.Do("tap " + channel));

                // Going back to the main page clears the player from the video element.
                Assert.StartsWith("--- MainPage ---", phone.Do("tap <"));
                Assert.Null(page.FindByName<MediaPlayerElement>("myvideo").MediaPlayer);
            }
        }

        [Fact]
        public void SleepStopsTheVideoAndResumeWakesTheApp()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("punter", "punter123");
                phone.Do("tap btnVideo", "tap S1");
                var player = ((vedioplaying)Phone.TopPage()).FindByName<MediaPlayerElement>("myvideo");
                Assert.NotNull(player.MediaPlayer);

                // Sleep sets the app's sleep flag, clears the player and removes it from the
                // screen; resume clears the flag again.
                phone.Do("sleep");
                Assert.True(globals.Isapponsleep);
                Assert.Null(player.MediaPlayer);
                Assert.DoesNotContain("myvideo:", phone.Screen);

                phone.Do("resume");
                Assert.False(globals.Isapponsleep);
            }
        }
    }
}
