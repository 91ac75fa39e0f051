/*
 * Runs the client's web-service layer and Game's web calls against a real portal server that
 * PortalFixture starts once for the whole test class. Each PortalTests instance points the
 * UNITY_WEB_ROOT environment variable at that portal and builds a fresh Game. Dispose restores the
 * variable after SceneTest resets the engine. Send attaches success, error and complete callbacks
 * that write into locals, hands the request to an Api entry point, and steps frames through Wait
 * until the complete callback fires. This lets each test read data or error as if the call were
 * synchronous. The tests cover the version, login, logout, session checks, geo lookup, stats
 * posting, value encoding, cached asset loads and the request queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FIO.Commons.Components;
using FIO.Commons.Helpers;
using LitJson;
using Portal;
using Sellerel;
using Start;
using StandIn;
using Xunit;

namespace Tests
{
    /// <summary>One portal for the class, on a free port.</summary>
    public sealed class PortalFixture : IDisposable
    {
        /// <summary>
        /// Shared by every test in the class through IClassFixture, so it is started once in the
        /// constructor and stopped once in Dispose.
        /// </summary>
        public readonly PortalServer Portal = new PortalServer();

        public PortalFixture() { Portal.Start(FreePort()); }

        /// <summary>
        /// Binding to port 0 makes the operating system pick an unused loopback port. The number is
        /// read from the bound endpoint, and the listener is stopped so the caller can bind that
        /// port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() { Portal.Stop(); }
    }

    /// <summary>The web-service client and Game's calls against the portal, with the scene's Api and Game objects.</summary>
    public class PortalTests : SceneTest, IClassFixture<PortalFixture>
    {
        /// <summary>
        /// Captured when the instance is created so Dispose can put back whatever web root existed
        /// before, including null when none was set.
        /// </summary>
        readonly string originalRoot = Environment.GetEnvironmentVariable("UNITY_WEB_ROOT");
        readonly Game game;

        public PortalTests(PortalFixture fixture)
        {
            // Every test starts against the fixture's portal; the logout test changes the variable
            // mid-test to reach a port nobody listens on.
            Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", fixture.Portal.BaseUrl);
            game = Scenes.NewGame();
            // Activated so the Game object's frame updates run while frames are stepped.
            game.gameObject.SetActive(true);
        }

        public override void Dispose()
        {
            base.Dispose();
            Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", originalRoot);
        }

        /// <summary>HTTP is real: steps frames, a millisecond apart, until done holds.</summary>
        static void Wait(Func<bool> done)
        {
            // Each step checks done and, if it does not yet hold, sleeps a millisecond of real
            // time so HTTP responses can arrive. The assertion fails if 3000 steps pass first.
            Assert.True(Engine.StepUntil(() => { if (done()) return true; Thread.Sleep(1); return false; }, 3000));
        }

        /// <summary>Hands the request to send (Api.Get, Api.Post, Api.Login...) and steps until it completes.</summary>
        static (JsonData data, string error) Send(Action<Request> send, Request request)
        {
            JsonData data = null;
            string error = null;
            bool done = false;
            // The complete callback sets done after a failure as well as a success, so Wait ends
            // either way. Whichever of data or error was not set stays null.
            send(request.onSuccess(d => data = d).onError(e => error = e).onComplete(() => done = true));
            Wait(() => done);
            return (data, error);
        }

        static void Login()
        {
            // Any error text fails the test; later secure calls depend on the session this login
            // stores.
            Assert.Null(Send(r => Api.Login("subserver", "subserver", 1, r), new Request()).error);
        }

        [Fact]
        public void VersionIsTheOneClientAndSubServerAccept()
        {
            var (data, _) = Send(Api.Get, new Request().endpoint("/general/get_version"));
            // The version arrives under data as a value whose string form must parse to 31.
            Assert.Equal(31, int.Parse(data["data"].ToString()));
        }

        [Fact]
        public void LoginStoresTheSessionAndAWrongPasswordReachesOnError()
        {
            string before = Api.GetUserSession();
            Assert.Equal("Wrong username or password", Send(r => Api.Login("subserver", "wrong", 1, r), new Request()).error);
            // A rejected login must leave the session stored before the call unchanged.
            Assert.Equal(before, Api.GetUserSession());

            var (data, _) = Send(r => Api.Login("subserver", "subserver", 1, r), new Request());
            // A successful login stores the response's session string as the user session.
            Assert.Equal((string)data["session"], Api.GetUserSession());
        }

        [Fact]
        public void LogoutClearsTheSessionEvenWhenThePortalCannotBeReached()
        {
            Login();
            // A freshly probed port has nothing listening, so the logout request cannot connect.
            // Its error text starts with status 0, yet the stored session must still become empty.
            Environment.SetEnvironmentVariable("UNITY_WEB_ROOT", "http://127.0.0.1:" + PortalFixture.FreePort());
            Assert.StartsWith("Server responded with error: 0", Send(Api.Logout, new Request()).error);
            Assert.Equal(string.Empty, Api.GetUserSession());
        }

        [Fact]
        public void AuthenticateTellsWhetherTheStoredSessionIsValid()
        {
            // A made-up session makes authenticate answer false; after a real login the same call
            // answers true.
            Api.SetUserSession("stale");
            Assert.False((bool)Send(Api.Get, new Request().secure(true).endpoint("/users/authenticate")).data["data"]);
            Login();
            Assert.True((bool)Send(Api.Get, new Request().secure(true).endpoint("/users/authenticate")).data["data"]);
        }

        [Fact]
        public void FetchExternalIpAddressKeepsTheCallersAddress()
        {
            bool done = false;
            game.fetchExternalIpAddress(() => done = true);
            Wait(() => done);
            // The portal sees the request arrive from loopback, so the reported address is
            // 127.0.0.1.
            Assert.Equal("127.0.0.1", game.externalIpAddress);
        }

        [Fact]
        public void GeoDataOfAKnownAddressAndAnErrorForAnUnknownOne()
        {
            GeoData geo = null;
            string error = null;
            game.getGeoData("127.0.0.1", g => geo = g);
            // Both lookups are in flight at once, and the wait ends only after the first lookup's
            // success and the second lookup's error have both arrived.
            game.getGeoData("localhost", g => { }, e => error = e);
            Wait(() => geo != null && error != null);
            Assert.Equal(("GB", "London", 51.5074), (geo.country_code, geo.city, geo.latitude));
            Assert.Equal("No geo data for the address localhost", error);
            // The failure is also printed with an error prefix, which Output captures.
            Assert.Contains("Error: Could not get geo data: No geo data for the address localhost", Output);
        }

        [Fact]
        public void CreateStatsPostsTheNestedHashtableAsDataFields()
        {
            Login();
            var stats = new Hashtable
            {
                { "playerId", 1 }, { "killerPlayerId", 2 }, { "points", 900 }, { "coins", 90 }, { "multiplier", 1.5f },
                { "flies", 30 }, { "frogs", 1 }, { "revengeFrogs", 0 }, { "playLength", 95.5f },
            };
            // The stats table is nested under a data key. The response's data carries the killer's
            // player name, the best score of all time and the new stat id.
            var data = Send(Api.Post, new Request().secure().endpoint("/players/create_stats").parameters(new Hashtable { { "data", stats } })).data["data"];
            Assert.Equal(("Leapster", 1200), (data["killerPlayername"].ToString(), (int)data["bestPointsAllTime"]));

            // The stat id from the post looks up the game detail, which must show the posted 900
            // points and a multiplier of 1.5. The multiplier is read as a double because JSON
            // numbers come back that way.
            var detail = Send(Api.Get, new Request().endpoint("/players/get_game_detail").parameters(new Hashtable { { "gameId", (int)data["statId"] } })).data["data"];
            Assert.Equal((900, 1.5), ((int)detail["score"], (double)detail["multiplier"]));
        }

        [Fact]
        public void ValuesKeepTheDelimitersTheUserTyped()
        {
            // The name holds &, + and =, which act as delimiters in form and query encoding. It
            // must come back unchanged from create, and a search on a fragment containing & and +
            // must find it.
            string name = "Fly & Co+1=2";
            Assert.Equal(name, (string)Send(Api.Post, new Request().endpoint("/players/create").parameters(new Hashtable { { "playername", name } })).data["data"]["playername"]);
            var found = Send(Api.Get, new Request().endpoint("/players/search").parameters(new Hashtable { { "playerSession", "session-alice" }, { "playername", "& Co+1" } })).data["data"];
            Assert.Equal(name, (string)found[0]["playername"]);
        }

        [Fact]
        public void AFailingCallbackOnACachedAssetLeavesLaterLoadsGoing()
        {
            Scenes.FrogAsset("GreenFrog");
            int loaded = 0;
            // The first load fetches the asset and caches it; loaded reaches 1.
            game.LoadAssetFromBundle<UnityEngine.Object>("frogs", "GreenFrog", o => loaded++);
            Wait(() => loaded == 1);
            // Asking for the cached asset as a Sprite makes that callback fail with an
            // InvalidCastException, so only the third load raises loaded to 2. The exception must
            // show up in the output.
            game.LoadAssetFromBundle<UnityEngine.Sprite>("frogs", "GreenFrog", o => loaded++);
            game.LoadAssetFromBundle<UnityEngine.Object>("frogs", "GreenFrog", o => loaded++);
            Wait(() => loaded == 2);
            Assert.Contains("InvalidCastException", Output);
        }

        [Fact]
        public void RequestsLeaveTheQueueOneAtATimeInOrder()
        {
            // Removes the spacing between requests, so only the one-at-a-time rule governs when
            // queued requests leave.
            Api.instance.minimumRequestInterval = 0;
            var completed = new List<int>();
            for (int i = 0; i < 12; i++)
            {
                // Copies i because a C# for-loop variable is shared by every closure; without the
                // copy, every callback would record the loop's final value.
                int n = i;
                Api.Get(new Request().endpoint("/general/get_version").onComplete(() => completed.Add(n)));
            }
            Engine.Step(2);
            // The first request is still in flight on the second frame, so eleven still wait.
            Assert.Equal(2, Output.Split("There are currently 11 sellerel api requests queued").Length - 1);
            Wait(() => completed.Count == 12);
            // Completion order must be exactly 0 through 11, so requests were sent in the order
            // they were queued.
            Assert.Equal(Enumerable.Range(0, 12), completed);
        }

        [Fact]
        public void AnEmptyDomainFailsThroughTheCallbacksAndTheQueueGoesOn()
        {
            // With an empty unsecure domain, the non-secure request fails through its error
            // callback. A following request without an explicit secure flag still succeeds, so the
            // failure did not stall the queue.
            Api.SetUnsecureDomain(string.Empty);
            Assert.Equal("You must set the domain before attempting to use the api", Send(Api.Get, new Request().secure(false).endpoint("/general/get_version")).error);
            Assert.Null(Send(Api.Get, new Request().endpoint("/general/get_version")).error);
        }
    }
}
