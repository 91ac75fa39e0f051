// The start's scenes: each builder creates the GameObjects a Unity scene would hold, adds the
// project's components and sets their fields. Game logic stays in src/.
using System;
using StandIn;
using UnityEngine;

namespace Start
{
    public static partial class Scenes
    {
        public const string Names = "testing";

        /// <summary>Builds the named scene; false when there is none by that name.</summary>
        public static bool Build(string scene, string[] args)
        {
            Engine.Scene = scene;
            switch (scene)
            {
                case "testing": Testing(); return true;
                default: return false;
            }
        }

        /// <summary>One GameObject with the Testing component.</summary>
        public static void Testing()
        {
            new GameObject("Testing").AddComponent<global::Testing>();
        }
    }
}
