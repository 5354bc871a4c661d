/*
 * Unit checks of the app's formatting and lookup helpers, run without a phone session. They cover
 * amount and currency formatting against the signed-in user's rate, account type checks, sport
 * name tables, exchange address selection, ledger and bet colours, and the price ladder. Several
 * helpers read the static globals.user, so each test sets it first. The assembly attribute below
 * turns off parallel runs, because the test classes share that static state and the process-wide
 * console that PhoneSession redirects.
 */
using DataTypes;
using ObdeRix;
using ObdeRix.Classes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObdeRix.Tests
{
    public class RuleTests
    {
        [Fact]
        public void AmountFormatsFollowTheUsersRate()
        {
            globals.user = new BetterInfo { CurrencyRate = 1M };
            // With rate 1, short format rounds to thousands or millions: 12,345 gives 12K and
            // 2,400,000 gives 2M. 999,999 rounds up to 1,000K rather than switching to M. Null,
            // and values that round to zero, give an empty string.
            Assert.Equal("950", globals.amountShortFormat(950));
            Assert.Equal("12K", globals.amountShortFormat(12345));
            Assert.Equal("2M", globals.amountShortFormat(2400000));
            Assert.Equal("1,000K", globals.amountShortFormat(999999));
            Assert.Equal("", globals.amountShortFormat(null));
            Assert.Equal("", globals.amountShortFormat(0.4));
            // amountFormat rounds to a whole number with separators, and zero and null show as
            // empty.
            Assert.Equal("1,235", globals.amountFormat(1234.6));
            Assert.Equal("", globals.amountFormat(0));
            Assert.Equal("", globals.amountFormat(null));
            globals.user.CurrencyRate = 100M;
            // amountLocal multiplies by the rate: 12.5 × 100 = 1,250. Short format applies the
            // rate too, so 12.5 shows as 1K.
            Assert.Equal("1,250", globals.amountLocal(12.5));
            Assert.Equal("", globals.amountLocal(null));
            Assert.Equal("1K", globals.amountShortFormat(12.5));
        }

        [Fact]
        public void AccountChecksAndSubstrings()
        {
            globals.user = new BetterInfo { BetterId = 7, AccountType = "2" };
            // Account type "2" is a book account, and "4" and "6" are resellers. The comparison is
            // exact, so " 4" with a space is not a reseller.
            Assert.True(globals.isBookAccount());
            Assert.False(globals.isReseller());
            globals.user = new BetterInfo { BetterId = 8, AccountType = "4" };
            Assert.False(globals.isBookAccount());
            Assert.True(globals.isReseller());
            globals.user.AccountType = "6";
            Assert.True(globals.isReseller());
            globals.user.AccountType = " 4";
            Assert.False(globals.isReseller());
            // safeSubString cuts to the given length only when the text is longer, and it passes
            // null through.
            Assert.Equal("Basket", globals.safeSubString("Basketball", 6));
            Assert.Equal("Golf", globals.safeSubString("Golf", 6));
            Assert.Null(globals.safeSubString(null, 6));
        }

        [Fact]
        public void EventTypeTables()
        {
            var finder = new EventTypeFinder();
            // An unknown id gives "EventName". Name lookup is case-sensitive and gives 0 for an
            // unknown name or null.
            Assert.Equal("Cricket", finder.getEventbyID(4));
            Assert.Equal("Greyhound - Todays Card", finder.getEventbyID(15));
            Assert.Equal("EventName", finder.getEventbyID(999));
            Assert.Equal(1, finder.getEventbyName("Soccer"));
            Assert.Equal(13, finder.getEventbyName("Horse Racing - Todays Card"));
            Assert.Equal(0, finder.getEventbyName("soccer"));
            Assert.Equal(0, finder.getEventbyName(null));
            var types = finder.getEventTypes();
            // The list has 31 types and leaves out ids 13 and 15, though single lookups know them.
            // Clearing the returned list does not shrink the next one.
            Assert.Equal(31, types.Count);
            Assert.DoesNotContain(types, t => t.id == 13 || t.id == 15);
            types.Clear();
            Assert.Equal(31, finder.getEventTypes().Count);
        }

        [Fact]
        public void ExchangeAddresses()
        {
            // Each exchange id with a pair of flags maps to a fixed address. For "2", the second
            // flag gives a stage path and the third a different host, and an unknown id such as
            // "9" gives an empty string.
            Assert.Equal("http://live-a.service.example/theService", ExchangeSelector.GetExchangeUrl("1", false, false));
            Assert.Equal("http://localhost:64101", ExchangeSelector.GetExchangeUrl("ObdeRix", true, false));
            Assert.Equal("http://dubai-a.service.example/theService", ExchangeSelector.GetExchangeUrl("bp", true, true));
            Assert.Equal("http://live-b.service.example/service", ExchangeSelector.GetExchangeUrl("LC", false, false));
            Assert.Equal("http://live-b.service.example/stage", ExchangeSelector.GetExchangeUrl("2", true, false));
            Assert.Equal("http://dubai-b.service.example/service", ExchangeSelector.GetExchangeUrl("2", false, true));
            Assert.Equal("http://live-c.service.example/service", ExchangeSelector.GetExchangeUrl("3", false, true));
            Assert.Equal("http://localhost:65101", ExchangeSelector.GetExchangeUrl("mb", true, false));
            Assert.Equal("", ExchangeSelector.GetExchangeUrl("9", false, false));
        }

        [Fact]
        public void CurrencyConverterRoundsAndFormats()
        {
            globals.user = new BetterInfo { CurrencyRate = 100M };
            var conv = new CurrencyConverter();
            Assert.Equal("1,250", conv.ToLocal(12.5));
            Assert.Equal(12.5, conv.ToForiegn(1250));
            Assert.Equal(0.12, conv.ToForiegn(12.5));
            Assert.Equal(3.125, conv.ToDollars(312.5));
            // format rounds to whole units with separators. formatPrice drops the decimals of 25.4
            // but keeps two places for 1.5.
            Assert.Equal("1,234,568", conv.format(1234567.8));
            Assert.Equal("25", conv.formatPrice(25.4));
            Assert.Equal("1.50", conv.formatPrice(1.5));
            // convertToLocalString does not follow the user's rate of 100, since 10 gives 1,600.
            // Zero gives an empty string, and decimal.MaxValue gives "0" instead of throwing.
            Assert.Equal("1,600", CurrencyConverter.convertToLocalString(10M));
            Assert.Equal("", CurrencyConverter.convertToLocalString(0M));
            Assert.Equal("0", CurrencyConverter.convertToLocalString(decimal.MaxValue));
        }

        [Fact]
        public void LedgerAndClientBetColours()
        {
            // A result of -0.4 still counts as green, while -3 is red. The balance colour follows
            // the balance's own sign, and blnccon shows it as -12. An unset settle date prints as
            // the fixed pattern shown.
            var row = new LedgerItem { WonLost = -0.4M, balance = -12M };
            Assert.Equal("Green", row.txtclr);
            Assert.Equal("Red", row.blnctxtcolor);
            Assert.Equal("-12", row.blnccon);
            Assert.Equal("000 00 0000 0:00PM", row.settledatetoview);
            row.WonLost = -3M;
            Assert.Equal("Red", row.txtclr);

            // Equal credit and debit is a zero result and shows red, while credit 11 against debit
            // 10 gives "1" in green. BetType "L" uses #faa9ba and "B" uses #72bbef.
            var bet = new ClientBet { Credit = 10M, Debit = 10M, BetType = "L", AvgOdds = 2.5M, Stake = 1500M };
            Assert.Equal("Red", bet.WonLostclr);
            Assert.Equal("#faa9ba", bet.betypeclr);
            Assert.Equal("2.50", bet.AvgOddss);
            bet.Credit = 11M;
            bet.BetType = "B";
            Assert.Equal("Green", bet.WonLostclr);
            Assert.Equal("1", bet.WonLost);
            Assert.Equal("#72bbef", bet.betypeclr);
        }

        [Fact]
        public void PriceLadder()
        {
            var ladder = new PriceIncrements();
            // The ladder runs from 1.01 at index 0 to 1000 at index 349, in 0.01 steps up to 2. So
            // 2 is index 99, and 2.01, which is off the ladder, gives -1.
            Assert.Equal(0, ladder.GetValidPriceValueIndexNumber(1.01M));
            Assert.Equal(99, ladder.GetValidPriceValueIndexNumber(2M));
            Assert.Equal(-1, ladder.GetValidPriceValueIndexNumber(2.01M));
            Assert.Equal(349, ladder.GetValidPriceValueIndexNumber(1000M));
            // The tick widens as the price grows: 0.02 from 2, 0.05 from 3, 0.1 from 4, 0.2 from
            // 6, 0.5 from 10, 1 from 20, 2 from 30, 5 from 50 and 10 from 100. The step just below
            // 100 is 5.
            Assert.Equal(2.02M, ladder.GetHigherPriceValue(2M));
            Assert.Equal(1.99M, ladder.GetLowerPriceValue(2M));
            Assert.Equal(3.05M, ladder.GetHigherPriceValue(3M));
            Assert.Equal(4.1M, ladder.GetHigherPriceValue(4M));
            Assert.Equal(6.2M, ladder.GetHigherPriceValue(6M));
            Assert.Equal(10.5M, ladder.GetHigherPriceValue(10M));
            Assert.Equal(21M, ladder.GetHigherPriceValue(20M));
            Assert.Equal(32M, ladder.GetHigherPriceValue(30M));
            Assert.Equal(55M, ladder.GetHigherPriceValue(50M));
            Assert.Equal(110M, ladder.GetHigherPriceValue(100M));
            Assert.Equal(95M, ladder.GetLowerPriceValue(100M));
            // Both ends clamp, with nothing above 1000 or below 1.01.
            Assert.Equal(1000M, ladder.GetHigherPriceValue(1000M));
            Assert.Equal(1.01M, ladder.GetLowerPriceValue(1.01M));
            // An off-ladder price rounds to the next tick up or down as asked, so 2.03 gives 2.04
            // or 2.02. An on-ladder price is kept, and prices past either end are clamped.
            Assert.Equal(2.04M, ladder.GetValidPriceValue(2.03M, true));
            Assert.Equal(2.02M, ladder.GetValidPriceValue(2.03M, false));
            Assert.Equal(2.02M, ladder.GetValidPriceValue(2.02M, true));
            Assert.Equal(1000M, ladder.GetValidPriceValue(1005M, true));
            Assert.Equal(1.01M, ladder.GetValidPriceValue(1M, false));
        }
    }
}
