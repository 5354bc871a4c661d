using System.Collections.Generic;

namespace ObdeRix
{
    /// <summary>
    /// The exchange's odds ladder from 1.01 to 1000: the step grows with the price (0.01 up to 2,
    /// 0.02 to 3, 0.05 to 4, 0.1 to 6, 0.2 to 10, 0.5 to 20, 1 to 30, 2 to 50, 5 to 100, 10 to
    /// 1000).
    /// </summary>
    public class PriceIncrements
    {
        static readonly List<decimal> prices = BuildLadder();

        static List<decimal> BuildLadder()
        {
            var ladder = new List<decimal>();
            for (var price = 1.01M; price <= 1000M; price += Step(price))
            {
                ladder.Add(price);
            }
            return ladder;
        }

        static decimal Step(decimal price)
        {
            return price < 2M ? 0.01M : price < 3M ? 0.02M : price < 4M ? 0.05M : price < 6M ? 0.1M
                : price < 10M ? 0.2M : price < 20M ? 0.5M : price < 30M ? 1M : price < 50M ? 2M
                : price < 100M ? 5M : 10M;
        }

        /// <summary>
        /// The price's index on the ladder, or -1 when it is not a ladder price.
        /// </summary>
        public int GetValidPriceValueIndexNumber(decimal price)
        {
            return prices.IndexOf(price);
        }

        /// <summary>
        /// The next ladder price above price; the top of the ladder stays where it is.
        /// </summary>
        public decimal GetHigherPriceValue(decimal price)
        {
            var higher = prices.Find(p => p > price);
            return higher == 0M ? prices[prices.Count - 1] : higher;
        }

        /// <summary>
        /// The next ladder price below price; the bottom of the ladder stays where it is.
        /// </summary>
        public decimal GetLowerPriceValue(decimal price)
        {
            var lower = prices.FindLast(p => p < price);
            return lower == 0M ? prices[0] : lower;
        }

        /// <summary>
        /// The nearest ladder price at or above price when up is true, at or below it otherwise.
        /// </summary>
        public decimal GetValidPriceValue(decimal price, bool up)
        {
            if (up)
            {
                var higher = prices.Find(p => p >= price);
                return higher == 0M ? prices[prices.Count - 1] : higher;
            }
            var lower = prices.FindLast(p => p <= price);
            return lower == 0M ? prices[0] : lower;
        }
    }
}
