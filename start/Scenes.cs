// The start's scenes: each builder creates the GameObjects a Unity scene would hold, adds the
// project's components and sets their fields. Game logic stays in src/.
using System;
using StandIn;
using UnityEngine;

namespace Start
{
    public static partial class Scenes
    {
        public const string Names = "server [-u USER -p PASS] [-r REGION], client, testclient IP, tutorial NAME, frogtest, testing";

        /// <summary>Builds the named scene; false when there is none by that name.</summary>
        public static bool Build(string scene, string[] args)
        {
            Engine.Scene = scene;
            bool built = false;
            switch (scene)
            {
                case "testing": Testing(); return true;
                case "server": Server(ref built); break;
                case "testclient": TestClient(args.Length > 1 ? args[1] : "127.0.0.1", ref built); break;
                case "client": Client(ref built); break;
                case "tutorial": Tutorial(args.Length > 1 ? args[1] : "", ref built); break;
                case "frogtest": FrogTest(ref built); break;
            }
            return built;
        }

        static partial void Server(ref bool built);
        static partial void TestClient(string address, ref bool built);
        static partial void Client(ref bool built);
        static partial void Tutorial(string name, ref bool built);
        static partial void FrogTest(ref bool built);

        /// <summary>One GameObject with the Testing component.</summary>
        public static void Testing()
        {
            new GameObject("Testing").AddComponent<global::Testing>();
        }
    }
}
