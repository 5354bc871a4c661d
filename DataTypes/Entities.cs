/*
 * Data holders for a market book response: a response holds a list of markets, and each market
 * holds its runners and a score line. A runner keeps three numbered levels as separate fields
 * rather than lists.
 */
using System.Collections.Generic;

namespace DataTypes.Entities
{
    public class MarketBookResponse
    {
        public List<MarketData> marketBooks { get; set; }
    }

    public class MarketData
    {
        public string id { get; set; }
        public string marketStatus { get; set; }
        public bool bettingAllowed { get; set; }
        public int betDelay { get; set; }
        public int winners { get; set; }
        public string commentry { get; set; }
        /// <summary>
        /// This is DataTypes.MarketScoreLine, which resolves through the enclosing DataTypes
        /// namespace without a using directive.
        /// </summary>
        public MarketScoreLine linePosition { get; set; }
        public List<MarketRunner> runners { get; set; }
    }

    public class MarketRunner
    {
        public string id { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Every numeric runner field is nullable, so a level with no value stays null instead of
        /// reading as 0.
        /// </summary>
        public double? price1 { get; set; }
        public double? price2 { get; set; }
        public double? price3 { get; set; }
        public double? size1 { get; set; }
        public double? size2 { get; set; }
        public double? size3 { get; set; }
        public double? lay1 { get; set; }
        public double? lay2 { get; set; }
        public double? lay3 { get; set; }
        public double? ls1 { get; set; }
        public double? ls2 { get; set; }
        public double? ls3 { get; set; }
        public double? ifWin { get; set; }
        public double? ifLose { get; set; }
    }
}
