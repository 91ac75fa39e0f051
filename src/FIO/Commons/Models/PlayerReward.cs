/*
 * Plain record of a reward given to a player: id, player id, two text lines and a resource path.
 */
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {
    public class PlayerReward {

        public int id;
        public int playerId;
        public string topline;
        public string bottomline;
        public string resourcePath;
    }
}
