/*
 * Declares the status and error-code enums that describe the outcome of placing instructions, at
 * two levels: a whole execution report and each single instruction inside it. All four carry
 * DataContract with EnumMember on every member, so DataContractSerializer writes and reads each
 * value by its member name rather than its number.
 */
using ObdeRix;
using System.Runtime.Serialization;

namespace ObdeRix
{
    /// <summary>
    /// Overall outcome of an execution; unlike InstructionReportStatus it has an extra
    /// PROCESSED_WITH_ERRORS member.
    /// </summary>
    [DataContract]
    public enum ExecutionReportStatus
    {
        [EnumMember]
        SUCCESS,
        [EnumMember]
        FAILURE,
        [EnumMember]
        PROCESSED_WITH_ERRORS,
        [EnumMember]
        TIMEOUT
    }

    /// <summary>
    /// Error code for the execution as a whole; names such as INSUFFICIENT_FUNDS recur in
    /// InstructionReportErrorCode at different positions (5 here, 11 there), so convert between the
    /// two by name, never by casting.
    /// </summary>
    [DataContract]
    public enum ExecutionReportErrorCode
    {
        [EnumMember]
        ERROR_IN_MATCHER,
        [EnumMember]
        PROCESSED_WITH_ERRORS,
        [EnumMember]
        BET_ACTION_ERROR,
        [EnumMember]
        INVALID_ACCOUNT_STATE,
        [EnumMember]
        INVALID_WALLET_STATUS,
        [EnumMember]
        INSUFFICIENT_FUNDS,
        [EnumMember]
        LOSS_LIMIT_EXCEEDED,
        [EnumMember]
        MARKET_SUSPENDED,
        [EnumMember]
        MARKET_NOT_OPEN_FOR_BETTING,
        [EnumMember]
        DUPLICATE_TRANSACTION,
        [EnumMember]
        INVALID_ORDER,
        [EnumMember]
        INVALID_MARKET_ID,
        [EnumMember]
        PERMISSION_DENIED,
        [EnumMember]
        DUPLICATE_BETIDS,
        [EnumMember]
        NO_ACTION_REQUIRED,
        [EnumMember]
        SERVICE_UNAVAILABLE,
        [EnumMember]
        REJECTED_BY_REGULATOR
    }

    [DataContract]
    public enum InstructionReportStatus
    {
        [EnumMember]
        SUCCESS,
        [EnumMember]
        FAILURE,
        [EnumMember]
        TIMEOUT
    }

    [DataContract]
    public enum InstructionReportErrorCode
    {
        /// <summary>
        /// OK is the first member, with value 0, so a default-initialised field of this type reads
        /// as OK.
        /// </summary>
        [EnumMember]
        OK,
        [EnumMember]
        INVALID_BET_SIZE,
        [EnumMember]
        INVALID_RUNNER,
        [EnumMember]
        BET_TAKEN_OR_LAPSED,
        [EnumMember]
        BET_IN_PROGRESS,
        [EnumMember]
        RUNNER_REMOVED,
        [EnumMember]
        MARKET_NOT_OPEN_FOR_BETTING,
        [EnumMember]
        LOSS_LIMIT_EXCEEDED,
        [EnumMember]
        MARKET_NOT_OPEN_FOR_BSP_BETTING,
        [EnumMember]
        INVALID_PRICE_EDIT,
        [EnumMember]
        INVALID_ODDS,
        [EnumMember]
        INSUFFICIENT_FUNDS,
        [EnumMember]
        INVALID_PERSISTENCE_TYPE,
        [EnumMember]
        ERROR_IN_MATCHER,
        [EnumMember]
        INVALID_BACK_LAY_COMBINATION,
        [EnumMember]
        ERROR_IN_ORDER,
        [EnumMember]
        INVALID_BID_TYPE,
        [EnumMember]
        INVALID_BET_ID,
        [EnumMember]
        CANCELLED_NOT_PLACED,
        [EnumMember]
        RELATED_ACTION_FAILED,
        [EnumMember]
        NO_ACTION_REQUIRED
    }
}
