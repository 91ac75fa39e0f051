/*
 * Plain record of one friend-search hit: a player id and a player name.
 */
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {
    public class FriendSearchResult {

        public int id;
        public string playername;
    }
}
