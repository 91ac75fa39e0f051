/*
 * Plain record describing one game: player and killer ids and names, score, multiplier, frog and
 * fly counts, and a timeago string.
 */
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {
    public class GameDetailData {

        public int playerId;
        public string playername;
        public int killerPlayerId;
        public string killerPlayername;
        public int score;
        public double multiplier;
        public int frogs;
        public int flies;
        public string timeago;
    }
}
