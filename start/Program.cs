// The start: builds the named scene in code, as a Unity scene and its prefabs would hold it, and
// runs the Unity stand-in's frame loop until the program quits.
using System;
using StandIn;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = args.Length > 0 ? args[0] : "";
            if (!Scenes.Build(scene, args))
            {
                Console.Error.WriteLine("usage: dotnet run --project start -- SCENE [args]\nscenes: " + Scenes.Names);
                return 2;
            }
            Engine.Run();
            return 0;
        }
    }
}
