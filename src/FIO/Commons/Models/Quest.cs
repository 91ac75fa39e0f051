/*
 * Plain quest record: id, description, calculation text, a value, the player's value and a
 * rewarded flag.
 */
namespace FIO.Commons.Models {

    public class Quest {

        public int id;
        public string description;
        public string calculation;
        public double value;
        public double playerValue;
        public bool rewarded;
    }
}
