/*
 * Holds one bet record and exposes string views of its numbers and type for display binding. Each
 * derived getter recomputes from the underlying decimal or BetType on every read, so a value
 * passed to a setter only lands in the backing field and the next get replaces it. Amounts show as
 * whole numbers and odds with two decimals, and win/loss and bet type also map to color strings.
 */
using System;

namespace ObdeRix.Classes
{
    public class ClientBet
    {
        string wonlostvalue;
        string wonlostclrval;
        string stakefinal ;
        string bettypecolor;
        string avgod;

        public string Status { get; set; }
        public decimal Stake { get; set; }
        public string SetteldDate { get; set; }
        public string SelectionName { get; set; }
        public string PlaceDate { get; set; }
        public string MatchDate { get; set; }
        public bool IsLineMarket { get; set; }
        public decimal Debit { get; set; }
        public decimal ComissionRate { get; set; }
        public decimal CurrentOdds { get; set; }
        public string BetType { get; set; }
        public decimal AvgOdds { get; set; }
        public decimal Amount { get; set; }
        public long BetID { get; set; }
        public decimal Credit { get; set; }

        public string FullOdds { get; set; }

        public string AvgOddss
        {
            get
            {
                // Always two decimal places, e.g. an AvgOdds of 1.5 gives "1.50".
                avgod = AvgOdds.ToString("0.00");
                return avgod;
            }
            set
            {
                avgod = value;
            }
        }

        public string stakee
        {
            get
            {

                // N0 rounds to a whole number with the current culture's group separators, e.g.
                // 12345.7 shows as "12,346" under an English culture.
                stakefinal = Stake.ToString("N0");
                return stakefinal;
            }
            set
            {
                stakefinal = value;
            }
        }

        public string WonLostclr
        {
            get
            {
                // The difference is rounded by formatting and then parsed back, so a profit of 0.4
                // becomes 0 and shows Red while 0.6 becomes 1 and shows Green. Zero and losses are
                // Red.
                if (Convert.ToDecimal(((Credit - Debit)).ToString("N0")) > 0)
                {
                    wonlostclrval = "Green";
                }
                else
                {
                    wonlostclrval = "Red";
                }
                return wonlostclrval;
            }
            set
            {
                wonlostclrval = value;
            }
        }

        public string WonLost
        {
            get
            {
                wonlostvalue = (Credit - Debit).ToString("N0");
                return wonlostvalue;
            }
            set
            {
                wonlostvalue = value;
            }
        }

        public string betypeclr
        {
            get
            {
                bettypecolor = BetType.ToString();

                // Only an exact "L" gets the pink color, and every other value, including
                // lowercase "l", gets blue. BetType must be non-null here.
                if(bettypecolor != "L")
                {
                    bettypecolor = "#72bbef";
                }
                else
                {
                    bettypecolor = "#faa9ba";
                }  
                return bettypecolor;
            }
            set
            {
                bettypecolor = value;
            }
        }
    }
}
