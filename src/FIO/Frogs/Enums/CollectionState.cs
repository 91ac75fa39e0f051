using UnityEngine;

namespace FIO.Frogs.Enums
{
    /// <summary>
    /// Whether a frog is still looking for something to collect or is collecting it.
    /// </summary>
    public enum CollectionState : int
    {
        seeking,
        collecting
    }
}
