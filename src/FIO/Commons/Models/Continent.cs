/*
 * Plain data record of a continent: a numeric id, a name and a code.
 */
using FIO.Commons.Components;
using Sybelor.Internals;

namespace FIO.Commons.Models {
    public class Continent {

        public int id;
        public string name;
        public string code;
    }
}
