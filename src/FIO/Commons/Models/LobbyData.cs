/*
 * Groups lobby state in one record: the player, their frog and quest lists, the quest time left,
 * rewards and a game token.
 */
using System.Collections.Generic;
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {

    public class LobbyData {

        public Player player;
        public List<Frog> frogs;
        public List<Quest> quests;
        public int questsTimeLeft;
        public List<PlayerReward> rewards;
        public string gameToken;
    }
}
