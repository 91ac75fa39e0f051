/*
 * Plain holder for the identity and setup values of a frog.
 */
namespace FIO.Server.Helpers {
    public class FrogToSpawn {
        public int playerId;
        public int networkId;
        public string name;
        public byte assetName;
        public bool autoRotate;
    }
}
