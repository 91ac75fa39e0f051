// The start: the Api and Game objects every scene holds, with the game's tuning values in one
// place (ranges, offsets, world size 200, frog asset names), as the scenes' Game objects would be
// set in the editor.
using System.Collections.Generic;
using FIO.Commons.Components;
using FIO.Helpers;
using Sellerel;
using UnityEngine;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>The frog assets the portal's frogs bundle lists and the client registers.</summary>
        public static readonly string[] FrogAssetNames = { "GreenFrog", "BlueFrog", "RedFrog", "GoldFrog" };

        /// <summary>A GameObject made inactive, so its components wake once their fields are set.</summary>
        public static GameObject Inactive(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            return go;
        }

        static MinMax Range(float min, float max) => new MinMax { min = min, max = max };

        /// <summary>
        /// The Api object first (Game.Awake sets its domains), then the Game object, left inactive
        /// so that its fields are set before Awake, as a scene's are: the caller activates it.
        /// </summary>
        public static Game NewGame()
        {
            new GameObject("Api").AddComponent<Api>();
            var game = Inactive("Game").AddComponent<Game>();
            game.adDisplayChance = Range(0, 0.5f);
            game.sendRate = Range(0.05f, 0.1f);
            game.frogCountToRate = Range(1, 50);
            game.frogSize = Range(3, 15);
            game.frogCameraSize = Range(20, 45);
            game.frogCameraShake = Range(0.2f, 1.5f);
            game.frogMovementSpeed = Range(12, 30);
            game.frogRotationSpeed = Range(120, 360);
            game.frogTongueSpeed = Range(30, 60);
            game.frogTongueDistanceMinimum = Range(2, 6);
            game.frogTongueDistanceMaximum = Range(10, 25);
            game.frogJumpDistanceMinimum = Range(4, 8);
            game.frogJumpDistanceMaximum = Range(20, 45);
            game.frogMapIconSize = Range(6, 14);
            game.frogRevengeIconSize = Range(8, 16);
            game.frogRotationAnimationSpeed = Range(0.5f, 1.5f);
            game.frogAIJumpOffset = Range(0.1f, 0.3f);
            game.frogAILandingOffset = Range(0.1f, 0.3f);
            game.frogMovementSpeedToTakeOffAnimationSpeed = 0.05f;
            game.frogMovementSpeedToMidAirAnimationSpeed = 0.05f;
            game.frogSizeToIdleAnimationSpeed = 0.1f;
            game.frogOneShotPitch = Range(0.9f, 1.1f);
            game.frogFlySpawnAmount = Range(5, 40);
            game.flySize = Range(0.6f, 1.6f);
            game.contextColorBigger = new Color(1, 0.3f, 0.3f);
            game.contextColorSmaller = new Color(0.3f, 1, 0.3f);
            game.contextColorOwner = Color.white;
            game.contextColorFriend = new Color(0.3f, 0.6f, 1);
            game.contextColorRevenge = new Color(1, 0.5f, 0);
            game.flyColors = new[] { Color.white, new Color(0.8f, 0.9f, 1), new Color(1, 0.95f, 0.8f), new Color(0.8f, 1, 0.8f), new Color(1, 0.8f, 0.9f), new Color(0.9f, 0.8f, 1) };
            game.worldSize = 200;
            game.frogAssetNames = new List<string>(FrogAssetNames);
            return game;
        }
    }
}
