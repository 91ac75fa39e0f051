/*
 * Jump phases: idle, rotating, jumping and landing, with values 0 to 3.
 */
using UnityEngine;

namespace FIO.Frogs.Enums
{
    public enum JumpState : int
    {
        idle,
        rotating,
        jumping,
        landing
    }
}
