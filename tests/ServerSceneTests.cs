/*
 * Drives the server scene end to end with real network clients. Each test starts the sub-server
 * through ServerSceneTest and joins players as Recorder peers. It then sends operations or drops
 * flies, and steps frames with Until until recorded events, replies or server-side frog state show
 * the expected result. LandOn combines Eat and Aim so one player's frog grows and then jumps onto
 * another's. TestClientSceneTests separately checks that the test-client scene logs a failed
 * connection and stops stepping.
 */
using System.IO;
using System.Linq;
using StandIn;
using Start;
using Sybelor;
using Sybelor.Internals;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ServerSceneTests : ServerSceneTest
    {
        [Fact]
        public void PlayerSpawnsAFrogAndGetsTheRoomWithItsFlies()
        {
            // Spawn-point flies are left on here, so the room data must report a positive fly
            // count.
            StartServer();
            var alice = Join("session-alice");
            Assert.Contains("Version match", Output);
            Assert.Equal(1, alice.RoomFrogs);
            Assert.True(alice.RoomFlies > 0);
            Assert.Equal("Hopper", Server.frogs[alice.FrogId].frogData.name);
            // Output captures everything printed, so any exception logged during startup or join
            // fails the test.
            Assert.DoesNotContain("Exception", Output);
        }

        [Fact]
        public void ASecondSpawnWhileTheFirstIsQueuedIsRefused()
        {
            // Zero flies per spawn point means the only flies present are ones the test drops.
            StartServer(false);
            var alice = WithToken("session-alice");
            // Two spawn requests go out back to back, so the second reaches the server while the
            // first is still queued. The recorded reply for the operation must carry the refusal
            // text as its error.
            AskToSpawn(alice);
            AskToSpawn(alice);
            Assert.True(Until(() => alice.Replies.ContainsKey(OperationCode.playerFrogSpawn_NEW)));
            Assert.Equal("You are already spawning a frog...", alice.Replies[OperationCode.playerFrogSpawn_NEW]);
        }

        [Fact]
        public void AConnectWhileOneIsPendingIsRefusedToItsOwnCallbackAndThePendingOneGoesOn()
        {
            StartServer(false);
            var client = NewClient();
            bool connected = false;
            string refused = null;
            client.Connect("127.0.0.1", 5055, () => connected = true);
            // The second Connect runs before any frame is stepped, so it reports the refusal
            // through its own error callback at once. The first connection completes only once
            // Until steps frames.
            client.Connect("127.0.0.1", 5055, null, error => refused = error);
            Assert.StartsWith("A connection attempt is already being attempted", refused);
            Assert.True(Until(() => connected));
        }

        [Fact]
        public void HeadingAndJumpMoveTheFrogAndItsUpdatesArrive()
        {
            StartServer(false);
            var alice = Join("session-alice");
            // Heading and then a jump toward x = 10. The server-side frog must pass x 9.9, and the
            // client's copy, fed by frogsUpdated events, must show jump x 10 and y rotation -90.
            Aim(alice, OperationCode.setFrogHeading, new Vector3(10, 0, 0));
            Aim(alice, OperationCode.jumpFrog, new Vector3(10, 0, 0));
            var frog = Server.frogs[alice.FrogId];
            Assert.True(Until(() => frog.transform.position.x > 9.9f && alice.Frog.jumpPosX == 10 && alice.Frog.rotY == -90));
        }

        [Fact]
        public void CaughtFlyRaisesPointsAndMultiplier()
        {
            StartServer(false);
            var alice = Join("session-alice");
            Eat(alice, 1);
            Assert.True(Until(() => alice.Points == 1));
            // One caught fly gives one point and a multiplier of 1.1, compared to three decimal
            // places because it is a float.
            Assert.Equal(1.1f, alice.Multiplier, 3);
        }

        [Fact]
        public void APooledFlySnapsToTheFrogThatCatchesItAgain()
        {
            StartServer(false);
            var alice = Join("session-alice");
            Eat(alice, 1);
            // After one fly is eaten, the pool must hold exactly that fly, or Single throws.
            var fly = Server.flyPool.Single();
            var frog = Server.frogs[alice.FrogId];
            // A new drop reuses the pooled fly, which must end claimed by the frog and placed at
            // the frog's position.
            Server.SpawnFliesOnFrogDeath(frog.transform.position + new Vector3(0, 6, 0), 1, 0);
            Assert.True(Until(() => fly.claimed == alice.FrogId && fly.transform.position == frog.transform.position));
        }

        [Fact]
        public void LandingOnASmallerFrogKillsItAndGivesTheVictimRevenge()
        {
            StartServer(false);
            var alice = Join("session-alice");
            var bob = Join("session-bob");
            LandOn(alice, bob, 3);
            // The victim's end-of-game event names 1 as killer and its revenge list holds one
            // entry. The killer's multiplier must be at least 4 after three flies and the kill.
            Assert.Equal(1, bob.KilledBy);
            Assert.Equal(1, bob.RevengeCount);
            Assert.True(alice.Multiplier >= 4);
            Assert.True(Until(() => alice.Events.Contains(EventCode.kill)));
        }

        [Fact]
        public void VictimTakesRevengeForTenTimesTheMultiplier()
        {
            StartServer(false);
            var alice = Join("session-alice");
            var bob = Join("session-bob");
            LandOn(alice, bob, 3);
            // The victim needs a new frog after its death before it can jump on the killer.
            Spawn(bob);
            // Eleven flies keep bob bigger even if alice eats the five his frog dropped.
            LandOn(bob, alice, 11);
            Assert.Equal(2, alice.KilledBy);
            Assert.True(Until(() => bob.Events.Contains(EventCode.revenge)));
            Assert.Equal(0, bob.RevengeCount);
            // Taking revenge empties the revenge list, and the multiplier reaches at least 33.
            Assert.True(bob.Multiplier >= 33);
        }

        [Fact]
        public void IdleFrogTimesOutAndItsDroppedFliesLater()
        {
            StartServer(false);
            var alice = Join("session-alice");
            // Nothing is sent after joining, so the game phase ends by itself within 900 frames,
            // and a frog timeout event must be among the events.
            Assert.True(Until(() => alice.Events.Contains(EventCode.endOfGamePhase), 900));
            Assert.Contains(EventCode.frogTimedOut, alice.Events);
            Engine.Step(160, 0.5f);
            // Exactly five fly timeouts must be counted among all recorded events.
            Assert.True(Until(() => alice.Events.Count(e => e == EventCode.flyTimedOut) == 5));
        }

        [Fact]
        public void LiveRankingPutsTheFrogWithMorePointsFirst()
        {
            StartServer(false);
            var bob = Join("session-bob");
            // The other player joins first, so ranking first after eating one fly shows that rank
            // follows points rather than join order.
            var alice = Join("session-alice");
            Eat(alice, 1);
            Assert.True(Until(() => alice.Rank == 1 && bob.Rank == 2 && bob.RankingCount == 2));
        }

        [Fact]
        public void FillerFrogsOfTheAiPlayersCatchFlies()
        {
            StartServer();
            // Enabled only after startup; filler frogs carry network id 0, and one of them must
            // hold a fly within 1800 frames.
            Server.spawnFillerFrogs = true;
            Assert.True(Until(() => Server.frogs.Values.Any(frog => frog.frogData.networkId == 0 && frog.frogData.flies > 0), 1800));
        }

        [Fact]
        public void EmoticonIsRefusedWithoutAPlayerName()
        {
            StartServer(false);
            var stranger = Connect();
            // This client never set a game token, so it has no player name, and the emoticon
            // reply's error must say a name is required.
            stranger.PrepareOperationRequest(OperationCode.emoticon).WriteByte(0);
            stranger.SendOperationRequest(Channel.reliable);
            Assert.True(Until(() => stranger.Replies.ContainsKey(OperationCode.emoticon)));
            Assert.Equal("You must set your player name before sending an emoticon!", stranger.Replies[OperationCode.emoticon]);
        }

        /// <summary>The killer eats flies to be bigger, then jumps onto the victim's frog.</summary>
        void LandOn(Recorder killer, Recorder victim, int flies)
        {
            Eat(killer, flies);
            Aim(killer, OperationCode.jumpFrog, Server.frogs[victim.FrogId].transform.position);
            // KilledBy starts at -1, so any end-of-game event for the victim ends the wait.
            Assert.True(Until(() => victim.KilledBy >= 0));
        }
    }

    public class TestClientSceneTests : SceneTest
    {
        [Fact]
        public void TestClientLogsAndQuitsWhenItCannotConnect()
        {
            // With the no-address argument the connection fails. After ten requested steps the
            // frame count is still 1, showing stepping stopped after the first frame.
            Scenes.Build("testclient", new[] { "testclient", "no-address" });
            Engine.Step(10);
            Assert.Equal(1, Engine.FrameCount);
            // Picks the log file whose name sorts last among log-*.log files in the data folder.
            string log = File.ReadAllText(Directory.GetFiles(Application.dataPath, "log-*.log").Max());
            Assert.Contains("Failed to connect", log);
        }
    }
}
