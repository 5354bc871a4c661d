using System.Linq;
using System.Threading.Tasks;
using Android;
using ObdeRix;
using Xamarin.Forms;
using Xunit;

namespace ObdeRix.Tests
{
    public class BettingTests
    {
        [Fact]
        public void BetSlipStepsPricesAndStakes()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("punter", "punter123");
                phone.OpenMarket(1, 0, 0);

                // Tapping 2.46 opens a lay slip: its place button reads Lay, and the runner label
                // takes the pink that the full bet list further down gives to every bet that is
                // not a back.
                var slip = phone.Do("tap 2.46");
                Assert.StartsWith("--- BetPage ---", slip);
                Assert.Equal(new[] { " Novak Djokovic", "stepperPrice: \"2.46\"", "orderPrice: \"2.46\"" }, phone.Lines("---").Take(3));
                Assert.Equal(Color.FromHex("#faa9ba"), ((BetPage)Phone.TopPage()).FindByName<Label>("lblRunner").BackgroundColor);
                Assert.Contains("[Lay] btnPlaceBet", slip);
                // Typing 2.01 after 2 is a step up, and the slip is expected to move to 2.02.
                // Typing 2.01 again from 2.02 is a step down and lands on 2.00, so the price moves
                // by whole ticks and does not keep the typed value.
                phone.Do("type stepperPrice 2", "type stepperPrice 2.01");
                Assert.Contains("orderPrice: \"2.02\"", phone.Screen);
                phone.Do("type stepperPrice 2.01");
                Assert.Contains("orderPrice: \"2.00\"", phone.Screen);
                // Preset 3 followed by the two plus buttons must come to 2,100. Preset 2 then sets
                // the stake to 500 outright rather than adding to it.
                phone.Do("tap btnPreset3", "tap btnPlus2", "tap btnPlus1");
                Assert.Contains("orderSize: \"2,100\"", phone.Screen);
                Assert.Contains("orderSize: \"500\"", phone.Do("tap btnPreset2"));
                // Cancel drops the slip without placing anything and returns to the market.
                Assert.StartsWith("--- MarketPage ---", phone.Do("tap btnCancel"));

                // These steps reach a line market, where tapping 160 gives a typed price field and
                // an empty stake, and the place button reads Bet instead of Lay.
                phone.Do("back", "back", "back", "pick listNavigation 2", "pick listNavigation 0", "pick listNavigation 0", "wait 2");
                slip = phone.Do("tap 160");
                Assert.Contains("[Bet] btnPlaceBet", slip);
                Assert.Equal(new[] { " Australia 30 Overs Runs", "txtOrderPrice: \"160\"", "orderSize: \"\"" }, phone.Lines("---").Take(3));
                // A line bet at 170 for 500 is expected to stay unmatched and to be listed with a
                // cancel button.
                phone.Do("type txtOrderPrice 170", "tap btnPreset2", "tap btnPlaceBet", "wait 3");
                Assert.Equal(new[] { "Australia 30 Overs Runs", "170", "500", "[x]" }, phone.Lines(" UnMatched Bets (1)", " Matched"));
            }
        }

        [Fact]
        public void PlacedBetsShowMatchedOrUnmatchedAndRefusalsAlert()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("punter", "punter123");
                phone.OpenMarket(1, 0, 0);

                // A stake of 1,000 at the shown 2.4 matches at once. The runner's row then shows
                // 1,400, which is 1,000 × (2.4 − 1).
                phone.Do("tap 2.4", "tap btnPreset3", "tap btnPlaceBet");
                Assert.StartsWith("--- MarketPage ---", phone.Do("wait 3"));
                Assert.Equal(new[] { "Novak Djokovic", "2.4", "1,000" }, phone.Lines(" Matched Bets (1)"));
                Assert.Equal(new[] { " 1,400", "[2.4]" }, phone.Lines(" Novak Djokovic").Take(2));

                // With the price typed down to 1.6, the 500 stake is expected to stay unmatched.
                phone.Do("tap 1.7", "type orderPrice 1.6", "tap btnPreset2", "tap btnPlaceBet", "wait 3");
                Assert.Equal(new[] { "Carlos Alcaraz", "1.6", "500", "[x]" }, phone.Lines(" UnMatched Bets (1)", " Matched"));

                phone.Do("tap 1.7", "type orderSize 50", "tap btnPlaceBet");
                Assert.Contains("ALERT ObdeRix Error: Stake is below the minimum of 100", phone.Output);
                // Typing orderSize with no value clears the field before the next stake is typed;
                // the result of placing with the empty stake is not checked.
                phone.Do("type orderSize", "tap btnPlaceBet", "type orderSize 500000", "tap btnPlaceBet");
                Assert.Contains("ALERT ObdeRix Error: Insufficient funds", phone.Output);
                Assert.StartsWith("--- BetPage ---", phone.Screen);

                // After the wait, the header shows a liability of -1,300 next to the balance, and
                // the menu lists the market under its sport with the same figure.
                phone.Do("tap btnCancel", "wait 10");
                Assert.Equal(new[] { "98,700", " Liability:", "-1,300" }, phone.Lines(" Balance:").Take(3));
                phone.Do("tap btnMenu");
                Assert.Equal(new[] { "  Tennis", "[Djokovic v Alcaraz Match Odds  ( -1,300 )]" }, phone.Lines("[Video] btnVideo", "[Logout]"));

                phone.Do("tap btnHome", "tap btnSports", "pick listNavigation 1", "pick listNavigation 1", "pick listNavigation 0", "wait 1");
                phone.Do("tap 1.01", "tap btnPreset3", "tap btnPlaceBet");
                Assert.Contains("ALERT ObdeRix Error: Market is not open for betting", phone.Output);
            }
        }

        [Fact]
        public void CancelAnUnmatchedBet()
        {
            using (var phone = new PhoneSession())
            {
                // The unmatched back of 300 at 4 goes straight into the exchange before sign-in,
                // so the market page can only show it by loading it from the server.
                phone.PlaceElsewhere("punter", "1.300001", 42, Side.BACK, 4, 300);
                phone.SignIn("punter", "punter123");
                phone.OpenMarket(0, 0, 0);
                phone.Do("pick listNavigation 0", "wait 3");
                Assert.Equal(new[] { "Chelsea", "4", "300", "[x]" }, phone.Lines(" UnMatched Bets (1)", " Matched"));

                // Tapping x cancels through the service. The check on the exchange's own bet list
                // shows the bet is gone there too, not only from the screen.
                phone.Do("tap x", "wait 3");
                Assert.Empty(phone.Lines(" UnMatched Bets (0)", " Matched"));
                Assert.DoesNotContain(phone.Exchange.State.bets, b => b.userId == 101);
            }
        }

        [Fact]
        public void MoreThanTenMatchedBetsOpenTheFullListWithBetterNames()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("book", "book123");
                phone.OpenMarket(2, 0, 0);
                phone.Do("wait 3");

                // Forty rows are ten bets of four fields each, so the market page shows only ten
                // of the twelve matched bets. The fourth field is the better's name.
                var rows = phone.Lines(" Matched Bets (12)", "[All Matched Bets]");
                Assert.Equal(40, rows.Length);
                Assert.Equal(new[] { "Australia", "2.06", "750", "Bob Backer" }, rows.Take(4));

                // The full list holds all twelve bets, numbered 0 to 11. Each row is coloured by
                // bet type: backs (B) in blue and every other type in pink.
                var list = phone.Do("tap All Matched Bets");
                Assert.StartsWith("--- BetsList ---", list);
                Assert.Equal(12, phone.Lines("listAllMatchedExt:").Length);
                Assert.Contains("  [11] India  1.9  200  Bob Backer", list);
                var bets = ((BetsList)Phone.TopPage()).FindByName<ListView>("listAllMatchedExt").ItemsSource.Cast<MUBet>().ToList();
                Assert.All(bets, b => Assert.Equal(Color.FromHex(b.bettype == "B" ? "#72bbef" : "#faa9ba"), b.color));
                Assert.StartsWith("--- MarketPage ---", phone.Do("tap btnCloseAllBets"));
            }
        }

        [Fact]
        public async Task BookApiAnswersBetsPermissionAndBookFromTheSameState()
        {
            using (var phone = new PhoneSession())
            {
                phone.PlaceElsewhere("punter", "1.300001", 42, Side.BACK, 4, 300);
                phone.SignIn("punter", "punter123");

                // These calls go straight through the app's API client after sign-in and read the
                // same exchange state the bet was put into.
                var bets = await globals.api.GetMarketBets("1.300001");
                Assert.Equal(300, bets.UnMatchBets.Single().betsize);
                Assert.Empty(bets.MatchBets);
                Assert.True(await globals.api.HasMarketPermission("1.300001"));
                Assert.False(await globals.api.HasMarketPermission("1.999999"));
                // Runner 1 is expected to have 3.4 as its best back and 3.5 as its best lay.
                var book = (await globals.api.GetMarketBook("1.300001")).Single();
                Assert.Equal(3.4, book.Runners[1].ExchangePrices.AvailableToBack[0].Price);
                Assert.Equal(3.5, book.Runners[1].ExchangePrices.AvailableToLay[0].Price);
            }
        }
    }
}
