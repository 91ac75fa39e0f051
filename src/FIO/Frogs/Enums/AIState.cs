/*
 * Two AI states a frog can be in: hungry or angry.
 */
using UnityEngine;

namespace FIO.Frogs.Enums
{
    public enum AIState : int
    {
        hungry,
        angry
    }
}
