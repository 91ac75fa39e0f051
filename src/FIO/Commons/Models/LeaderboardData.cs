/*
 * Plain leaderboard row holding a player id, name, a double score and a position.
 */
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {
    public class LeaderboardData {

        public int id;
        public string playername;
        public double score;
        public int position;
    }
}
