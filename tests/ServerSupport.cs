/*
 * Base for server-scene tests. Each instance starts its own portal on a free port and points
 * UNITY_WEB_ROOT at it. StartServer builds the server scene and logs in through its login form
 * with engine input commands. Players are Client objects whose peer handler is a Recorder: Join
 * chains connecting, setting the lobby's game token, spawning a frog and fetching room data, and
 * Eat and Aim then act on the joined frog. Recorder keeps every event code and each operation's
 * last error string, and decodes only the fields the tests assert on.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using FIO.Server.Components;
using FIO.Server.Helpers;
using Portal;
using StandIn;
using Start;
using Sybelor;
using Sybelor.Internals;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The server scene against a portal on a free port, logged in through its login form. Players
    /// are first-commit Clients whose peer handler records what arrives. Network and web are real,
    /// so frames are stepped with a short real pause each.
    /// </summary>
    public abstract class ServerSceneTest : SceneTest
    {
        protected readonly PortalServer Portal = new PortalServer();
        protected SubServer Server;

        protected ServerSceneTest()
        {
            // Port 0 makes the operating system choose an unused port; the probe is stopped so the
            // portal can bind that number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Portal.Start(port);
            Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", Portal.BaseUrl);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The portal is stopped only after the engine reset has torn the scene down.
            Portal.Stop();
        }

        protected static bool Until(Func<bool> condition, int frames = 1200)
        {
            // Sleeps 3 ms of real time before each check. With the default 1200 frames, network
            // and HTTP replies get at least about 3.6 seconds.
            return Engine.StepUntil(() => { Thread.Sleep(3); return condition(); }, frames);
        }

        /// <summary>The server without filler frogs; flies at the spawn points unless told not to.</summary>
        protected void StartServer(bool spawnPointFlies = true)
        {
            Scenes.Build("server", new[] { "server" });
            Server = SubServer.instance;
            // Filler frogs are off, so only the test players' frogs exist unless a test turns them
            // back on.
            Server.spawnFillerFrogs = false;
            if (!spawnPointFlies) Server.maxFliesPerSpawnPoint = 0;
            // Removes any sub-server session an earlier test left in PlayerPrefs before waiting
            // for the login form.
            PlayerPrefs.DeleteKey("sub_user_session");
            // Output is passed as the assertion message, so a failure shows what the scene printed
            // while the form never appeared.
            Assert.True(Until(() => Server.loginForm.activeSelf), Output);
            Engine.Feed("type Username subserver");
            Engine.Feed("type Password subserver");
            Engine.Feed("click Login");
            // The form hiding is the sign that the login through the portal finished.
            Assert.True(Until(() => !Server.loginForm.activeSelf));
        }

        protected static Client NewClient()
        {
            // The object stays inactive while Client and NetworkConfig are attached and wired, so
            // both are set up before activation runs their startup.
            var go = Scenes.Inactive("Player");
            var client = go.AddComponent<Client>();
            client.networkConfig = go.AddComponent<NetworkConfig>();
            go.SetActive(true);
            // Set before any Connect, so the peer each connection creates is a Recorder that
            // GetPeer can return.
            client.SetClientPeerHandlerType<Recorder>();
            return client;
        }

        protected static Recorder Connect()
        {
            var client = NewClient();
            client.Connect("127.0.0.1", 5055);
            // A positive network id means the server accepted the connection.
            Assert.True(Until(() => client.networkId > 0));
            return client.GetPeer<Recorder>();
        }

        /// <summary>Connects with the player's game token, spawns its frog and gets the room data.</summary>
        protected Recorder Join(string playerSession)
        {
            var player = WithToken(playerSession);
            Spawn(player);
            player.PrepareAndSendOperationRequest(OperationCode.getRoomData, Channel.reliable);
            // RoomFlies starts at -1, so the reply carrying the fly count ends the wait.
            Assert.True(Until(() => player.RoomFlies >= 0));
            return player;
        }

        /// <summary>Connects and sets the game token of the player's lobby.</summary>
        protected Recorder WithToken(string playerSession)
        {
            var player = Connect();
            // Fetches the lobby JSON over plain HTTP and takes the gameToken value with a regular
            // expression. Group 1 holds the word characters between the quotes.
            string lobby = new HttpClient().GetStringAsync(Portal.BaseUrl + "/sellerel/apis/players/get_lobby_data?playerSession=" + playerSession).Result;
            player.PrepareOperationRequest(OperationCode.setGameToken).WriteString(Regex.Match(lobby, "\"gameToken\":\"(\\w+)\"").Groups[1].Value);
            player.SendOperationRequest(Channel.reliable);
            // Any reply to setGameToken ends the wait, whatever its error string.
            Assert.True(Until(() => player.Replies.ContainsKey(OperationCode.setGameToken)));
            return player;
        }

        protected static void Spawn(Recorder player)
        {
            int before = player.FrogId;
            AskToSpawn(player);
            // A spawn counts as done once a frogSpawned event for this peer changes FrogId from
            // its value before the request.
            Assert.True(Until(() => player.FrogId != before));
        }

        protected static void AskToSpawn(Recorder player)
        {
            var writer = player.PrepareOperationRequest(OperationCode.playerFrogSpawn_NEW);
            writer.WriteByte(0);
            writer.WriteBool(false);
            player.SendOperationRequest(Channel.reliable);
        }

        /// <summary>Sends a heading or a jump towards the point.</summary>
        protected static void Aim(Recorder player, OperationCode operationCode, Vector3 point)
        {
            var writer = player.PrepareOperationRequest(operationCode);
            // Sends the frog id, then the target's x and y; the point's z is not written.
            writer.WriteInt(player.FrogId);
            writer.WriteFloat(point.x);
            writer.WriteFloat(point.y);
            player.SendOperationRequest(Channel.reliable);
        }

        /// <summary>Drops flies six units ahead of a frog facing up and waits until it has eaten them.</summary>
        protected void Eat(Recorder player, int flies)
        {
            var frog = Server.frogs[player.FrogId];
            Server.SpawnFliesOnFrogDeath(frog.transform.position + new Vector3(0, 6, 0), flies, 0);
            // The check is at least, and frogData.flies counts every fly the frog holds. A frog
            // already holding 3 flies makes Eat(player, 1) return without waiting for the new fly.
            Assert.True(Until(() => frog.frogData.flies >= flies));
        }
    }

    /// <summary>A player's peer handler: keeps the events and replies, and reads what the tests check.</summary>
    public class Recorder : IClientPeerHandler
    {
        public readonly List<EventCode> Events = new List<EventCode>();
        public readonly Dictionary<OperationCode, string> Replies = new Dictionary<OperationCode, string>();
        public FrogData Frog = new FrogData();
        /// <summary>
        /// FrogId, Points, Rank and RankingCount start at 0, and the rest start at -1. That lets
        /// tests tell "not received yet" apart from a real zero.
        /// </summary>
        public int FrogId, Points, Rank, RankingCount, RevengeCount = -1, KilledBy = -1, RoomFrogs = -1, RoomFlies = -1;
        public float Multiplier;

        public override void OnConnect() { }
        public override void OnExpectedDisconnect() { }
        public override void OnUnexpectedDisconnect() { }

        public override void OnEvent(EventCode eventCode, Reader reader, Channel channel)
        {
            // Every event code is recorded before decoding, including codes with no case below.
            Events.Add(eventCode);
            switch (eventCode)
            {
                case EventCode.frogSpawned:
                    int frogId = reader.ReadInt();
                    var frog = new FrogData();
                    frog.ReadInitial(reader);
                    // frogSpawned arrives for every frog in the room; only the frog whose network
                    // id matches this peer's becomes FrogId and Frog.
                    if (frog.networkId == networkId)
                    {
                        FrogId = frogId;
                        Frog = frog;
                    }
                    break;
                case EventCode.frogsUpdated:
                    // A count is followed by an id and an update per frog. Other frogs' updates
                    // are read into a throwaway FrogData so the reader stays aligned for the next
                    // entry.
                    for (short count = reader.ReadShort(); count > 0; count--)
                    {
                        (reader.ReadInt() == FrogId ? Frog : new FrogData()).ReadUpdate(reader);
                    }
                    break;
                case EventCode.pointsUpdated:
                    // The first int is skipped; points and then the multiplier follow.
                    reader.ReadInt();
                    Points = reader.ReadInt();
                    Multiplier = reader.ReadFloat();
                    break;
                case EventCode.liveRankingUpdated:
                    Rank = reader.ReadInt();
                    RankingCount = reader.ReadByte();
                    break;
                case EventCode.revengeListUpdated:
                    RevengeCount = reader.ReadByte();
                    break;
                case EventCode.endOfGamePhase:
                    reader.ReadInt();
                    // The second int of the end-of-game event is stored as the killer.
                    KilledBy = reader.ReadInt();
                    break;
            }
        }

        public override void OnOperationResponse(OperationCode operationCode, Reader reader, Channel channel, string error)
        {
            // Only the error string is kept, and a later reply for the same code overwrites an
            // earlier one.
            Replies[operationCode] = error;
            if (operationCode == OperationCode.getRoomData)
            {
                // Room data replies are told apart by a leading byte: 0 carries the frog count,
                // and any other value carries the fly count.
                if (reader.ReadByte() == 0) RoomFrogs = reader.ReadShort();
                else RoomFlies = reader.ReadShort();
            }
        }
    }
}
