/*
 * Holds app-wide static state (API client, signed-in user, wallet, liabilities, flags) and helpers
 * that format money amounts. The amount helpers read user.CurrencyRate, so user must be set before
 * amountShortFormat or amountLocal are called.
 */
using DataTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace ObdeRix
{
    public static class globals
    {
        public static string clientApp = "ObdeRix";
        public static int BaseRate = 160;
        public static string DeviceID { get; set; }
        public static string ExchangeId = "1";
        public static string username = "";
        public static string password = "";


        public static BookApi api { get; set; }
        public static BetterInfo user { get; set; }
        public static vedioplaying player { get; set; }
        public static MainPage mainPage { get; set; }
        public static UKWalletAndPosition wallet { get; set; }
        public static List<MarketWiseLiabilities> liabilities { get; set; }
        public static List<string> lineMarketIds { get; set; }

        public static string amountShortFormat(double? amount)
        {
            if (amount == null)
            {
                return "";
            }

            var amount2 = Convert.ToDouble(amount);
            // Converts to the user's currency and rounds to a whole number, e.g. 12.34 at rate 100
            // gives 1234.
            amount2 = Math.Round(amount2 * Convert.ToDouble(user.CurrencyRate));

            // The digit count of the rounded value picks the scale, and a minus sign counts toward
            // it. 1234 has four characters and prints "1K"; 1234567 has seven and prints "1M".
            if (amount2.ToString().Length > 3 && amount2.ToString().Length <= 6) { return amount2.ToString("#,##0,K", CultureInfo.InvariantCulture); }
            else if (amount2.ToString().Length > 6) { return amount2.ToString("#,##0,,M", CultureInfo.InvariantCulture); }
            // Values of up to three characters fall through here, so zero comes back as an empty
            // string.
            return globals.amountFormat(amount2);
        }

        public static string amountLocal(double? amount)
        {
            // A null amount stays null through the multiplication, so it formats as "".
            return amountFormat(amount * Convert.ToDouble(user.CurrencyRate));
        }

        public static string amountFormat(double? amount)
        {
            // Null and zero both give an empty string rather than "0".
            if (amount == null || amount == 0)
            {
                return "";
            }

            var amount2 = Convert.ToDouble(amount);


            return amount2.ToString("N0", CultureInfo.InvariantCulture);
        }

        public static bool IsDubai = false;

        public static bool isBookAccount()
        {
            return user.BetterId == 7;
        }

        public static bool isReseller()
        {
            return user.AccountType == "4" || user.AccountType == "6";
        }

        /// <summary>
        /// Null, whitespace or short text is returned as it is, so Substring never runs past the
        /// end.
        /// </summary>
        public static string safeSubString(string text, int length)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Length < length)
            {
                return text;
            }
            else
                return text.Substring(0, length);
        }

     public static   bool Isapponsleep = false;

    public static bool popmeth = false;

        public static ShareHolderTabViewRights RCPTabs = null;
    }
}
