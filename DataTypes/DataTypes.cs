/*
 * Plain data holders and two enums with no behaviour: each class has only auto-properties, with no
 * constructors, defaults or checks. List properties stay null and numbers stay zero until a caller
 * sets them. Some shapes overlap, such as the two catalogue classes and the several runner
 * classes, and nothing here converts between them.
 */
using System;
using System.Collections.Generic;

namespace DataTypes
{
    public class BetterInfo
    {
        public int BetterId { get; set; }
        public string BetterName { get; set; }
        public string AccountType { get; set; }
        /// <summary>
        /// CurrencyRate is decimal, while the liability and price fields below are double, so
        /// arithmetic that mixes them needs an explicit cast.
        /// </summary>
        public decimal CurrencyRate { get; set; }
        public string PrivateKey { get; set; }
        /// <summary>
        /// An int, not a bool; nothing here limits it to 0 and 1.
        /// </summary>
        public int isRCP { get; set; }
    }

    public class MarketWiseLiabilities
    {
        public int EventTypeId { get; set; }
        public int ExchangeId { get; set; }
        public string MarketId { get; set; }
        public string MarketName { get; set; }
        public string MarketSubName { get; set; }
        public double Liability { get; set; }
    }

    /// <summary>
    /// Members take the implicit values 0 to 4 in the order listed, so a NavEntryType that is never
    /// set reads as Sport. Reordering the members changes the number each name maps to.
    /// </summary>
    public enum NavEntryType
    {
        Sport,
        Event,
        Group,
        Race,
        Match
    }

    public class NavigationEntry
    {
        public string id { get; set; }
        public string name { get; set; }
        public NavEntryType type { get; set; }
    }

    public class Announcement
    {
        public string anouncement { get; set; }
    }

    public class ShareHolderTabViewRights
    {
        /// <summary>
        /// Nullable, so an id that was never set stays null and can be told apart from a real 0.
        /// </summary>
        public int? DebitAccountId { get; set; }
        public int? CashAccID { get; set; }
    }

    public class ReportRange
    {
        public string ResellerId { get; set; }
        /// <summary>
        /// The range ends are strings, not DateTime; nothing here parses them, checks their format
        /// or checks that from comes before to.
        /// </summary>
        public string from { get; set; }
        public string to { get; set; }
    }

    /// <summary>
    /// ODDS is 0 and LINE is 1, so a MarketDescription whose BettingType is never set reads as
    /// ODDS.
    /// </summary>
    public enum MarketBettingType
    {
        ODDS,
        LINE
    }

    public class MarketDescription
    {
        public MarketBettingType BettingType { get; set; }
    }

    public class Event
    {
        public string Name { get; set; }
    }

    public class EventType
    {
        public string Id { get; set; }
    }

    public class RunnerMetadata
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class RunnerCatalog
    {
        public long SelectionId { get; set; }
        public string RunnerName { get; set; }
        public double Handicap { get; set; }
        /// <summary>
        /// Null until assigned, like every list property in this file, so code that iterates it
        /// needs an assigned list or a null check.
        /// </summary>
        public List<RunnerMetadata> Metadata { get; set; }
    }

    public class MarketCatalogueL
    {
        public string MarketId { get; set; }
        public string MarketName { get; set; }
        public DateTime MarketStartTime { get; set; }
        public double TotalMatched { get; set; }
        public MarketDescription Description { get; set; }
        public Event Event { get; set; }
        public EventType EventType { get; set; }
        public List<RunnerCatalog> Runners { get; set; }
    }

    public class RunnerDescription
    {
        public long SelectionId { get; set; }
        public string RunnerName { get; set; }
        public double Handicap { get; set; }
    }

    public class MarketCatalogue
    {
        public string MarketId { get; set; }
        public List<RunnerDescription> Runners { get; set; }
    }

    public class PriceSize
    {
        public double Price { get; set; }
        public double Size { get; set; }
    }

    public class ExchangePrices
    {
        public List<PriceSize> AvailableToBack { get; set; }
        public List<PriceSize> AvailableToLay { get; set; }
    }

    public class Runner
    {
        public long SelectionId { get; set; }
        public ExchangePrices ExchangePrices { get; set; }
    }

    public class MarketBook
    {
        public string MarketId { get; set; }
        public List<Runner> Runners { get; set; }
    }

    public class MarketBookRequest
    {
        public List<string> marketIds { get; set; }
        public bool includeProfitLoss { get; set; }
        public string requestId { get; set; }
        public bool checkLineMarkets { get; set; }
    }

    public class ScoreLine
    {
        public int score { get; set; }
        /// <summary>
        /// position is nullable and score is not, so a score line may have no position but always
        /// has a score, which is 0 by default.
        /// </summary>
        public double? position { get; set; }
    }

    public class MarketScoreLine
    {
        public List<ScoreLine> scoreLine { get; set; }
    }
}
