/*
 * Plain data record of a country: id, its continent through continentId, name, code and flag.
 */
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {
    public class Country {

        public int id;
        public int continentId;
        public string name;
        public string code;
        public string flag;
    }
}
