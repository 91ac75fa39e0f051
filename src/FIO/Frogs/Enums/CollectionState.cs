using UnityEngine;

namespace FIO.Frogs.Enums
{
    /// <summary>
    /// Whether a frog is still looking for something to collect, is collecting it or is pulling
    /// its tongue back. Sent as NetworkedCollectionState, so the values match it.
    /// </summary>
    public enum CollectionState : int
    {
        seeking,
        collecting = 2,
        returning = 3
    }
}
