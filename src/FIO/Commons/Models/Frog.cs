/*
 * Plain record of a frog: name, thumbnail resource and URL, asset name, coin value, limited and
 * claimed flags, and id.
 */
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {
    public class Frog {

        public string name;
        public string gameThumbnailResource;
        public string webThumbnailUrl;
        public string gameAssetName;
        public int coins;
        public bool limited;
        public int id;
        public bool claimed;
    }
}
