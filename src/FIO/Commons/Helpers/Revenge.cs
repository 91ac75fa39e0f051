/*
 * Records a player id together with a float amount of time left, both set by the constructor.
 */
namespace FIO.Commons.Helpers
{
    public class Revenge
    {
        public int playerid;
        public float timeleft;

        public Revenge(int playerid, float timeleft) {
            this.playerid = playerid;
            this.timeleft = timeleft;
        }
    }
}
