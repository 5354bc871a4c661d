/*
 * Declares the order type, persistence type and side enums for a placed instruction; the
 * data-contract attributes on every member make DataContractSerializer carry each value by its
 * name.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json.Linq;

namespace ObdeRix
{
    [DataContract]
    public enum OrderType
    {
        [EnumMember]
        LIMIT,
        [EnumMember]
        LIMIT_ON_CLOSE,
        [EnumMember]
        MARKET_ON_CLOSE
    }

    [DataContract]
    public enum PersistenceType
    {
        [EnumMember]
        LAPSE,
        [EnumMember]
        PERSIST,
        [EnumMember]
        MARKET_ON_CLOSE
    }


    [DataContract]
    public enum Side
    {
        [EnumMember]
        BACK,
        [EnumMember]
        LAY
    }
}
