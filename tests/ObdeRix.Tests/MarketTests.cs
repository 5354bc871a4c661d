/*
 * Checks the market page opened from the home list. It covers prices, positions, refresh, closed
 * and suspended states, the cricket scoreboard with spoken commentary, line markets with their
 * book, and the page's menu. Prices are changed directly on the exchange under Exchange.Gate,
 * since the server reads the same market objects while answering the app. The tests then wait a
 * few seconds for the page to pick the change up. Each printed runner row holds the position, then
 * price and size pairs shortened by amountShortFormat.
 */
using System.Linq;
using ObdeRix;
using Xunit;

namespace ObdeRix.Tests
{
    public class MarketTests
    {
        [Fact]
        public void MarketViewRefreshesPricesAndPositions()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("punter", "punter123");
                // Opens Tennis, its first event and that event's first market.
                var screen = phone.OpenMarket(1, 0, 0);

                Assert.Equal(new[] { " Djokovic v Alcaraz - Match Odds", " OPEN" }, phone.Lines(" Liability:").Take(2));
                Assert.Contains(" Bet Delay: 0", screen);
                Assert.Contains("Betting Open", screen);
                Assert.Equal(new[] { "[2.4]", "[3K]", "[2.46]", "[3K]" }, phone.Lines(" Novak Djokovic", " Carlos Alcaraz"));

                lock (phone.Exchange.Gate)
                    phone.Exchange.Market("1.200011").runners[0].back[0] = new[] { 2.42, 12345 };
                phone.PlaceElsewhere("punter", "1.200011", 31, Side.BACK, 2.4, 1000);
                // The bet at 2.4 matched at the better 2.42 just set. Djokovic shows 1,000 × (2.42
                // − 1) = 1,420, and Alcaraz loses the stake, -1,000.
                phone.Do("wait 2");
                Assert.Equal(new[] { " 1,420", "[2.42]", "[12K]", "[2.46]", "[3K]" }, phone.Lines(" Novak Djokovic", " Carlos Alcaraz"));
                Assert.Equal(" -1,000", phone.Lines(" Carlos Alcaraz")[0]);

                // Rotating shows three price levels on each side, twelve cells from 2.36 to 2.5,
                // instead of the best pair. Rotating again returns to one level, so 2.38 is gone.
                phone.Do("rotate");
                Assert.Equal(new[] { "[2.36]", "[900]", "[2.38]", "[2K]", "[2.42]", "[12K]", "[2.46]", "[3K]", "[2.48]", "[1K]", "[2.5]", "[700]" },
                    phone.Do("wait 1").Split('\n').Select(l => l.Trim()).SkipWhile(l => l != "Novak Djokovic").Skip(2).Take(12));
                phone.Do("rotate", "wait 1");
                Assert.DoesNotContain("[2.38]", phone.Screen);
            }
        }

        [Fact]
        public void WinnerIsMarkedAndAClosedMarketStopsRefreshing()
        {
            using (var phone = new PhoneSession())
            {
                phone.PlaceElsewhere("punter", "1.200011", 31, Side.BACK, 2.4, 1000);
                phone.SignIn("punter", "punter123");
                // The second tennis event has a winner and is suspended, so betting is shown as
                // closed.
                var screen = phone.OpenMarket(1, 1, 0);
                Assert.Contains("Jannik Sinner (WIN)", screen);
                Assert.Contains(" SUSPENDED", screen);
                Assert.Contains("Betting Closed", screen);

                // Three backs reach the sports list. Cricket, its second event and that event's
                // first market give a closed market.
                phone.Do("back", "back", "back", "pick listNavigation 2", "pick listNavigation 1", "pick listNavigation 0", "wait 2");
                Assert.Contains(" CLOSED", phone.Screen);
                Assert.Equal(new[] { "[1000]", "[10]", "[1000]", "[5]" }, phone.Lines(" Pakistan", " UnMatched"));
                lock (phone.Exchange.Gate)
                    phone.Exchange.Market("1.100009").runners[1].back[0] = new[] { 900.0, 10 };
                // The price change on the exchange does not show, because a closed market stops
                // refreshing.
                phone.Do("wait 2");
                Assert.Equal(new[] { "[1000]", "[10]", "[1000]", "[5]" }, phone.Lines(" Pakistan", " UnMatched"));

                // Back on an open market from the menu, refresh resumes. This bet was placed at
                // the seed price, so the position is 1,000 × (2.4 − 1) = 1,400.
                phone.Do("tap btnMenu", "tap Djokovic v Alcaraz Match Odds  ( -1,000 )", "wait 2");
                Assert.Contains(" OPEN", phone.Screen);
                lock (phone.Exchange.Gate)
                    phone.Exchange.Market("1.200011").runners[0].back[0] = new[] { 2.44, 500.0 };
                phone.Do("wait 2");
                Assert.Equal(new[] { " 1,400", "[2.44]", "[500]", "[2.46]", "[3K]" }, phone.Lines(" Novak Djokovic", " Carlos Alcaraz"));
            }
        }

        [Fact]
        public void ScoreboardAndVoiceCommentary()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("punter", "punter123");
                var screen = phone.OpenMarket(2, 0, 0);

                // The scoreboard heads the cricket market: team, score with overs, current rate,
                // and target with required rate.
                Assert.Equal(new[] { "Australia", "152-3 (28.2 )", "CRR 5.36", "T 288 (RR:6.23 )" }, phone.Lines("[Off] btnToggleCommentry").Take(4));
                // The commentary line after the runner's prices is one of a few texts, and which
                // one appears is not fixed.
                Assert.Contains(phone.Lines(" Australia").SkipWhile(l => !l.StartsWith("[2.1")).Skip(2).First(), new[] { "Ball Chaloo!!", "Four", "Single" });
                phone.Do("wait 4");
                // With commentary off, four seconds pass without any sound being played.
                Assert.DoesNotContain("SOUND", phone.Output);

                Assert.Contains("[On] btnToggleCommentry", phone.Do("tap btnToggleCommentry"));
                // Once commentary is on, a sound file is played within seven seconds.
                phone.Do("wait 7");
                Assert.Contains("SOUND 4run.wav", phone.Output);
            }
        }

        [Fact]
        public void LineMarketsAndTheirBook()
        {
            using (var phone = new PhoneSession())
            {
                // Backs the 30-overs line at 160 for 1,000.
                phone.PlaceElsewhere("punter", "1.100003", 22, Side.BACK, 160, 1000);
                phone.SignIn("punter", "punter123");
                phone.OpenMarket(2, 0, 0);

                Assert.Equal(new[] { " Australia 30 Overs Runs", "[Book]", " -1,000", "[160]", "[1K]", "[161]", "[1K]", " Australia 50 Overs Runs", "[Book]", "[265]", "[1K]", "[266]", "[1K]" },
                    phone.Lines(" Line Markets", " UnMatched"));

                var book = phone.Do("tap Book");
                Assert.StartsWith("--- LineBook ---", book);
                // The book lists each run count with its outcome: 157 to 159 lose the 1,000 stake,
                // and from 160 the bet wins 1,000.
                Assert.Equal(new[] { "  [0] 157  -1,000", "  [1] 158  -1,000", "  [2] 159  -1,000", "  [3] 160  1,000", "  [4] 161  1,000" },
                    phone.Lines("lineBook:").Take(5));
                Assert.StartsWith("--- MarketPage ---", phone.Do("tap Close"));
            }
        }

        [Fact]
        public void MarketMenu()
        {
            using (var phone = new PhoneSession())
            {
                phone.PlaceElsewhere("punter", "1.300001", 41, Side.BACK, 2.2, 500);
                phone.PlaceElsewhere("punter", "1.100001", 11, Side.BACK, 1.9, 500);
                phone.SignIn("punter", "punter123");
                phone.OpenMarket(0, 0, 0);
                // Soccer has a competition level, so it needs one more pick than Tennis or Cricket
                // to open a market.
                phone.Do("pick listNavigation 0", "wait 2");

                phone.Do("tap btnMenu");
                // Both bets of 500 are backs, so each market's exposure is the stake, -500, and
                // the markets are grouped by sport.
                Assert.Equal(new[] { "  Cricket", "[India v Australia Match Odds  ( -500 )]", "  Soccer", "[Arsenal v Chelsea Match Odds  ( -500 )]" },
                    phone.Lines("[Video] btnVideo", "[Logout]"));
                phone.Do("tap India v Australia Match Odds  ( -500 )", "wait 1");
                Assert.Contains(" India v Australia - Match Odds", phone.Screen);
                // Opening a market from the menu leaves two pages on the navigation stack rather
                // than stacking one market page on another.
                Assert.Equal(2, Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count);

                Assert.StartsWith("--- Hledger ---", phone.Do("tap btnMenu", "tap btnldgr"));
                Assert.StartsWith("--- MarketPage ---", phone.Do("tap Back"));
                Assert.StartsWith("--- vedioplaying ---", phone.Do("tap btnMenu", "tap btnVideo"));
                phone.Do("tap <");
                // The punter's menu has no RCP entry, while the book account's menu below has one.
                Assert.DoesNotContain("[RCP]", phone.Do("tap btnMenu"));
                Assert.StartsWith("--- MainPage ---", phone.Do("tap btnHome"));

                // Logs out from a market page; Back then lands on the login page.
                phone.Do("pick listNavigation 0", "wait 1", "tap btnMenu", "tap btnLogout", "wait 2");
                Assert.StartsWith("--- LoginPage ---", phone.Do("back"));
                Assert.StartsWith("--- MainPage ---", phone.SignIn("book", "book123"));
                Assert.Contains("  Book Keeper", phone.Screen);

                phone.Do("pick listNavigation 0", "wait 1");
                Assert.Contains("[RCP] btnRcp", phone.Do("tap btnMenu"));
            }
        }
    }
}
