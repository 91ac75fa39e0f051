/*
 * Plain record for one row of a game list: game id, score, player and killer ids and names, and
 * timeago text.
 */
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {
    public class GameListData {

        public int id;
        public int score;
        public int playerId;
        public string playername;
        public int killerPlayerId;
        public string killerPlayername;
        public string timeago;
    }
}
