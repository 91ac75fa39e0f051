using System;
using System.Collections.Generic;
using System.Threading;
using FIO.Commons.Components;
using FIO.Commons.Models;
using FIO.Server.Components;
using FIO.Server.PeerHandlers.Client;
using FIO.UI.Components;
using StandIn;
using Start;
using Sybelor;
using Sybelor.Internals;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The client scene against the portal; web requests are real, so frames are stepped with a short real pause.</summary>
    public class ClientTests : SceneTest, IClassFixture<PortalFixture>
    {
        readonly string originalRoot = Environment.GetEnvironmentVariable("UNITY_WEB_ROOT");

        public ClientTests(PortalFixture fixture)
        {
            Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", fixture.Portal.BaseUrl);
        }

        public override void Dispose()
        {
            base.Dispose();
            Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", originalRoot);
        }

        static bool Until(Func<bool> condition, int frames = 1200)
        {
            return Engine.StepUntil(() => { Thread.Sleep(1); return condition(); }, frames);
        }

        /// <summary>The client scene with the stored session, or none, run until start-up is done.</summary>
        static UIManager StartClient(string playerSession)
        {
            Engine.Scene = "client";
            PlayerPrefs.DeleteAll();
            if (playerSession != null) PlayerPrefs.SetString("player_session", playerSession);
            Scenes.Build("client", new[] { "client" });
            Assert.True(Until(() => ClientServer.instance.finishedPreparing));
            return UIManager.instance;
        }

        [Fact]
        public void StartUpWithoutSessionOpensPreparation()
        {
            UIManager ui = StartClient(null);
            Assert.True(Until(() => ui.preparation.GetAlpha() > 0.1f));
            Assert.Contains("[SplashLoading] Preparing game... 66%", Output);
        }

        [Fact]
        public void SignUpWithEmptyNameIsRefused()
        {
            StartClient(null);
            Engine.Feed("type PlayerName");
            Engine.Feed("click SignUp");
            Assert.True(Until(() => Output.Contains("[TopMessage] Please enter a player name.")));
            Assert.Null(Game.instance.playerSession);
        }

        [Fact]
        public void LeaderboardPageLoadsRowsAndFillers()
        {
            StartClient(null);
            Engine.Feed("click Leaderboards");
            Transform rows = GameObject.Find("WorldRows").transform;
            Assert.True(Until(() => rows.GetComponentsInChildren<LeaderboardDataEntry>().Length == 4 && rows.childCount == 10));
            Assert.Contains("[RowName] Croaker", Output);
        }

        [Fact]
        public void EmoticonsFromOthersThanFriendsAreHiddenInFriendsOnly()
        {
            StartClient(null);
            Game.instance.player = new Player { id = 2, emoticons = "friends_only" };
            Game.instance.friendPlayerids = new List<int> { 1 };
            LocalSub peer = ClientServer.instance.subServerClient.GetPeer<LocalSub>();
            peer.OnEvent(EventCode.emoticon, Emoticon("Hopper", 1), Channel.reliable);
            peer.OnEvent(EventCode.emoticon, Emoticon("Croaker", 3), Channel.reliable);
            Assert.Single(UIManager.instance.loadedEmoticons);
            Assert.Contains("[EmoticonPlayer] Hopper", Output);
            Assert.DoesNotContain("Croaker", Output);
        }

        /// <summary>An emoticon event: player name, player id, emoticon index and frog id.</summary>
        static Reader Emoticon(string playername, int playerId)
        {
            var writer = new Writer();
            writer.WriteString(playername);
            writer.WriteInt(playerId);
            writer.WriteByte(2);
            writer.WriteInt(0);
            var reader = new Reader();
            reader.Write(writer.GetBuffer(), writer.GetLength());
            return reader;
        }
    }
}
