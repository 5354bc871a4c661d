/*
 * Three lookups over a fixed table of sport ids and names. getEventbyID maps an id to a name and
 * falls back to a text value, getEventbyName maps a name to an id and returns 0 on a miss, and
 * getEventTypes hands the rows out as a list. Nothing is cached or static: each call allocates its
 * rows again and scans them to the end. Names and ids are both unique, so a listed name taken to
 * its id and back returns the same name.
 */
using System;
using System.Collections.Generic;

namespace ObdeRix
{
    /// <summary>
    /// Maps sport event type ids to display names and back. Each method builds its own copy of the
    /// table, so an entry added or changed in one method is not seen by the other two. All three
    /// copies have to be edited together.
    /// </summary>
    internal class EventTypeFinder
    {


        /// <summary>
        /// Returns the display name for an event type id, or the literal "EventName" when the id is
        /// not in the table. The table is rebuilt on every call.
        /// </summary>
        public string getEventbyID(int id)
        {
            // Fallback returned when nothing matches. A caller can only tell it apart from a real
            // name by comparing against this text.
            var Name = "EventName";

            // Ids are unique in this table, so at most one entry can match in the loop below.
            List<localEventwithID> eventsList = new List<localEventwithID>();
            // Each row is a fresh object whose fields are set one by one. A new sport needs a
            // block like this one in this table and in the two tables below, with the same id and
            // the same name text.
            localEventwithID americanFootball = new localEventwithID();
            americanFootball.id = 6423;
            americanFootball.name = "American Football";
            eventsList.Add(americanFootball);

            // The local variable names play no part in any lookup; only the id and name values are
            // compared.
            localEventwithID AustralianRule = new localEventwithID();
            AustralianRule.id = 61420;
            AustralianRule.name = "Australian Rules";
            eventsList.Add(AustralianRule);

            localEventwithID baseball = new localEventwithID();
            baseball.id = 7511;
            baseball.name = "Baseball";
            eventsList.Add(baseball);

            // The name text is "Basketball" with a lowercase second b, so
            // getEventbyName("BasketBall") returns 0 even though the variable is spelled
            // basketBall.
            localEventwithID basketBall = new localEventwithID();
            basketBall.id = 7522;
            basketBall.name = "Basketball";
            eventsList.Add(basketBall);

            localEventwithID bowls = new localEventwithID();
            bowls.id = 998918;
            bowls.name = "Bowls";
            eventsList.Add(bowls);

            localEventwithID boxing = new localEventwithID();
            // Worked example: getEventbyID(6) reaches this row as the sixth entry, sets Name to
            // "Boxing", keeps scanning the remaining rows without another match and returns
            // "Boxing".
            boxing.id = 6;
            boxing.name = "Boxing";
            eventsList.Add(boxing);

            localEventwithID cricket = new localEventwithID();
            cricket.id = 4;
            cricket.name = "Cricket";
            eventsList.Add(cricket);

            localEventwithID cycling = new localEventwithID();
            cycling.id = 11;
            cycling.name = "Cycling";
            eventsList.Add(cycling);

            localEventwithID darts = new localEventwithID();
            darts.id = 3503;
            darts.name = "Darts";
            eventsList.Add(darts);

            localEventwithID financialBets = new localEventwithID();
            financialBets.id = 6231;
            financialBets.name = "Financial Bets";
            eventsList.Add(financialBets);

            localEventwithID floorball = new localEventwithID();
            floorball.id = 998920;
            floorball.name = "Floorball";
            eventsList.Add(floorball);

            localEventwithID golf = new localEventwithID();
            golf.id = 3;
            golf.name = "Golf";
            eventsList.Add(golf);

            localEventwithID greyHoundRacing = new localEventwithID();
            greyHoundRacing.id = 4339;
            greyHoundRacing.name = "Greyhound Racing";
            eventsList.Add(greyHoundRacing);

            localEventwithID greyHoundTodaysCard = new localEventwithID();
            // Id 15 resolves here and in getEventbyName, but it never appears in the list that
            // getEventTypes returns.
            greyHoundTodaysCard.id = 15;
            greyHoundTodaysCard.name = "Greyhound - Todays Card";
            eventsList.Add(greyHoundTodaysCard);

            localEventwithID handball = new localEventwithID();
            handball.id = 468328;
            handball.name = "Handball";
            eventsList.Add(handball);

            localEventwithID horseRacing = new localEventwithID();
            horseRacing.id = 7;
            horseRacing.name = "Horse Racing";
            eventsList.Add(horseRacing);

            localEventwithID horseTodaysCard = new localEventwithID();
            // Id 13 is in the same position as 15: it resolves in both lookups but is not in the
            // displayed list.
            horseTodaysCard.id = 13;
            horseTodaysCard.name = "Horse Racing - Todays Card";
            eventsList.Add(horseTodaysCard);

            localEventwithID iceHockey = new localEventwithID();
            iceHockey.id = 7524;
            iceHockey.name = "Ice Hockey";
            eventsList.Add(iceHockey);

            localEventwithID mmas = new localEventwithID();
            // The ids in this table go up to 26686903, well inside int range, so the int parameter
            // and field hold them without overflow.
            mmas.id = 26420387;
            mmas.name = "Mixed Martial Arts";
            eventsList.Add(mmas);

            localEventwithID motorSports = new localEventwithID();
            motorSports.id = 8;
            motorSports.name = "Motor Sport";
            eventsList.Add(motorSports);

            localEventwithID olympics = new localEventwithID();
            olympics.id = 26686903;
            // getEventbyName matches this name only when given the full exact text, including the
            // part after the space.
            olympics.name = "Olympics 2012";
            eventsList.Add(olympics);

            localEventwithID pelota = new localEventwithID();
            pelota.id = 5412697;
            pelota.name = "Pelota";
            eventsList.Add(pelota);

            localEventwithID poker = new localEventwithID();
            poker.id = 315220;
            poker.name = "Poker";
            eventsList.Add(poker);

            localEventwithID politics = new localEventwithID();
            politics.id = 2378961;
            politics.name = "Politics";
            eventsList.Add(politics);

            localEventwithID rugbyLeague = new localEventwithID();
            rugbyLeague.id = 1477;
            rugbyLeague.name = "Rugby League";
            eventsList.Add(rugbyLeague);

            localEventwithID rugbyUnion = new localEventwithID();
            rugbyUnion.id = 5;
            rugbyUnion.name = "Rugby Union";
            eventsList.Add(rugbyUnion);

            localEventwithID snooker = new localEventwithID();
            snooker.id = 6422;
            snooker.name = "Snooker";
            eventsList.Add(snooker);

            localEventwithID soccer = new localEventwithID();
            // The match is on the whole string, not a prefix: getEventbyName("Soccer") returns 1
            // and getEventbyName("Soccer - Fixtures") returns 14, even though one name starts with
            // the other.
            soccer.id = 1;
            soccer.name = "Soccer";
            eventsList.Add(soccer);

            localEventwithID soccerFixture = new localEventwithID();
            soccerFixture.id = 14;
            soccerFixture.name = "Soccer - Fixtures";
            eventsList.Add(soccerFixture);

            localEventwithID specialBets = new localEventwithID();
            specialBets.id = 10;
            specialBets.name = "Special Bets";
            eventsList.Add(specialBets);

            localEventwithID tennis = new localEventwithID();
            tennis.id = 2;
            tennis.name = "Tennis";
            eventsList.Add(tennis);

            localEventwithID volleyball = new localEventwithID();
            volleyball.id = 998917;
            volleyball.name = "Volleyball";
            eventsList.Add(volleyball);

            localEventwithID winterSports = new localEventwithID();
            // This is the last row. The scan below still visits all 33 rows for every call,
            // whether or not the id matched early.
            winterSports.id = 451485;
            winterSports.name = "Winter Sports";
            eventsList.Add(winterSports);


            // The loop does not stop at the first match. With unique ids the result is the same,
            // but if a duplicate id were added, the later entry would win.
            foreach (var item in eventsList)
            {
                // Ids are compared as plain ints, so 0, negative ids and ids absent from the table
                // all fall through to the fallback text.
                if (item.id == id)
                {
                    // Overwrites the fallback. With unique ids, this happens at most once per
                    // call.
                    Name = item.name;
                }
            }
            // For id 4, the seventh row (Cricket) matches and "Cricket" is returned; for id 9, no
            // row matches and the fallback text is returned.
            return Name;
        }


        /// <summary>
        /// Returns the id for an exact display name, or 0 when the name is not found. No entry uses
        /// id 0, so 0 always means no match.
        /// </summary>
        public int getEventbyName(string Name)
        {
            int id = 0;

            // This table holds the same 33 rows as the one in getEventbyID, in the same order. The
            // two have to stay identical for a name-to-id-to-name round trip to hold.
            List<localEventwithID> eventsList = new List<localEventwithID>();
            localEventwithID americanFootball = new localEventwithID();
            americanFootball.id = 6423;
            americanFootball.name = "American Football";
            eventsList.Add(americanFootball);

            localEventwithID AustralianRule = new localEventwithID();
            AustralianRule.id = 61420;
            AustralianRule.name = "Australian Rules";
            eventsList.Add(AustralianRule);

            localEventwithID baseball = new localEventwithID();
            baseball.id = 7511;
            baseball.name = "Baseball";
            eventsList.Add(baseball);

            localEventwithID basketBall = new localEventwithID();
            basketBall.id = 7522;
            basketBall.name = "Basketball";
            eventsList.Add(basketBall);

            localEventwithID bowls = new localEventwithID();
            bowls.id = 998918;
            bowls.name = "Bowls";
            eventsList.Add(bowls);

            localEventwithID boxing = new localEventwithID();
            boxing.id = 6;
            boxing.name = "Boxing";
            eventsList.Add(boxing);

            localEventwithID cricket = new localEventwithID();
            cricket.id = 4;
            cricket.name = "Cricket";
            eventsList.Add(cricket);

            localEventwithID cycling = new localEventwithID();
            cycling.id = 11;
            cycling.name = "Cycling";
            eventsList.Add(cycling);

            localEventwithID darts = new localEventwithID();
            darts.id = 3503;
            darts.name = "Darts";
            eventsList.Add(darts);

            localEventwithID financialBets = new localEventwithID();
            financialBets.id = 6231;
            financialBets.name = "Financial Bets";
            eventsList.Add(financialBets);

            localEventwithID floorball = new localEventwithID();
            floorball.id = 998920;
            floorball.name = "Floorball";
            eventsList.Add(floorball);

            localEventwithID golf = new localEventwithID();
            golf.id = 3;
            golf.name = "Golf";
            eventsList.Add(golf);

            localEventwithID greyHoundRacing = new localEventwithID();
            greyHoundRacing.id = 4339;
            greyHoundRacing.name = "Greyhound Racing";
            eventsList.Add(greyHoundRacing);

            localEventwithID greyHoundTodaysCard = new localEventwithID();
            // Because 15 is missing from getEventTypes, no name taken from that list can produce
            // 15 here, although a caller passing this exact text directly still gets it.
            greyHoundTodaysCard.id = 15;
            greyHoundTodaysCard.name = "Greyhound - Todays Card";
            eventsList.Add(greyHoundTodaysCard);

            localEventwithID handball = new localEventwithID();
            handball.id = 468328;
            handball.name = "Handball";
            eventsList.Add(handball);

            localEventwithID horseRacing = new localEventwithID();
            horseRacing.id = 7;
            horseRacing.name = "Horse Racing";
            eventsList.Add(horseRacing);

            localEventwithID horseTodaysCard = new localEventwithID();
            horseTodaysCard.id = 13;
            horseTodaysCard.name = "Horse Racing - Todays Card";
            eventsList.Add(horseTodaysCard);

            localEventwithID iceHockey = new localEventwithID();
            iceHockey.id = 7524;
            iceHockey.name = "Ice Hockey";
            eventsList.Add(iceHockey);

            localEventwithID mmas = new localEventwithID();
            // Worked example: getEventbyName("Mixed Martial Arts") returns 26420387, and
            // getEventbyID(26420387) returns that name again.
            mmas.id = 26420387;
            mmas.name = "Mixed Martial Arts";
            eventsList.Add(mmas);

            localEventwithID motorSports = new localEventwithID();
            motorSports.id = 8;
            motorSports.name = "Motor Sport";
            eventsList.Add(motorSports);

            localEventwithID olympics = new localEventwithID();
            olympics.id = 26686903;
            olympics.name = "Olympics 2012";
            eventsList.Add(olympics);

            localEventwithID pelota = new localEventwithID();
            pelota.id = 5412697;
            pelota.name = "Pelota";
            eventsList.Add(pelota);

            localEventwithID poker = new localEventwithID();
            poker.id = 315220;
            poker.name = "Poker";
            eventsList.Add(poker);

            localEventwithID politics = new localEventwithID();
            politics.id = 2378961;
            politics.name = "Politics";
            eventsList.Add(politics);

            localEventwithID rugbyLeague = new localEventwithID();
            rugbyLeague.id = 1477;
            rugbyLeague.name = "Rugby League";
            eventsList.Add(rugbyLeague);

            localEventwithID rugbyUnion = new localEventwithID();
            // Rugby Union (5) and Rugby League (1477) are separate rows. A name that differs only
            // in the second word maps to a different id.
            rugbyUnion.id = 5;
            rugbyUnion.name = "Rugby Union";
            eventsList.Add(rugbyUnion);

            localEventwithID snooker = new localEventwithID();
            snooker.id = 6422;
            snooker.name = "Snooker";
            eventsList.Add(snooker);

            localEventwithID soccer = new localEventwithID();
            soccer.id = 1;
            soccer.name = "Soccer";
            eventsList.Add(soccer);

            localEventwithID soccerFixture = new localEventwithID();
            soccerFixture.id = 14;
            soccerFixture.name = "Soccer - Fixtures";
            eventsList.Add(soccerFixture);

            localEventwithID specialBets = new localEventwithID();
            specialBets.id = 10;
            specialBets.name = "Special Bets";
            eventsList.Add(specialBets);

            localEventwithID tennis = new localEventwithID();
            tennis.id = 2;
            tennis.name = "Tennis";
            eventsList.Add(tennis);

            localEventwithID volleyball = new localEventwithID();
            volleyball.id = 998917;
            volleyball.name = "Volleyball";
            eventsList.Add(volleyball);

            localEventwithID winterSports = new localEventwithID();
            winterSports.id = 451485;
            winterSports.name = "Winter Sports";
            eventsList.Add(winterSports);


            // Each call compares against all 33 names, with no early exit. An empty string returns
            // 0, because no row has an empty name.
            foreach (var item in eventsList)
            {
                // Ordinal, case-sensitive comparison: "soccer", or "Soccer " with a trailing
                // space, returns 0. A null Name matches nothing and also gives 0.
                if (item.name == Name)
                {
                    // Names are unique, so at most one row sets id, and the final value is either
                    // that row's id or 0.
                    id = item.id;
                }
            }
            // The caller must treat 0 as not found, because this method signals a miss in no other
            // way.
            return id;
        }


        /// <summary>
        /// Lists the event types for display. This list has 31 entries. It leaves out "Greyhound -
        /// Todays Card" (15) and "Horse Racing - Todays Card" (13), which getEventbyID and
        /// getEventbyName still resolve.
        /// </summary>
        public List<localEventwithID> getEventTypes()
        {
            // A new list is returned on each call, so a caller may add or remove entries without
            // affecting later calls.
            List <localEventwithID> eventsList = new List<localEventwithID>();


            // This table has the same order as the other two, minus two rows, so positions differ
            // past Greyhound Racing. Handball is at index 13 here but at 14 in the other tables,
            // and Ice Hockey is at 15 here but at 17 there. A list index taken from this method
            // must not be used as a position in the other tables.
            localEventwithID americanFootball = new localEventwithID();
            americanFootball.id = 6423;
            americanFootball.name = "American Football";
            eventsList.Add(americanFootball);

            localEventwithID AustralianRule = new localEventwithID();
            AustralianRule.id = 61420;
            AustralianRule.name = "Australian Rules";
            eventsList.Add(AustralianRule);

            localEventwithID baseball = new localEventwithID();
            baseball.id = 7511;
            baseball.name = "Baseball";
            eventsList.Add(baseball);

            localEventwithID basketBall = new localEventwithID();
            basketBall.id = 7522;
            basketBall.name = "Basketball";
            eventsList.Add(basketBall);

            localEventwithID bowls = new localEventwithID();
            bowls.id = 998918;
            bowls.name = "Bowls";
            eventsList.Add(bowls);

            localEventwithID boxing = new localEventwithID();
            boxing.id = 6;
            boxing.name = "Boxing";
            eventsList.Add(boxing);

            localEventwithID cricket = new localEventwithID();
            cricket.id = 4;
            cricket.name = "Cricket";
            eventsList.Add(cricket);

            localEventwithID cycling = new localEventwithID();
            cycling.id = 11;
            cycling.name = "Cycling";
            eventsList.Add(cycling);

            localEventwithID darts = new localEventwithID();
            darts.id = 3503;
            darts.name = "Darts";
            eventsList.Add(darts);

            localEventwithID financialBets = new localEventwithID();
            financialBets.id = 6231;
            financialBets.name = "Financial Bets";
            eventsList.Add(financialBets);

            localEventwithID floorball = new localEventwithID();
            floorball.id = 998920;
            floorball.name = "Floorball";
            eventsList.Add(floorball);

            localEventwithID golf = new localEventwithID();
            golf.id = 3;
            golf.name = "Golf";
            eventsList.Add(golf);

            localEventwithID greyHoundRacing = new localEventwithID();
            greyHoundRacing.id = 4339;
            greyHoundRacing.name = "Greyhound Racing";
            eventsList.Add(greyHoundRacing);

            // The "Greyhound - Todays Card" entry (15), which follows Greyhound Racing in the
            // other two tables, is absent here.
            localEventwithID handball = new localEventwithID();
            // From this row on, each index is one lower than in the tables of getEventbyID and
            // getEventbyName.
            handball.id = 468328;
            handball.name = "Handball";
            eventsList.Add(handball);

            localEventwithID horseRacing = new localEventwithID();
            horseRacing.id = 7;
            horseRacing.name = "Horse Racing";
            eventsList.Add(horseRacing);

            // The "Horse Racing - Todays Card" entry (13), which follows Horse Racing in the other
            // two tables, is absent here.
            localEventwithID iceHockey = new localEventwithID();
            // From this row on, the offset grows to two, because the Horse Racing - Todays Card
            // row is also missing.
            iceHockey.id = 7524;
            iceHockey.name = "Ice Hockey";
            eventsList.Add(iceHockey);

            localEventwithID mmas = new localEventwithID();
            mmas.id = 26420387;
            mmas.name = "Mixed Martial Arts";
            eventsList.Add(mmas);

            localEventwithID motorSports = new localEventwithID();
            motorSports.id = 8;
            motorSports.name = "Motor Sport";
            eventsList.Add(motorSports);

            localEventwithID olympics = new localEventwithID();
            olympics.id = 26686903;
            olympics.name = "Olympics 2012";
            eventsList.Add(olympics);

            localEventwithID pelota = new localEventwithID();
            pelota.id = 5412697;
            pelota.name = "Pelota";
            eventsList.Add(pelota);

            localEventwithID poker = new localEventwithID();
            poker.id = 315220;
            poker.name = "Poker";
            eventsList.Add(poker);

            localEventwithID politics = new localEventwithID();
            politics.id = 2378961;
            politics.name = "Politics";
            eventsList.Add(politics);

            localEventwithID rugbyLeague = new localEventwithID();
            rugbyLeague.id = 1477;
            rugbyLeague.name = "Rugby League";
            eventsList.Add(rugbyLeague);

            localEventwithID rugbyUnion = new localEventwithID();
            rugbyUnion.id = 5;
            rugbyUnion.name = "Rugby Union";
            eventsList.Add(rugbyUnion);

            localEventwithID snooker = new localEventwithID();
            snooker.id = 6422;
            snooker.name = "Snooker";
            eventsList.Add(snooker);

            localEventwithID soccer = new localEventwithID();
            soccer.id = 1;
            soccer.name = "Soccer";
            eventsList.Add(soccer);

            localEventwithID soccerFixture = new localEventwithID();
            soccerFixture.id = 14;
            soccerFixture.name = "Soccer - Fixtures";
            eventsList.Add(soccerFixture);

            localEventwithID specialBets = new localEventwithID();
            specialBets.id = 10;
            specialBets.name = "Special Bets";
            eventsList.Add(specialBets);

            localEventwithID tennis = new localEventwithID();
            tennis.id = 2;
            tennis.name = "Tennis";
            eventsList.Add(tennis);

            localEventwithID volleyball = new localEventwithID();
            volleyball.id = 998917;
            volleyball.name = "Volleyball";
            eventsList.Add(volleyball);

            localEventwithID winterSports = new localEventwithID();
            winterSports.id = 451485;
            winterSports.name = "Winter Sports";
            eventsList.Add(winterSports);

            // The rows are new objects with public setters, so a caller that edits an id or a name
            // changes only its own copy; the lookup methods build their own rows and do not see
            // the change.
            return eventsList;
        }

    }

    /// <summary>
    /// Plain id/name pair used as one row of the event type table.
    /// </summary>
    public class localEventwithID
    {
        /// <summary>
        /// A row whose id is never set keeps the int default of 0, which is the same value
        /// getEventbyName uses for no match.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// The name is compared with ==, so the text must match exactly, including case and
        /// spacing.
        /// </summary>
        public String name { get; set; }

    }
}
