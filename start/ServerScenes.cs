// The start: the sub-server scene (its console, login form, wall, frog and fly prefabs, layers and
// camera) and the test client scene, as their Unity scenes and prefabs would hold them.
using FIO.Camera.Components;
using FIO.Frogs.Components;
using FIO.Server.Components;
using Sybelor;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>The layers of the server scene.</summary>
        public const int FrogsLayer = 8, FliesLayer = 9, WallsLayer = 10;

        /// <summary>
        /// The sub-server scene: the Api and Game objects, the transport server, the SubServer with
        /// its console, login form, wall and prefabs, and a camera over the arena.
        /// </summary>
        static partial void Server(ref bool built)
        {
            var game = NewGame();
            game.gameObject.SetActive(true);

            var server = Inactive("Server").AddComponent<Sybelor.Server>();
            server.description = "Sub server";
            server.networkConfig = NewNetworkConfig();
            server.gameObject.SetActive(true);

            var prefabs = Inactive("Prefabs");
            var subServer = Inactive("SubServer").AddComponent<SubServer>();
            subServer.game = game;
            subServer.clientServer = server;
            subServer.text = new GameObject("Console").AddComponent<Text>();
            subServer.wall = NewWall();
            subServer.serverFrogPrefab = NewServerFrog(prefabs.transform);
            subServer.serverFlyPrefab = NewServerFly(prefabs.transform);
            subServer.flyLayerMask = 1 << FliesLayer;
            subServer.frogSpawnPointLayerMask = 1 << FrogsLayer;
            // Fly spawn squares of 25 over the 200 wide world: 49 points of 10 flies each.
            subServer.flySpawnPointGap = 25;
            subServer.maxFliesPerSpawnPoint = 10;

            var loginForm = Inactive("LoginForm");
            subServer.loginForm = loginForm;
            subServer.username = Child("Username", loginForm.transform).AddComponent<InputField>();
            subServer.password = Child("Password", loginForm.transform).AddComponent<InputField>();
            Child("Login", loginForm.transform).AddComponent<Button>().onClick.AddListener(subServer.HandleLogin);
            subServer.gameObject.SetActive(true);

            var camera = Inactive("ServerCamera");
            camera.tag = "MainCamera";
            var serverCamera = camera.AddComponent<ServerCamera>();
            serverCamera.cam = camera.AddComponent<UnityEngine.Camera>();
            serverCamera.cam.orthographicSize = 110;
            camera.SetActive(true);
            built = true;
        }

        /// <summary>The test client scene: a Client and the TestClientServer that drives it.</summary>
        static partial void TestClient(string address, ref bool built)
        {
            var client = Inactive("Client").AddComponent<Client>();
            client.description = "Test client";
            client.networkConfig = NewNetworkConfig();
            client.gameObject.SetActive(true);

            var testClient = Inactive("TestClientServer").AddComponent<TestClientServer>();
            testClient.client = client;
            testClient.ipAddress = address;
            testClient.gameObject.SetActive(true);
            built = true;
        }

        static NetworkConfig NewNetworkConfig()
        {
            return new GameObject("NetworkConfig").AddComponent<NetworkConfig>();
        }

        /// <summary>An empty GameObject under the parent, so its components wake with the parent.</summary>
        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Four wall colliders around the square world. SubServer scales the wall by world size
        /// times 0.26, so the world's edge is at 0.5 / 0.26 in the wall's own units.
        /// </summary>
        static GameObject NewWall()
        {
            var wall = new GameObject("Wall");
            const float edge = 0.5f / 0.26f, thickness = 0.2f, length = 2 * (edge + thickness);
            foreach (var side in new[] { new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1) })
            {
                var part = Child("WallSide", wall.transform);
                part.tag = "wall";
                part.layer = WallsLayer;
                part.transform.localPosition = side * (edge + thickness / 2);
                var box = part.AddComponent<BoxCollider2D>();
                box.size = side.x != 0 ? new Vector2(thickness, length) : new Vector2(length, thickness);
            }
            return wall;
        }

        /// <summary>
        /// The server frog prefab: the body (tagged frog) and the head are triggers on the frogs
        /// layer; the tongue tip hangs from the tongue rotator.
        /// </summary>
        static GameObject NewServerFrog(Transform prefabs)
        {
            var frog = Child("ServerFrog", prefabs);
            var serverFrog = frog.AddComponent<ServerFrog>();

            var body = Child("Body", frog.transform);
            body.tag = "frog";
            body.layer = FrogsLayer;
            body.AddComponent<CircleCollider2D>().isTrigger = true;
            body.AddComponent<BodyCollider>().frog = serverFrog;
            serverFrog.body = body.transform;

            var head = Child("Head", frog.transform);
            head.layer = FrogsLayer;
            head.transform.localPosition = new Vector3(0, 0.4f, 0);
            var headCircle = head.AddComponent<CircleCollider2D>();
            headCircle.isTrigger = true;
            headCircle.radius = 0.2f;
            head.AddComponent<HeadCollider>().frog = serverFrog;

            serverFrog.tongueRotator = Child("TongueRotator", frog.transform).transform;
            serverFrog.tongueTip = Child("TongueTip", serverFrog.tongueRotator).transform;
            return frog;
        }

        /// <summary>The server fly prefab: a circle collider on the flies layer.</summary>
        static GameObject NewServerFly(Transform prefabs)
        {
            var fly = Child("ServerFly", prefabs);
            fly.layer = FliesLayer;
            fly.AddComponent<ServerFly>();
            fly.AddComponent<CircleCollider2D>();
            return fly;
        }
    }
}
