/*
 * Byte-sized collection state for the network: idle 0, collecting 2, returning 3, none 4.
 */
using UnityEngine;

namespace FIO.Frogs.Enums
{
    public enum NetworkedCollectionState : byte
    {
        idle,
        collecting = 2,
        returning = 3,
        none
    }
}
