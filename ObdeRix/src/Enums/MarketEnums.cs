/*
 * Two status enums whose members number from zero in the order listed.
 */
namespace ObdeRix.Enums
{
    public enum MarketStatus
    {
        INACTIVE,
        OPEN,
        SUSPENDED,
        CLOSED
    }

    public enum RunnerStatus
    {
        ACTIVE,
        WINNER,
        LOSER,
        REMOVED
    }
}
