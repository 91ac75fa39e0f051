/*
 * Plain record of a player account: id, ai flag, names, credentials and email, validation flag,
 * and creation and activity dates as strings. It also holds the last IP, continent and country
 * ints, coins, and settings flags including emoticons text.
 */
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {
    public class Player {

        public int id;
        public bool ai;
        public string playername;
        public string username;
        public string password;
        public string email;
        public bool validated;
        public string dateValidated;
        public string dateCreated;
        public string dateActive;
        public string lastIpAddress;
        public int continent;
        public int country;
        public int coins;
        public bool noads;
        public bool notifyFriendOnline;
        public bool enableAudio;
        public string emoticons;
    }
}
