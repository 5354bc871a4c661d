/*
 * Extends the market book response with a cricket scoreboard whose fields for both teams, the
 * chase target and commentary are all carried as strings.
 */
using DataTypes.Entities;

namespace ObdeRix.Classes
{
    public class MarketBookResponseExt : MarketBookResponse
    {
        public Scoreboard Scoreboard { get; set; }
    }

    /// <summary>
    /// No field is parsed or validated here: runs, overs and rates stay as text, and any of them
    /// may be null.
    /// </summary>
    public class Scoreboard
    {
        public string marketId { get; set; }
        public string team1 { get; set; }
        public string t1_runs { get; set; }
        public string t1_wickets { get; set; }
        public string t1_overs { get; set; }
        public string t1_crr { get; set; }
        public string team2 { get; set; }
        public string t2_runs { get; set; }
        public string t2_wickets { get; set; }
        public string t2_overs { get; set; }
        public string t2_crr { get; set; }
        public string rrr { get; set; }
        public string target { get; set; }
        public string commentry { get; set; }
        public string recent_string { get; set; }
        public string LastOverLabel { get; set; }
        public string ToWin { get; set; }
    }
}
