/*
 * Reads a player's end-of-game results from a network Reader and builds the summary sentences
 * shown for them. The constructor must consume fields in exactly the order the sender wrote them.
 * The three Get methods only format the stored values, using rich-text b and color tags and n0
 * digit grouping.
 */
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {
    public class EndOfGameStats {

        public int statId;
        public int killerPlayerId;
        public string killerPlayername;
        public int coinsEarned;
        public int pointsEarned;
        public long bestPointsToday;
        public long bestPointsAllTime;

        /// <summary>
        /// Reads seven values in a fixed order: int, int, string, then four ints. Moving any line
        /// misaligns every field read after it.
        /// </summary>
        public EndOfGameStats(Reader networkReader) {

            statId = networkReader.ReadInt();
            killerPlayerId = networkReader.ReadInt();
            killerPlayername = networkReader.ReadString();
            coinsEarned = networkReader.ReadInt();
            pointsEarned = networkReader.ReadInt();
            // Both bests arrive as ints and are widened to long on assignment.
            bestPointsToday = networkReader.ReadInt();
            bestPointsAllTime = networkReader.ReadInt();
        }

        public string GetTopLineStat() {

            // An empty killer name shows the killer as Unknown in orange. Otherwise the sentence
            // stops at "killed by" and does not include the name.
            if (killerPlayername.Length <= 0)
            {
                return "You scored <b>" + string.Format("{0:n0}", pointsEarned) + "</b> points, and were killed by <b><color=#FF7900FF>Unknown</color></b>";
            }
            else
            {
                return "You scored <b>" + string.Format("{0:n0}", pointsEarned) + "</b> points, and were killed by";
            }
        }

        public string GetPointsTodayComparison() {

            // Zero or below counts as no earlier score today. Only a strictly higher score is a
            // new best: pointsEarned 1500 against bestPointsToday 1200 gives "new daily best of
            // 1,500", while an equal score shows the old best.
            if (bestPointsToday <= 0)
            {
                return "This is your first score today.";
            }
            else
            {
                if (pointsEarned > bestPointsToday)
                {
                    return "You've set a new daily best of <b>" + string.Format("{0:n0}", pointsEarned) + "</b>!";
                }
                else
                {
                    return "Your best score today is <b>" + string.Format("{0:n0}", bestPointsToday) + "</b>.";
                }
            }
        }

        public string GetPointsAllTimeComparison() {

            // Follows the same rules as the daily comparison, measured against the all-time best.
            if (bestPointsAllTime <= 0)
            {
                return "This is your first ever score.";
            }
            else
            {
                if (pointsEarned > bestPointsAllTime)
                {
                    return "You've set a new best-ever score of <b>" + string.Format("{0:n0}", pointsEarned) + "</b>!";
                }
                else
                {
                    return "Your best score of all time is <b>" + string.Format("{0:n0}", bestPointsAllTime) + "</b>.";
                }
            }
        }
    }
}
