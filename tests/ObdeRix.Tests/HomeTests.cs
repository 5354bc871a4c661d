/*
 * Drives the app's home screen through PhoneSession and checks it by the printed screen text. It
 * covers the navigation list of sports, competitions, events and markets, the balance panel, and
 * the side menu. Each test builds its own PhoneSession, which starts a new exchange server, so
 * bets placed in one test do not reach another. Lines(from, to) returns the rows after the first
 * line starting with from and before the next line starting with to, which is how each assertion
 * isolates one list or value.
 */
using ObdeRix;
using Xunit;

namespace ObdeRix.Tests
{
    public class HomeTests
    {
        [Fact]
        public void BrowseTheSportsTreeAndBackAgain()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("punter", "punter123");
                // The menu is open right after sign-in, as the announcement test sees Logout
                // there, so it is closed before the navigation list is read.
                phone.Do("tap btnCloseit");
                Assert.Equal(new[] { "  [0] Soccer", "  [1] Tennis", "  [2] Cricket", "  [3] Horse Racing" }, phone.Lines("listNavigation:", "["));

                // Picks Soccer, then its first competition; stepping back below shows that this
                // level is English Premier League.
                phone.Do("pick listNavigation 0", "pick listNavigation 0");
                Assert.Equal(new[] { "  [0] Arsenal v Chelsea", "  [1] Liverpool v Everton" }, phone.Lines("listNavigation:", "["));
                phone.Do("pick listNavigation 1");
                Assert.Equal(new[] { "  [0] Match Odds" }, phone.Lines("listNavigation:", "["));
                var screen = phone.Do("pick listNavigation 0");
                Assert.StartsWith("--- MarketPage ---", screen);
                Assert.Contains(" Liverpool v Everton - Match Odds", screen);

                // Each back climbs one level, and the list must show that level's items again
                // rather than stay on the market.
                phone.Do("back");
                Assert.Equal(new[] { "  [0] Match Odds" }, phone.Lines("listNavigation:", "["));
                phone.Do("back");
                Assert.Equal(new[] { "  [0] Arsenal v Chelsea", "  [1] Liverpool v Everton" }, phone.Lines("listNavigation:", "["));
                phone.Do("back");
                Assert.Equal(new[] { "  [0] English Premier League" }, phone.Lines("listNavigation:", "["));
                phone.Do("back");
                Assert.Equal("  [3] Horse Racing", phone.Lines("listNavigation:", "[")[3]);

                // Horse Racing is index 3 at the top level, and its first entry lists a single
                // race.
                phone.Do("pick listNavigation 3", "pick listNavigation 0");
                Assert.Equal(new[] { "  [0] 2m Hcap" }, phone.Lines("listNavigation:", "["));
            }
        }

        [Fact]
        public void FundsFollowABetPlacedElsewhereWithinOneRefresh()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("punter", "punter123");
                Assert.Equal(new[] { "100,000" }, phone.Lines("Balance", "Liability"));

                // The bet goes straight into the exchange, not through the app, so the new balance
                // can only reach the screen through the app's own refresh.
                phone.PlaceElsewhere("punter", "1.100001", 11, Side.BACK, 1.9, 1000);
                // Ten seconds is the allowed window. A back of 1,000 at 1.9 takes the stake out,
                // so 100,000 becomes 99,000 and liability reads -1,000.
                phone.Do("wait 10");

                Assert.Equal(new[] { "99,000" }, phone.Lines("Balance", "Liability"));
                Assert.Equal("-1,000", phone.Lines("Liability")[0]);
            }
        }

        [Fact]
        public void AnnouncementShowsInTheMenuAfterSignIn()
        {
            using (var phone = new PhoneSession())
            {
                var screen = phone.SignIn("punter", "punter123");

                Assert.Contains("[Logout] btnLogout", screen);
                Assert.Contains("Welcome to ObdeRix! Cricket line markets are open for India v Australia.", screen);
            }
        }

        [Fact]
        public void MenuListsMarketsWithOpenBetsUnderTheirSport()
        {
            using (var phone = new PhoneSession())
            {
                // A lay of 500 at 3.7 risks 500 × (3.7 − 1) = 1,350, which the menu shows as (
                // -1,350 ) beside the market.
                phone.PlaceElsewhere("punter", "1.300001", 43, Side.LAY, 3.7, 500);
                phone.SignIn("punter", "punter123");
                phone.Do("tap btnCloseit", "tap btnMenu");

                Assert.Equal(new[] { "  Soccer", "[Arsenal v Chelsea Match Odds  ( -1,350 )]" }, phone.Lines("[Video]", "[Logout]"));
                var screen = phone.Do("tap Arsenal v Chelsea Match Odds  ( -1,350 )");
                Assert.StartsWith("--- MarketPage ---", screen);
                Assert.Contains(" Arsenal v Chelsea - Match Odds", screen);

                phone.Do("back", "tap btnMenu");
                // btnCloseit hides the menu, so its Logout entry leaves the screen.
                Assert.DoesNotContain("[Logout]", phone.Do("tap btnCloseit"));

                phone.Do("tap btnMenu", "tap btnLogout");
                // The reseller's menu lists these seeded markets without a bracketed amount.
                phone.SignIn("reseller", "resell123");
                phone.Do("tap btnMenu");
                Assert.Equal(new[] { "  Cricket", "[India v Australia Match Odds]", "  Soccer", "[Arsenal v Chelsea Match Odds]" },
                    phone.Lines("[RCP]", "[Logout]"));
            }
        }
    }
}
