/*
 * Tests the client scene end to end. StartClient stores or deletes the player_session preference,
 * builds the client scene and waits until ClientServer reports it has finished preparing.
 * StartClientOnServer first starts the server and polls the portal until it offers a sub-server,
 * then starts the client with a stored session and waits for the lobby. The tests send input to
 * Engine with commands such as "click" and "type", poll scene state with Until, and check the
 * lines that the UI printed to Output.
 */
using System.Collections.Generic;
using System.Net.Http;
using FIO.Commons.Components;
using FIO.Commons.Models;
using FIO.Server.Components;
using FIO.Server.PeerHandlers.Client;
using FIO.UI.Components;
using StandIn;
using Start;
using Sybelor;
using Sybelor.Internals;
using Sellerel;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The client scene against the portal and, where a job needs it, the server scene in the same loop.</summary>
    public class ClientTests : ServerSceneTest
    {
        /// <summary>The client scene with the stored session, or none, run until start-up is done.</summary>
        static UIManager StartClient(string playerSession)
        {
            // When the argument is null the key is deleted, so no session stored earlier in the
            // process is left for start-up to find.
            if (playerSession != null) PlayerPrefs.SetString("player_session", playerSession);
            else PlayerPrefs.DeleteKey("player_session");
            Scenes.Build("client", new[] { "client" });
            Assert.True(Until(() => ClientServer.instance.finishedPreparing));
            return UIManager.instance;
        }

        /// <summary>The server, then the client with Hopper's stored session: start-up ends in the lobby, its game token set on the server.</summary>
        UIManager StartClientOnServer()
        {
            StartServer();
            var web = new HttpClient();
            // The client is started only once the portal's best-sub-server answer contains an
            // ipAddress, so that its start-up has a sub-server to reach.
            Assert.True(Until(() => web.GetStringAsync(Portal.BaseUrl + "/sellerel/apis/general/get_best_sub_server").Result.Contains("ipAddress")));
            UIManager ui = StartClient("session-alice");
            // Waiting on the lobby alone is not enough: the test also waits until the game token
            // is set, which is the step that involves the server.
            Assert.True(Until(() => ui.lobby.GetAlpha() > 0.1f && ui.gameTokenSet));
            Assert.Contains("[LobbyPlayer] Hopper: 500 coins", Output);
            return ui;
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
            // A type command with no text after the field name leaves the player name empty.
            Engine.Feed("type PlayerName");
            Engine.Feed("click SignUp");
            Assert.True(Until(() => Output.Contains("[TopMessage] Please enter a player name.")));
            // Because the sign-up was refused, no player session is stored.
            Assert.Null(Game.instance.playerSession);
        }

        [Fact]
        public void PlayedFrogSpawnsAndItsJumpReachesTheServer()
        {
            StartClientOnServer();
            Engine.Feed("click GreenFrog");
            Assert.True(Until(() => Game.instance.mainCamera.targetFrog != null));
            ServerFrog frog = Server.frogs[Game.instance.mainCamera.targetFrog.frogId];
            float x = frog.transform.position.x;
            // The pointer is moved, pressed, held for one engine step and released; the test then
            // looks for the jump that results.
            Engine.Feed("mouse 1000 360");
            Engine.Feed("press");
            Engine.Step(1);
            Engine.Feed("release");
            // Passes only once the server-side frog's jump target lies more than one unit beyond
            // the x it had before the input.
            Assert.True(Until(() => frog.frogData.jumpPosX > x + 1));
            Assert.Contains("[Score] 0", Output);
        }

        [Fact]
        public void EndOfGameFillsTheLobbySummary()
        {
            UIManager ui = StartClientOnServer();
            Engine.Feed("click GreenFrog");
            // The lobby must be hidden first, which shows that the round started; otherwise the
            // next wait could pass while the lobby was still showing from before.
            Assert.True(Until(() => ui.lobby.GetAlpha() <= 0.1f));
            // With no jump for the input timeout the server removes the frog and sends the round.
            Assert.True(Until(() => ui.lobby.GetAlpha() > 0.1f && ui.lobbySummaryCoins.text.Length > 0, 3000));
            Assert.Contains("[SummaryToday] This is your first score today.", Output);
        }

        [Fact]
        public void LeaderboardPageLoadsRowsAndFillers()
        {
            StartClient(null);
            // The boards carry the player session, so they go over the secure domain alone.
            Api.SetUnsecureDomain(string.Empty);
            Engine.Feed("click Leaderboards");
            Transform rows = GameObject.Find("WorldRows").transform;
            // Four rows are data entries and ten children are present in all, so the other six are
            // fillers.
            Assert.True(Until(() => rows.GetComponentsInChildren<LeaderboardDataEntry>().Length == 4 && rows.childCount == 10));
            Assert.Contains("[RowName] Croaker", Output);
        }

        [Fact]
        public void EmoticonsFromOthersThanFriendsAreHiddenInFriendsOnly()
        {
            StartClient(null);
            // The local player has id 2, shows emoticons to friends only, and counts only id 1 as
            // a friend. Hopper (id 1) therefore gets through and Croaker (id 3) does not.
            Game.instance.player = new Player { id = 2, emoticons = "friends_only" };
            Game.instance.friendPlayerids = new List<int> { 1 };
            LocalSub peer = ClientServer.instance.subServerClient.GetPeer<LocalSub>();
            // Events are passed straight to the local peer's OnEvent, so they do not go over any
            // network.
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
            // Only the first GetLength bytes are copied, because the writer's buffer can be larger
            // than what was written.
            reader.Write(writer.GetBuffer(), writer.GetLength());
            return reader;
        }
    }
}
