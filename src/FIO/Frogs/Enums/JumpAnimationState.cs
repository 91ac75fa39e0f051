/*
 * Jump animation phases, idle through landing, with values 0 to 3.
 */
using UnityEngine;

namespace FIO.Frogs.Enums
{
    public enum JumpAnimationState : int
    {
        idle,
        takeOff,
        midAir,
        landing
    }
}
