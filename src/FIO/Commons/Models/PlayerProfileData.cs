/*
 * Plain record of a player's profile: name, world, continent and country ranks, continent and
 * country ids, and an owned frog list. Points, frogs and flies each come as an int best, a double
 * average and an int total, while the multiplier has only a best and an average.
 */
using System.Collections.Generic;
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {

    public class PlayerProfileData {

        public string playername;
        public int worldRank;
        public int continentRank;
        public int countryRank;
        public int continentId;
        public int countryId;
        public int pointsBest;
        public double pointsAverage;
        public int pointsTotal;
        public double multiplierBest;
        public double multiplierAverage;
        public int frogsBest;
        public double frogsAverage;
        public int frogsTotal;
        public int fliesBest;
        public double fliesAverage;
        public int fliesTotal;
        public List<Frog> frogs;
    }
}
