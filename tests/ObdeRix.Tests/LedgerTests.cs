/*
 * Checks the ledger page. A date-range search lists settled markets and deposits with a running
 * balance, and picking a row opens its bets. Colours are not printed on screen, so the tests read
 * them from the ListView's bound items, found on the top page. Both tests sign in as the same
 * seeded user and move between the ledger, its detail page and the home page with Back.
 */
using System.Linq;
using Android;
using ObdeRix.Classes;
using Xamarin.Forms;
using Xunit;

namespace ObdeRix.Tests
{
    public class LedgerTests
    {
        /// <summary>
        /// The to-time is set to 23:59 so entries late on the last day fall inside the range.
        /// </summary>
        static void SearchLedger(PhoneSession phone, string from, string to)
        {
            phone.SignIn("punter", "punter123");
            phone.Do("tap btnledger", "type fromdate " + from, "type todate " + to, "type totime 23:59", "tap Search");
        }

        [Fact]
        public void LedgerListsSettledMarketsInTheRangeWithRunningBalance()
        {
            using (var phone = new PhoneSession())
            {
                SearchLedger(phone, "2020-11-01", "2020-12-06");

                // The running balance adds each WON-LOST to the row before it: -800 + 100,000 =
                // 99,200, then + 1,500 = 100,700.
                Assert.Equal(new[]
                {
                    "  [0] Tennis / Nadal v Thiem / Match Odds  Nov 20 2020 3:00PM  WON-LOST=  -800  Balance=  -800",
                    "  [1] Deposit  Dec 01 2020 10:00AM  WON-LOST=  100,000  Balance=  99,200",
                    "  [2] Cricket / India v England / Match Odds  Dec 05 2020 6:30PM  WON-LOST=  1,500  Balance=  100,700"
                }, phone.Lines("listView:"));
                var rows = ((ContentPage)Phone.TopPage()).FindByName<ListView>("listView").ItemsSource.Cast<LedgerItem>().ToList();
                // The first row is red for both its negative result and its negative balance; the
                // other rows are green.
                Assert.Equal(new[] { "Red", "Green", "Green" }, rows.Select(r => r.blnctxtcolor));
                Assert.Equal(new[] { "Red", "Green", "Green" }, rows.Select(r => r.txtclr));

                // A range with no settlements gives an empty list, not the previous results.
                phone.Do("type fromdate 2020-01-01", "type todate 2020-01-31", "tap Search");
                Assert.Empty(phone.Lines("listView:"));
                Assert.StartsWith("--- MainPage ---", phone.Do("tap Back"));
            }
        }

        [Fact]
        public void LedgerDetailShowsTheMarketsBets()
        {
            using (var phone = new PhoneSession())
            {
                SearchLedger(phone, "2020-12-01", "2020-12-31");

                // In the December range the third row is the Arsenal v Spurs market.
                var detail = phone.Do("pick listView 2");
                Assert.StartsWith("--- Hledgerdetail ---", detail);
                Assert.Equal(new[]
                {
                    "Soccer / Arsenal v Spurs / Match Odds",
                    "listView:",
                    "  [0] Runner:  Arsenal  AvgOdds:  2.50  Stake:  1,000  WonLost:  -1,500  Place-Date:  Dec 10 2020 7:02PM  Match-Date:  Dec 10 2020 7:02PM",
                    "  [1] Runner:  The Draw  AvgOdds:  3.40  Stake:  1,000  WonLost:  -1,000  Place-Date:  Dec 10 2020 7:05PM  Match-Date:  Dec 10 2020 7:05PM"
                }, phone.Lines("[Back]"));
                var bets = ((ContentPage)Phone.TopPage()).FindByName<ListView>("listView").ItemsSource.Cast<ClientBet>().ToList();
                // The colours follow ClientBet's rule checked in RuleTests: the Arsenal bet has
                // BetType "L" and the draw "B", and both lost.
                Assert.Equal(new[] { "#faa9ba", "#72bbef" }, bets.Select(b => b.betypeclr));
                Assert.Equal(new[] { "Red", "Red" }, bets.Select(b => b.WonLostclr));

                phone.Do("tap Back", "pick listView 0");
                // A deposit row opens the same detail page with its title and no bets.
                Assert.Equal(new[] { "Deposit", "listView:" }, phone.Lines("[Back]"));
                Assert.StartsWith("--- Hledger ---", phone.Do("tap Back"));
            }
        }
    }
}
