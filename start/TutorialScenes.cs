// The start: the tutorial scenes and the FrogTest scene. Each holds the client's Game, camera and
// UI (the frogs there call UIManager), frogs made from the client frog prefab with their
// animation asset already attached, and the flies and transforms its script's fields name, placed
// where the script's taps and catches aim.
using System;
using System.Collections.Generic;
using System.Reflection;
using FIO.Commons.Components;
using FIO.Flies.Components;
using FIO.Frogs.Components;
using FIO.Tutorials;
using UnityEngine;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>Where each tutorial's second frog and flies stand; the first frog is at the origin.</summary>
        static readonly Dictionary<string, (Vector2? frog2, Vector2[] flies)> tutorials = new Dictionary<string, (Vector2?, Vector2[])>
        {
            ["AutoRotation"] = (null, new[] { new Vector2(43, 11), new Vector2(60, 0), new Vector2(45, -10) }),
            ["Collecting"] = (null, new[] { new Vector2(60, 0) }),
            ["CollectingFail"] = (null, new[] { new Vector2(75, 0) }),
            ["Jumping"] = (null, new Vector2[0]),
            ["KillLarger"] = (new Vector2(30, 30), new Vector2[0]),
            ["KillLargerFail"] = (new Vector2(60, 20), new Vector2[0]),
            ["KilledByCollision"] = (new Vector2(80, 0), new Vector2[0]),
            ["KilledByLanding"] = (new Vector2(80, 0), new Vector2[0]),
            ["Rotating"] = (null, new Vector2[0]),
        };

        /// <summary>
        /// A tutorial scene: its component with the fields its script uses (game, cam, frog,
        /// frog2, fly or fly1..3, tip, rotator, point, splat and fly prefabs) set by name.
        /// </summary>
        static partial void Tutorial(string name, ref bool built)
        {
            Type type = typeof(Jumping).Assembly.GetType("FIO.Tutorials." + name);
            if (type == null || !tutorials.TryGetValue(name, out var layout)) return;
            Game game = ClientGame();
            ClientUI();
            Frog frog = SceneFrog("Frog", Vector2.zero);
            game.mainCamera.targetFrog = frog;

            var fields = new Dictionary<string, object>
            {
                ["game"] = game,
                ["cam"] = game.mainCamera,
                ["frog"] = frog,
                ["tip"] = frog.tongueTip,
                ["splatPrefab"] = game.frogDeathPrefab,
                ["flyPrefab"] = game.flyPrefab,
            };
            if (layout.frog2.HasValue) fields["frog2"] = SceneFrog("Frog2", layout.frog2.Value);
            for (int i = 0; i < layout.flies.Length; i++)
            {
                var fly = UnityEngine.Object.Instantiate(game.flyPrefab).GetComponent<Fly>();
                fly.transform.position = layout.flies[i];
                fields[layout.flies.Length == 1 ? "fly" : "fly" + (i + 1)] = fly;
            }
            if (type.GetField("rotator") != null)
            {
                var rotator = new GameObject("Rotator").transform;
                new GameObject("Point").transform.SetParent(rotator);
                rotator.GetChild(0).localPosition = new Vector3(0, 20, 0);
                fields["rotator"] = rotator;
                fields["point"] = rotator.GetChild(0);
            }

            var go = Inactive(name);
            var tutorial = go.AddComponent(type);
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (fields.TryGetValue(field.Name, out var value)) field.SetValue(tutorial, value);
            }
            go.SetActive(true);
            built = true;
        }

        /// <summary>The FrogTest scene: a TestFrog with its animation asset, ready to run.</summary>
        static partial void FrogTest(ref bool built)
        {
            Game game = ClientGame();
            ClientUI();
            var go = Inactive("TestFrog");
            var testFrog = go.AddComponent<TestFrog>();
            testFrog.game = game;
            testFrog.mainCamera = game.mainCamera;
            testFrog.body = Child("Body", go.transform).transform;
            testFrog.animator = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(FrogAssetNames[0]), testFrog.body).GetComponent<FrogAnimator>();
            testFrog.ready = true;
            go.SetActive(true);
            built = true;
        }

        /// <summary>A frog of the client frog prefab at a position, its animation asset attached.</summary>
        static Frog SceneFrog(string name, Vector2 position)
        {
            Game game = Game.instance;
            var frog = UnityEngine.Object.Instantiate(game.frogPrefab).GetComponent<Frog>();
            frog.name = name;
            frog.transform.position = position;
            frog.frogData.jumpPosX = position.x;
            frog.frogData.jumpPosY = position.y;
            frog.frogAnimator = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(FrogAssetNames[0]), frog.body).GetComponent<FrogAnimator>();
            frog.visibleSprites.Add(frog.frogAnimator.spriteRenderer);
            frog.animationAssetLoaded = true;
            return frog;
        }
    }
}
