/*
 * Runs the authoritative side of one game room in a Unity scene. It listens for clients through a
 * Sybelor server and keeps every live frog and fly in dictionaries keyed by ids it issues itself.
 * Each frame it pushes spawns, changed state, live rankings and revenge lists to connected peers.
 * Start sets up the listener, an in-memory SQLite revenge table and the frog and fly spawn grids,
 * then checks the external IP and build version and logs in to the Sellerel web API from
 * command-line arguments, a stored session or the login form. Update does no game work until that
 * login succeeds; after it, each periodic step runs on its own timer field compared against
 * Time.realtimeSinceStartup, and frogs only enter play through frogsSpawnQueue.
 */
using FIO.Commons;
using FIO.Commons.Components;
using FIO.Commons.Helpers;
using FIO.Commons.Models;
using FIO.Flies.Helpers;
using FIO.Server.Helpers;
using FIO.Server.PeerHandlers.Sub;
using Sybelor;
using Sybelor.Internals;
using LitJson;
using Mono.Data.Sqlite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace FIO.Server.Components
{
    public class SubServer : MonoBehaviour
    {
        /// <summary>
        /// Console output target; Update rebuilds its whole text from messages every frame while
        /// enableMessages is set.
        /// </summary>
        public Text text;

        /// <summary>
        /// Shown by setupLogin when no valid session exists and hidden after any successful login;
        /// HandleLogin reads the two input fields below.
        /// </summary>
        public GameObject loginForm;
        public InputField username;
        public InputField password;

        /// <summary>
        /// Shared game settings source: worldSize, send rate, revenge timeout and live ranking
        /// limits are all read from here.
        /// </summary>
        public Game game;

        /// <summary>
        /// Scaled in Start from game.worldSize so its size follows the configured world.
        /// </summary>
        public GameObject wall;

        public GameObject serverFrogPrefab;
        public GameObject serverFlyPrefab;

        /// <summary>
        /// Last issued frog and fly ids; both are incremented before use, so the first ids handed
        /// out are 1, and Update resets them to 0 once they come within 10000 of int.MaxValue.
        /// </summary>
        public int frogIndex;
        public int flyIndex;

        /// <summary>
        /// Player ids that have a frog queued but not yet spawned; SpawnFillerFrogs checks it to
        /// avoid queueing the same player twice, and the spawn step in Update removes the id.
        /// </summary>
        public List<int> playerIdsSpawning = new List<int>();

        /// <summary>
        /// Two-way map between player ids and frog ids, both written together when a queued frog
        /// spawns; SendRevengeListUpdate uses the player-to-frog direction to find a player's peer.
        /// </summary>
        public Dictionary<int, int> playerIdToFrogId = new Dictionary<int, int>();
        public Dictionary<int, int> frogIdToPlayerId = new Dictionary<int, int>();

        /// <summary>
        /// Inactive objects waiting for reuse; ConsumeFrog and ConsumeFly take from the front of
        /// these before falling back to instantiating a prefab.
        /// </summary>
        public List<ServerFrog> frogPool = new List<ServerFrog>();
        public List<ServerFly> flyPool = new List<ServerFly>();

        //Server Frogs/Flies
        public Dictionary<int, ServerFrog> frogs = new Dictionary<int, ServerFrog>();
        public Dictionary<int, ServerFly> flies = new Dictionary<int, ServerFly>();

        /// <summary>
        /// AI player records fetched by GetAIPlayerData and replaced wholesale on each successful
        /// fetch.
        /// </summary>
        List<Player> aiPlayers = new List<Player>();
        /// <summary>
        /// Starts at -1 so the first GetNextAiPlayer call increments it to index 0.
        /// </summary>
        int currentAiPlayerIndex = -1;

        /// <summary>
        /// Scratch buffer that SendRevengeListUpdate clears and refills for each player it reports
        /// on.
        /// </summary>
        List<Revenge> revengeList = new List<Revenge>();
        /// <summary>
        /// In-memory SQLite connection opened in Start, so the revenge table lives only as long as
        /// the process; closed in OnApplicationQuit.
        /// </summary>
        SqliteConnection db;
        /// <summary>
        /// Seconds between RevengeCleanup passes that delete expired rows for all players at once.
        /// </summary>
        public float frogRevengeCleanupInterval = 5f;

        /// <summary>
        /// Filled by generateFlySpawnPoints; each entry's count is the number of flies credited to
        /// it, which SpawnFliesWhereNeeded tops up.
        /// </summary>
        public List<FlySpawnPoint> flySpawnPoints = new List<FlySpawnPoint>();
        /// <summary>
        /// Distance between fly spawn points; also the side length of the square around each point
        /// in which new flies get random start positions.
        /// </summary>
        public float flySpawnPointGap = 500f;
        /// <summary>
        /// Per-point target that SpawnFliesWhereNeeded fills toward; maxFliesPerSpawn below caps
        /// the total created in one pass across all points.
        /// </summary>
        public int maxFliesPerSpawnPoint = 50;
        public int maxFliesPerSpawn = 200;
        public float flySpawnInterval = 1f;
        public LayerMask flyLayerMask;

        /// <summary>
        /// Filler AI frogs are only queued while fewer than maxFrogCountToSpawnFillers frogs exist,
        /// and at most one every fillerFrogSpawnInterval seconds.
        /// </summary>
        public bool spawnFillerFrogs = true;
        public int maxFrogCountToSpawnFillers = 10;
        public float fillerFrogSpawnInterval = 2f;

        /// <summary>
        /// Ordered centre-outward by generateFrogSpawnPoints; getFrogSpawnPoint returns the first
        /// unoccupied one, so inner points are preferred.
        /// </summary>
        public List<Vector2> frogSpawnPoints = new List<Vector2>();
        /// <summary>
        /// Grid spacing for frog spawns; getFrogSpawnPoint also uses half of it as the radius of
        /// its occupancy check.
        /// </summary>
        public float frogSpawnPointGap = 6f;
        public LayerMask frogSpawnPointLayerMask;

        /// <summary>
        /// Pending frogs for both AI fillers and connected players; Update spawns at most one per
        /// frogSpawnInterval seconds.
        /// </summary>
        public List<FrogToSpawn> frogsSpawnQueue = new List<FrogToSpawn>();
        public float frogSpawnInterval = 0.2f;
        float nextFrogSpawn;

        /// <summary>
        /// Network server that owns all peers; events built with PrepareEvent are sent to all peers
        /// or to chosen network ids.
        /// </summary>
        public Sybelor.Server clientServer;

        //Subserver registration details
        string region = "EU-W";

        /// <summary>
        /// Gates all per-frame game work in Update; set by either login path once the web API
        /// accepts the credentials or stored session.
        /// </summary>
        bool loggedIntoSellerel = false;

        //Console UI Messages
        public bool enableMessages = true;
        /// <summary>
        /// Log lines for the console text, trimmed to maxMessages by dropping the oldest first.
        /// </summary>
        List<string> messages = new List<string>();
        int maxMessages = 100;

        //GC
        float nextGC;

        //Stats updates
        float nextPeerCountUpdate;

        //Revenge Cleanup
        float nextRevengeCleanup;

        //Live ranking data
        float nextLiveRankingUpdate;
        /// <summary>
        /// Buffers for UpdateLiveRanking, cleared and refilled on each ranking pass.
        /// </summary>
        Dictionary<int, int> liveRankingTmpData = new Dictionary<int, int>();
        List<Dictionary<byte, object>> liveRankingDataToSend = new List<Dictionary<byte, object>>();
        List<int> liveRankingDataPositions = new List<int>();

        //Fly spawns
        float nextFlySpawn;
        /// <summary>
        /// Ids created in the current spawn pass, shared by SpawnFliesWhereNeeded and
        /// SpawnFliesOnFrogDeath; each clears it before use.
        /// </summary>
        List<int> fliesSpawned = new List<int>();
        /// <summary>
        /// Scratch vectors that SpawnFliesOnFrogDeath overwrites for every fly it places.
        /// </summary>
        Vector3 random = Vector3.zero;
        Vector3 pos = Vector3.zero;

        //AI frog loading/spawning
        bool gettingAIPlayerData = false;
        /// <summary>
        /// gettingAIPlayerData marks a request in flight; gotAIPlayerData switches Update from
        /// fetching AI players to spawning filler frogs.
        /// </summary>
        bool gotAIPlayerData = false;
        float nextFillerFrogSpawn;

        /// <summary>
        /// Set in Awake; the static AddMessage reads it, so messages can only be logged once Awake
        /// has run.
        /// </summary>
        public static SubServer instance { get; private set; }

        /// <summary>
        /// Returns an active frog, reusing the first pooled one or instantiating serverFrogPrefab
        /// when the pool is empty; the caller must give it an id and register it in frogs.
        /// </summary>
        public ServerFrog ConsumeFrog()
        {
            // A reused frog is activated and removed from the pool, so the same object is never
            // handed out twice.
            if (frogPool.Count > 0)
            {
                ServerFrog frog = frogPool[0];
                frog.gameObject.SetActive(true);
                frogPool.Remove(frog);

                return frog;
            }
            return GameObject.Instantiate(serverFrogPrefab).GetComponent<ServerFrog>();
        }

        /// <summary>
        /// Same reuse-or-instantiate rule as ConsumeFrog; the caller sets the id, data and spawn
        /// point and adds it to flies.
        /// </summary>
        public ServerFly ConsumeFly()
        {
            if (flyPool.Count > 0)
            {
                ServerFly fly = flyPool[0];
                fly.gameObject.SetActive(true);
                flyPool.Remove(fly);

                return fly;
            }

            return GameObject.Instantiate(serverFlyPrefab).GetComponent<ServerFly>();
        }

        /// <summary>
        /// Awake runs before Start, so instance is available for the AddMessage calls made during
        /// Start.
        /// </summary>
        private void Awake()
        {
            //Make sure the client-side bg music is turned off for the server
            if (game.bgAudioSource != null)
            {
                game.bgAudioSource.enabled = false;
            }
            instance = this;
        }

        // Start is called before the first frame update
        void Start()
        {
            // Keeps the server simulating when its window loses focus and caps it at 60 frames per
            // second.
            Application.runInBackground = true;
            Application.targetFrameRate = 60;

            clientServer.debugTraffic = true;

            enableMessages = true;
            // Peers are handled as RemoteClient, which sendReliableFrogData and
            // sendReliableFlyData later enumerate to find peers with room data.
            clientServer.SetServerPeerHandlerType<RemoteClient>();
            clientServer.Listen(GlobalSettings.subServerClientPort_Udp, GlobalSettings.subServerMaximumPeers);

            // Builds the revenge table fresh for this process: one row per player and target with
            // an expiry time in whole seconds of Time.realtimeSinceStartup, indexed for pair
            // lookups and for expiry sweeps.
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            new SqliteCommand("CREATE TABLE IF NOT EXISTS `revenge` ( `playerid` INTEGER NOT NULL, `revengeplayerid` INTEGER NOT NULL, `timeout` INTEGER NOT NULL )", db).ExecuteNonQuery();
            new SqliteCommand("CREATE INDEX IF NOT EXISTS `revenge_general_idx` ON `revenge` (`playerid` ,`revengeplayerid` )", db).ExecuteNonQuery();
            new SqliteCommand("CREATE INDEX IF NOT EXISTS `revenge_timeout_idx` ON `revenge` (`timeout` ASC)", db).ExecuteNonQuery();

            // Empties any rows and compacts the database before play begins.
            new SqliteCommand("DELETE FROM revenge", db).ExecuteNonQuery();
            new SqliteCommand("VACUUM", db).ExecuteNonQuery();
            AddMessage("Sqlite database set up successfully");

            // Both spawn grids depend on game.worldSize and must exist before the first Update
            // spawns frogs or flies.
            generateFrogSpawnPoints();
            generateFlySpawnPoints();

            // The version check only runs after the external IP is known; an IP lookup failure, a
            // version request error or a version mismatch each quit the application.
            game.fetchExternalIpAddress(() =>
            {
                AddMessage("Ip address determined as " + game.externalIpAddress);

                AddMessage("Checking version...");
                //Get request to get the frogar.io application version
                Sellerel.Api.Get(new Sellerel.Request()
                    .endpoint("/general/get_version")
                        .onError((error) =>
                        {
                            AddMessage("Failed to get version: " + error);
                            Debug.LogError("Failed to get version: " + error);
                            Game.Quit();
                        })
                            .onSuccess((data) =>
                            {
                                // int.Parse throws if the returned value is not an integer string,
                                // which skips the match check below.
                                int maxVersion = int.Parse(data["data"].ToString());

                                // The server runs only if the web service reports exactly version
                                // codeBuild; any other value quits.
                                if (maxVersion != GlobalSettings.codeBuild)
                                {
                                    AddMessage("Version mismatch. Please update the sub server application!");
                                    Debug.LogError("version mismatch...");
                                    Game.Quit();
                                } else {
                                    AddMessage("Version match");
                                }
                            })
                );
            }, (error) =>
            {
                Debug.LogError("Could not get external ip address: " + error);
                Game.Quit();
            });

            // Wall scale follows world size on x and y, e.g. worldSize 100 gives 26, while z stays
            // 1.
            Vector3 wallScale = Vector3.one * game.worldSize * 0.26f;
            wallScale.z = 1;
            wall.transform.localScale = wallScale;

            //Get username and password from command line arguments
            string[] args = System.Environment.GetCommandLineArgs();
            if (args.Length > 0)
            {
                string username = string.Empty;
                string password = string.Empty;
                // Reads flag and value pairs; a flag that is the last argument has no value and
                // ends the loop, and a repeated flag keeps its last value.
                for (int i = 0; i < args.Length; i++)
                {
                    if (i + 1 >= args.Length)
                    {
                        break;
                    }

                    //Get frogar.io username
                    if (args[i] == "-u")
                    {
                        username = args[i + 1];
                    }
                    //Get frogar.io password
                    else if (args[i] == "-p")
                    {
                        password = args[i + 1];
                    } 
                    //Get sub server region: Instead of defaulting to EU-West, the server can choose what region it is.
                    else if( args[i] == "-r")
                    {
                        region = args[i + 1];
                    }
                }

                //log in using specified username and password
                if(username.Length > 0 && password.Length > 0)
                {
                    // Only tried when both username and password were supplied; otherwise
                    // setupLogin falls back to a stored session or the form.
                    AddMessage("Username and password detected in command line arguments. Attempting to log in...");
                    Sellerel.Api.Login(username, password, 365, new Sellerel.Request()
                        .onSuccess((data) => {
                            loggedIntoSellerel = true;
                            AddMessage("Logged in using command line arguments!");
                            loginForm.SetActive(false);

                            // Stores the returned session under sub_user_session so setupLogin can
                            // reuse it on a later start without credentials.
                            PlayerPrefs.SetString("sub_user_session", (string)data["session"]);
                        }).onError((error) =>
                        {
                            AddMessage("Failed to log in using command line arguments...Will have to log in normally");
                            setupLogin();
                        })
                    );
                } else
                {
                    setupLogin();
                }
            } else
            {
                setupLogin();
            }
        }

        /// <summary>
        /// Releases the in-memory database, discarding all revenge rows.
        /// </summary>
        private void OnApplicationQuit()
        {
            if(db != null)
            {
                db.Close();
            }
        }

        /// <summary>
        /// Validates a stored session through the authenticated endpoint; the login form is shown
        /// when there is no session, it is rejected or the request fails.
        /// </summary>
        void setupLogin()
        {
            //Look for existing user session to try to re-use
            string userSession = PlayerPrefs.GetString("sub_user_session");
            // PlayerPrefs.GetString returns an empty string when the key is missing, so the length
            // test is what catches a first run.
            if (userSession != null && userSession.Length > 0)
            {
                AddMessage("Validating existing frogar.io login...");
                Sellerel.Api.SetUserSession(userSession);
                Sellerel.Api.Get(new Sellerel.Request()
                    .secure(true)
                        .endpoint("/users/authenticate")
                            .onSuccess((data) =>
                            {
                                // The response's data field is a boolean; only true marks the
                                // server as logged in.
                                if((bool)data["data"])
                                {
                                    loggedIntoSellerel = true;
                                    AddMessage("Existing login validated.");

                                } else
                                {
                                    AddMessage("Existing login is no longer valid. Please log in again");
                                    loginForm.SetActive(true);
                                }  
                            }).onError((error) =>
                            {
                                AddMessage("Failed to validated existing login (" + error + "). Please log in again");
                                loginForm.SetActive(true);
                            })
                );
            } else
            {
                AddMessage("You must log into frogar.io in order for the server to submit scores etc");
                loginForm.SetActive(true);
            }
        }

        /// <summary>
        /// Logs in with the form fields; on failure the form stays visible for another try, and on
        /// success the session is stored as in the command-line path.
        /// </summary>
        public void HandleLogin()
        {
            AddMessage("Attempting to log into frogar.io...");
            Sellerel.Api.Login(username.text, password.text, 365, new Sellerel.Request()
                .onSuccess((data) => {
                    loggedIntoSellerel = true;
                    AddMessage("Successfully logged into frogar.io!");
                    loginForm.SetActive(false);

                    PlayerPrefs.SetString("sub_user_session", (string)data["session"]);
                }).onError((error) =>
                {
                    AddMessage("Failed to log into frogar.io: " + error);
                })
            );
        }

        /// <summary>
        /// Round robin over aiPlayers, wrapping to 0 at the end; an empty list throws, and
        /// SpawnFillerFrogs only calls this after gotAIPlayerData is set and the list has players.
        /// </summary>
        Player GetNextAiPlayer()
        {
            currentAiPlayerIndex++;

            if(currentAiPlayerIndex >= aiPlayers.Count)
            {
                currentAiPlayerIndex = 0;
            }

            return aiPlayers[currentAiPlayerIndex];
        }

        /// <summary>
        /// True when an unexpired row exists for this player and target; now is rounded to whole
        /// seconds, so a row with timeout 130 still counts at 129.4 but not at 130.4.
        /// </summary>
        public bool CanGetRevenge(int playerid, int revengeplayerid)
        {
            // The LIMIT 1 and the early return inside the read loop mean a single matching row is
            // enough.
            SqliteCommand cmd = new SqliteCommand("SELECT playerid FROM revenge WHERE playerid = @playerid AND revengeplayerid = @revengeplayerid AND timeout > @now LIMIT 1", db);
            cmd.Parameters.AddWithValue("@playerid", playerid);
            cmd.Parameters.AddWithValue("@revengeplayerid", revengeplayerid);
            cmd.Parameters.AddWithValue("@now", Mathf.RoundToInt(Time.realtimeSinceStartup));
            using (cmd)
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a row that expires game.frogRevengeTimeout seconds from now, rounded to whole
        /// seconds, then pushes the updated list to that player.
        /// </summary>
        public void AddRevenge(int playerid, int revengeplayerid)
        {
            SqliteCommand cmd = new SqliteCommand("INSERT INTO revenge (playerid, revengeplayerid, timeout) VALUES (@playerid, @revengeplayerid, @timeout)", db);
            cmd.Parameters.AddWithValue("@playerid", playerid);
            cmd.Parameters.AddWithValue("@revengeplayerid", revengeplayerid);
            cmd.Parameters.AddWithValue("@timeout", Mathf.RoundToInt(Time.realtimeSinceStartup + game.frogRevengeTimeout));
            cmd.ExecuteNonQuery();

            SendRevengeListUpdate(playerid);
        }

        /// <summary>
        /// Moves the expiry of every existing row for this pair to now plus the revenge timeout,
        /// then sends the refreshed list.
        /// </summary>
        public void UpdateRevenge(int playerid, int revengeplayerid)
        {
            SqliteCommand cmd = new SqliteCommand("UPDATE revenge SET timeout = @timeout WHERE playerid = @playerid AND revengeplayerid = @revengeplayerid", db);
            cmd.Parameters.AddWithValue("@timeout", Mathf.RoundToInt(Time.realtimeSinceStartup + game.frogRevengeTimeout));
            cmd.Parameters.AddWithValue("@playerid", playerid);
            cmd.Parameters.AddWithValue("@revengeplayerid", revengeplayerid);
            cmd.ExecuteNonQuery();

            SendRevengeListUpdate(playerid);
        }

        /// <summary>
        /// Deletes the pair's rows; with notify set, the player also gets the separate revenge
        /// event after the list update.
        /// </summary>
        public void RemoveRevenge(int playerid, int revengeplayerid, bool notify = false)
        {
            SqliteCommand cmd = new SqliteCommand("DELETE FROM revenge WHERE playerid = @playerid AND revengeplayerid = @revengeplayerid", db);
            cmd.Parameters.AddWithValue("@playerid", playerid);
            cmd.Parameters.AddWithValue("@revengeplayerid", revengeplayerid);
            cmd.ExecuteNonQuery();

            SendRevengeListUpdate(playerid, notify);
        }

        /// <summary>
        /// Sends a player's revenge list only when that player has a frog, the frog has a non-zero
        /// network id and the peer is still connected; AI frogs queued with network id 0 never
        /// receive it.
        /// </summary>
        public void SendRevengeListUpdate(int playerid, bool sendRevengeEvent = false)
        {
            if (playerIdToFrogId.ContainsKey(playerid))
            {
                ServerFrog frog = frogs[playerIdToFrogId[playerid]];
                if (frog.frogData.networkId != 0)
                {
                    IServerPeerHandler peer = clientServer.GetPeer(frog.frogData.networkId);
                    // Expired rows for this player are deleted first, so only live entries are
                    // listed.
                    if (peer != null)
                    {
                        //Cleanup revenge table for this player
                        SqliteCommand cleanupCmd = new SqliteCommand("DELETE FROM revenge WHERE playerid = @playerid AND timeout < @now", db);
                        cleanupCmd.Parameters.AddWithValue("@playerid", playerid);
                        cleanupCmd.Parameters.AddWithValue("@now", Mathf.RoundToInt(Time.realtimeSinceStartup));
                        cleanupCmd.ExecuteNonQuery();

                        //Now select the remaining revenge items
                        SqliteCommand cmd = new SqliteCommand("SELECT revengeplayerid, timeout FROM revenge WHERE playerid = @playerid ORDER BY timeout ASC", db);
                        // Rows are ordered by timeout, soonest expiry first; the time left is the
                        // stored whole-second timeout minus the current float time, e.g. 130 minus
                        // 120.6 gives 9.4.
                        cmd.Parameters.AddWithValue("@playerid", playerid);
                        SqliteDataReader reader = cmd.ExecuteReader();
                        revengeList.Clear();
                        while (reader.Read())
                        {
                            revengeList.Add(new Revenge(int.Parse(reader["revengeplayerid"].ToString()), float.Parse(reader["timeout"].ToString()) - Time.realtimeSinceStartup));
                        }
                        reader.Close();

                        //Send revenge update to peer
                        Writer writer = peer.PrepareEvent(EventCode.revengeListUpdated);
                        // Payload: entry count as one byte, then for each entry the target player
                        // id and seconds left.
                        writer.WriteByte((byte)revengeList.Count);
                        foreach (Revenge revenge in revengeList)
                        {
                            writer.WriteInt(revenge.playerid);
                            writer.WriteFloat(revenge.timeleft);
                        }
                        peer.SendEvent(Channel.reliable);

                        // Sent after the list so the client already holds the current list when
                        // the event arrives.
                        if (sendRevengeEvent)
                        {
                            peer.PrepareAndSendEvent(EventCode.revenge, Channel.reliable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a square grid of frog spawn points centred on the origin, listed ring by ring
        /// outward from the centre.
        /// </summary>
        public void generateFrogSpawnPoints()
        {
            // Replaces the list, so calling this again rebuilds it from scratch.
            frogSpawnPoints = new List<Vector2>();

            //Add center spawn
            frogSpawnPoints.Add(Vector2.zero);

            //Calculate spawns.
            float halfMaxSpawn = Mathf.FloorToInt((game.worldSize / 2) / frogSpawnPointGap);
            // pointsPerSide becomes 2i - 1 on ring i: the run along each side covers the inner
            // columns, and the four corners added afterwards close the ring, giving 8i points per
            // ring.
            int pointsPerSide = -1;
            // halfMaxSpawn is floor(worldSize / 2 / gap); e.g. worldSize 60 and gap 6 give 5,
            // rings 1 to 4 and 1 + 8 + 16 + 24 + 32 = 81 points, a 9 by 9 grid; values of 1 or
            // less leave only the centre point.
            for (int i = 1; i < halfMaxSpawn; i++)
            {
                //value of x and y along this loop
                pointsPerSide += 2;

                //This loop ensures there are no gaps between spawn points

                //Top side loop
                float y = -i * frogSpawnPointGap;
                // (pointsPerSide - 1) / 2 is integer division on an odd number, so it equals i - 1
                // exactly and the run starts i - 1 gaps left of centre.
                float x = -((pointsPerSide - 1) / 2) * frogSpawnPointGap;
                // Ring 1 example with gap 6: pointsPerSide 1, so top gives (0,-6), bottom (0,6),
                // left (-6,0), right (6,0), then the corners (6,6), (-6,6), (6,-6) and (-6,-6).
                for (int j = 0; j < pointsPerSide; j++)
                {
                    frogSpawnPoints.Add(new Vector2(x, y));
                    x += frogSpawnPointGap;
                }

                //Bottom side loop
                y = i * frogSpawnPointGap;
                x = -((pointsPerSide - 1) / 2) * frogSpawnPointGap;
                for (int j = 0; j < pointsPerSide; j++)
                {
                    frogSpawnPoints.Add(new Vector2(x, y));
                    x += frogSpawnPointGap;
                }

                //Left side loop
                x = -i * frogSpawnPointGap;
                y = -((pointsPerSide - 1) / 2) * frogSpawnPointGap;
                for (int j = 0; j < pointsPerSide; j++)
                {
                    frogSpawnPoints.Add(new Vector2(x, y));
                    y += frogSpawnPointGap;
                }

                //Right side loop
                x = i * frogSpawnPointGap;
                y = -((pointsPerSide - 1) / 2) * frogSpawnPointGap;
                for (int j = 0; j < pointsPerSide; j++)
                {
                    frogSpawnPoints.Add(new Vector2(x, y));
                    y += frogSpawnPointGap;
                }

                // Corners sit at plus or minus i gaps on both axes, one step beyond where the side
                // runs end.
                frogSpawnPoints.Add(new Vector2(i * frogSpawnPointGap, i * frogSpawnPointGap));
                frogSpawnPoints.Add(new Vector2(-i * frogSpawnPointGap, i * frogSpawnPointGap));
                frogSpawnPoints.Add(new Vector2(i * frogSpawnPointGap, -i * frogSpawnPointGap));
                frogSpawnPoints.Add(new Vector2(-i * frogSpawnPointGap, -i * frogSpawnPointGap));
            }
        }

        /// <summary>
        /// Returns the first grid point, centre outward, with no collider on
        /// frogSpawnPointLayerMask within half a gap of it, or null when every point is occupied,
        /// in which case the queued frog waits.
        /// </summary>
        public Vector2? getFrogSpawnPoint()
        {
            for (int i = 0; i < frogSpawnPoints.Count; i++)
            {
                Vector2 spawnPoint = frogSpawnPoints[i];

                //There is probably a better way to do this, but this does do the cecking for frogs spawning on top of eachother
                Collider2D coll = Physics2D.OverlapCircle(spawnPoint, frogSpawnPointGap / 2, frogSpawnPointLayerMask);
                // Any overlapping collider marks the point as taken, whatever object it belongs
                // to.
                if (coll == null)
                {
                    return spawnPoint;
                }
            }

            // If we couldn't find good points, return a null point
            return null;
        }

        /// <summary>
        /// Uses the same ring layout as generateFrogSpawnPoints with flySpawnPointGap, but wraps
        /// each point in a FlySpawnPoint and adds to the existing list rather than replacing it.
        /// </summary>
        public void generateFlySpawnPoints()
        {
            //Add center spawn
            flySpawnPoints.Add(new FlySpawnPoint(Vector2.zero));

            //Calculate spawns.
            float halfMaxSpawn = Mathf.FloorToInt((game.worldSize / 2) / flySpawnPointGap);
            // With a 500 gap the rings only start once worldSize exceeds 2000; below that only the
            // centre point is added.
            int pointsPerSide = -1;
            for (int i = 1; i < halfMaxSpawn; i++)
            {
                //value of x and y along this loop
                pointsPerSide += 2;

                //This loop ensures there are no gaps between spawn points

                //Top side loop
                float y = -i * flySpawnPointGap;
                float x = -((pointsPerSide - 1) / 2) * flySpawnPointGap;
                for (int j = 0; j < pointsPerSide; j++)
                {
                    flySpawnPoints.Add(new FlySpawnPoint(new Vector2(x, y)));
                    x += flySpawnPointGap;
                }

                //Bottom side loop
                y = i * flySpawnPointGap;
                x = -((pointsPerSide - 1) / 2) * flySpawnPointGap;
                for (int j = 0; j < pointsPerSide; j++)
                {
                    flySpawnPoints.Add(new FlySpawnPoint(new Vector2(x, y)));
                    x += flySpawnPointGap;
                }

                //Left side loop
                x = -i * flySpawnPointGap;
                y = -((pointsPerSide - 1) / 2) * flySpawnPointGap;
                for (int j = 0; j < pointsPerSide; j++)
                {
                    flySpawnPoints.Add(new FlySpawnPoint(new Vector2(x, y)));
                    y += flySpawnPointGap;
                }

                //Right side loop
                x = i * flySpawnPointGap;
                y = -((pointsPerSide - 1) / 2) * flySpawnPointGap;
                for (int j = 0; j < pointsPerSide; j++)
                {
                    flySpawnPoints.Add(new FlySpawnPoint(new Vector2(x, y)));
                    y += flySpawnPointGap;
                }

                // The four corner points of ring i, completing the ring as in the frog grid.
                flySpawnPoints.Add(new FlySpawnPoint(new Vector2(i * flySpawnPointGap, i * flySpawnPointGap)));
                flySpawnPoints.Add(new FlySpawnPoint(new Vector2(-i * flySpawnPointGap, i * flySpawnPointGap)));
                flySpawnPoints.Add(new FlySpawnPoint(new Vector2(i * flySpawnPointGap, -i * flySpawnPointGap)));
                flySpawnPoints.Add(new FlySpawnPoint(new Vector2(-i * flySpawnPointGap, -i * flySpawnPointGap)));
            }
        }

        /// <summary>
        /// Static so any code can log; messages are dropped while enableMessages is false.
        /// </summary>
        public static void AddMessage(string message)
        {
            if (instance.enableMessages)
            {
                instance.messages.Add(message);
            }
        }

        // Update is called once per frame
        void Update()
        {

            // Id counters wrap to 0 well before int.MaxValue so the increments in the spawn code
            // cannot overflow.
            if (flyIndex >= int.MaxValue - 10000)
            {
                Debug.LogErrorFormat("fly index has neared max value: {0}", flyIndex);
                flyIndex = 0;
            }

            if (frogIndex >= int.MaxValue - 10000)
            {
                Debug.LogErrorFormat("frog index has neared max value: {0}", frogIndex);
                frogIndex = 0;
            }


            //Update console UI
            if (enableMessages)
            {
                //Trim the messages list 
                while(messages.Count > maxMessages)
                {
                    // Drops the oldest lines until at most maxMessages remain.
                    messages.RemoveAt(0);
                }

                // Each message is prefixed with a newline, so the text starts with a blank line.
                string consoleText = string.Empty;
                foreach(string msg in messages)
                {
                    consoleText += "\n" + msg;
                }
                text.text = consoleText;
            }

            //Spawn frogs in queue
            if(frogsSpawnQueue.Count > 0)
            {
                // The spawn timer only advances when the queue has entries, so a frog queued after
                // a quiet period spawns on the next frame.
                if (Time.realtimeSinceStartup > nextFrogSpawn)
                {
                    // The timer advances even when no free point is found, so a full grid is only
                    // retried every frogSpawnInterval seconds.
                    nextFrogSpawn = Time.realtimeSinceStartup + frogSpawnInterval;

                    // At most one queued frog is spawned per pass and the rest wait for the next
                    // interval.
                    foreach (FrogToSpawn data in frogsSpawnQueue.ToArray())
                    {
                        // Iterates over a copy so the matched entry can be removed from the queue
                        // inside the loop.
                        Vector2? spawnPoint = getFrogSpawnPoint();
                        if (spawnPoint.HasValue)
                        {
                            frogsSpawnQueue.Remove(data);

                            // Pre-increment, so the new frog id is one above the last issued.
                            frogIndex++;
                            int frogId = frogIndex;

                            ServerFrog frog = ConsumeFrog();
                            frog.frogId = frogId;
                            // Clears the reused frog's old state before the queued player's values
                            // are copied in.
                            frog.frogData.Reset();
                            frog.frogData.playerId = data.playerId;
                            frog.frogData.networkId = data.networkId;
                            frog.frogData.name = data.name;
                            frog.frogData.assetName = data.assetName;
                            frog.frogData.autoRotate = data.autoRotate;
                            frog.frogData.currentPosX = spawnPoint.Value.x;
                            frog.frogData.currentPosY = spawnPoint.Value.y;
                            // Jump position starts equal to the current position, both set to the
                            // chosen spawn point.
                            frog.frogData.jumpPosX = spawnPoint.Value.x;
                            frog.frogData.jumpPosY = spawnPoint.Value.y;
                            // Initial rotation is taken from the frog transform's z angle, rounded
                            // to a whole degree.
                            frog.frogData.rotY = (short)Mathf.RoundToInt(frog.transform.eulerAngles.z);
                            frog.frogData.InheritUpdates();
                            frog.OnSpawn();

                            // Dictionary.Add throws if this id is already present.
                            frogs.Add(frogId, frog);
                            game.SetFrogCount(frogs.Count);

                            // Both maps are written together so lookups work in either direction
                            // from now on.
                            frogIdToPlayerId[frog.frogId] = frog.frogData.playerId;
                            playerIdToFrogId[frog.frogData.playerId] = frog.frogId;
                            // Clears the guard SpawnFillerFrogs and RemoteClient set, letting this
                            // player be queued again once its frog is gone.
                            playerIdsSpawning.Remove(frog.frogData.playerId);

                            // Sends the player's existing revenge entries as soon as its frog
                            // exists; AI frogs are skipped inside because their network id is 0.
                            SendRevengeListUpdate(frog.frogData.playerId);

                            //Send frog spawned event to all peers
                            Writer writer = clientServer.PrepareEvent(EventCode.frogSpawned);
                            // Payload: frog id followed by the frog's full initial data, broadcast
                            // to all peers on the reliable sequenced channel.
                            writer.WriteInt(frog.frogId);
                            frog.frogData.WriteInitial(writer);
                            clientServer.BroadcastEvent(Channel.reliableSequenced);
                            break;
                        }
                    }
                }
            }

            // Nothing below runs until a login succeeds, so no filler frogs, flies, state updates,
            // rankings, revenge sweeps or peer counts happen before then.
            if (loggedIntoSellerel)
            {
                // AI player data is fetched first; filler spawning starts on the frames after it
                // has arrived.
                if (spawnFillerFrogs)
                {
                    if (!gotAIPlayerData)
                    {
                        //Get data about AI players
                        GetAIPlayerData();
                    }
                    else
                    {
                        SpawnFillerFrogs();
                    }
                }

                // Order within a frame: new flies, then frog and fly state updates, then rankings,
                // revenge cleanup and the peer count report, each on its own timer.
                SpawnFliesWhereNeeded();
                sendReliableFrogData();
                sendReliableFlyData();
                UpdateLiveRanking();
                RevengeCleanup();
                UpdatePeerCount();
            }

            //Garbage collect
            GC();
        }

        /// <summary>
        /// Forces a full garbage collection at most once every 60 seconds; the first call runs as
        /// soon as realtimeSinceStartup is above 0.
        /// </summary>
        void GC()
        {
            if(Time.realtimeSinceStartup > nextGC)
            {
                nextGC = Time.realtimeSinceStartup + 60;
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Reports this server's peer count and region to the web API every 5 seconds, but only
        /// once the external IP address is known.
        /// </summary>
        void UpdatePeerCount()
        {
            if (Time.realtimeSinceStartup > nextPeerCountUpdate && Game.instance.externalIpAddress.Length > 0)
            {
                nextPeerCountUpdate = Time.realtimeSinceStartup + 5;
                // The request has no callbacks, so a failed report is not retried until the next
                // 5-second tick.
                Sellerel.Api.Post(new Sellerel.Request().secure(true).endpoint("/general/update_sub_server").parameters(new Hashtable()
                {
                    {"peerCount", clientServer.GetPeerCount() },
                    {"region", region }
                }));
            }
        }

        /// <summary>
        /// Deletes expired rows for all players; SendRevengeListUpdate also removes expired rows
        /// for a single player just before sending.
        /// </summary>
        void RevengeCleanup()
        {
            if (Time.realtimeSinceStartup > nextRevengeCleanup)
            {
                nextRevengeCleanup = Time.realtimeSinceStartup + frogRevengeCleanupInterval;
                // Rows whose timeout equals the current rounded second survive until the next
                // pass.
                SqliteCommand cmd = new SqliteCommand("DELETE FROM revenge WHERE timeout < @now", db);
                cmd.Parameters.AddWithValue("@now", Mathf.RoundToInt(Time.realtimeSinceStartup));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Every liveRankingUpdateInterval seconds, ranks players by points and sends each
        /// connected player the top entries and its own position.
        /// </summary>
        void UpdateLiveRanking()
        {
            if (Time.realtimeSinceStartup > nextLiveRankingUpdate)
            {
                nextLiveRankingUpdate = Time.realtimeSinceStartup + game.liveRankingUpdateInterval;

                //Loop frogs getting their score and owner id
                liveRankingTmpData.Clear();
                // All three buffers are cleared so nothing from the previous pass leaks into this
                // one.
                liveRankingDataToSend.Clear();
                liveRankingDataPositions.Clear();
                // Keyed by player id, so if two frogs share a player id, the one enumerated later
                // sets that player's points.
                foreach (var kvp in frogs)
                {
                    liveRankingTmpData[kvp.Value.frogData.playerId] = kvp.Value.points;
                }

                //Get and sort descending data
                foreach (var kvp in liveRankingTmpData.OrderByDescending(pair => pair.Value))
                {
                    // Only the top liveRankingMaxDisplay players are sent, but every player goes
                    // into liveRankingDataPositions so each can learn its own rank; e.g. points
                    // {7:50, 3:80, 9:20} with a limit of 2 send [(3,80),(7,50)] and positions
                    // [3,7,9], so player 9 is told rank 3.
                    if (liveRankingDataToSend.Count < game.liveRankingMaxDisplay)
                    {
                        liveRankingDataToSend.Add(new Dictionary<byte, object>()
                        {
                            { 0, kvp.Key },
                            { 1, kvp.Value }
                        });
                    }
                    liveRankingDataPositions.Add(kvp.Key);
                }

                //Go over frogs again sending the sorted data
                foreach (var kvp in frogs)
                {
                    // AI frogs with network id 0 have no peer and are skipped.
                    if (kvp.Value.frogData.networkId != 0)
                    {
                        IServerPeerHandler peer = clientServer.GetPeer(kvp.Value.frogData.networkId);
                        if (peer != null)
                        {
                            //Send to peer
                            Writer writer = peer.PrepareEvent(EventCode.liveRankingUpdated);
                            // Payload: the player's 1-based rank, the entry count as one byte,
                            // then player id and points for each entry; sent unreliably because a
                            // newer ranking follows.
                            writer.WriteInt(liveRankingDataPositions.IndexOf(kvp.Value.frogData.playerId) + 1);
                            writer.WriteByte((byte)liveRankingDataToSend.Count);
                            foreach (Dictionary<byte, object> item in liveRankingDataToSend)
                            {
                                writer.WriteInt((int)item[0]);
                                writer.WriteInt((int)item[1]);
                            }
                            peer.SendEvent(Channel.unreliable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every flySpawnInterval seconds, tops each fly spawn point up to maxFliesPerSpawnPoint,
        /// creating no more than maxFliesPerSpawn flies in the pass.
        /// </summary>
        void SpawnFliesWhereNeeded()
        {
            if (Time.realtimeSinceStartup > nextFlySpawn)
            {
                nextFlySpawn = Time.realtimeSinceStartup + flySpawnInterval;

                //Maximum flies to spawn in this loop
                int numToSpawn = maxFliesPerSpawn;

                //Add flies to keep max at each point
                fliesSpawned.Clear();
                // Points are visited in list order, centre first, so when the budget runs out the
                // outer points wait for later passes.
                foreach (FlySpawnPoint spawnPoint in flySpawnPoints)
                {
                    if (numToSpawn <= 0)
                    {
                        break;
                    }

                    // Shortfall at this point, clipped to the remaining budget; e.g. 45 flies at a
                    // point with a target of 50 spawn 5, leaving 195 of a 200 budget.
                    int count = maxFliesPerSpawnPoint - spawnPoint.count;
                    if(count > numToSpawn)
                    {
                        count = numToSpawn;
                    }
                    numToSpawn -= count;
                    // The point is credited before its flies are created, so its count already
                    // includes them.
                    spawnPoint.count += count;

                    // Each fly starts at a random spot in a square one gap wide centred on its
                    // point and keeps a reference to that point.
                    for (int j = 0; j < count; j++)
                    {
                        flyIndex++;
                        int flyId = flyIndex;

                        ServerFly fly = ConsumeFly();
                        // Grid flies are created with canTimeout false, unlike flies dropped on
                        // frog death.
                        fly.canTimeout = false;
                        fly.flyId = flyId;
                        fly.spawnPoint = spawnPoint;
                        fly.flyData.Reset();
                        fly.flyData.targetFrogId = 0;
                        fly.flyData.startPosX = UnityEngine.Random.Range(spawnPoint.position.x - (flySpawnPointGap / 2), spawnPoint.position.x + (flySpawnPointGap / 2));
                        fly.flyData.startPosY = UnityEngine.Random.Range(spawnPoint.position.y - (flySpawnPointGap / 2), spawnPoint.position.y + (flySpawnPointGap / 2));
                        fly.flyData.InheritUpdates();
                        flies.Add(flyId, fly);
                        fly.OnSpawn();

                        fliesSpawned.Add(flyId);
                    }
                }

                // All flies from this pass go out in one event: a short count, then each id with
                // its initial data, on the reliable fragmented channel.
                if (fliesSpawned.Count > 0)
                {
                    Writer writer = clientServer.PrepareEvent(EventCode.fliesSpawned);
                    writer.WriteShort((short)fliesSpawned.Count);
                    foreach (int flyId in fliesSpawned)
                    {
                        writer.WriteInt(flyId);
                        flies[flyId].flyData.WriteInitial(writer);
                    }
                    clientServer.BroadcastEvent(Channel.reliableFragmented);
                }
            }
        }

        /// <summary>
        /// Creates numToSpawn flies around a dead frog's position and broadcasts them in one event;
        /// these flies belong to no spawn point and can time out.
        /// </summary>
        public void SpawnFliesOnFrogDeath(Vector3 origin, int numToSpawn, float spread)
        {
            //Spawn flies around the origin
            fliesSpawned.Clear();
            // A count of 0 or less creates nothing and sends no event.
            for (int i = 0; i < numToSpawn; i++)
            {
                flyIndex++;
                int flyId = flyIndex;

                ServerFly fly = ConsumeFly();
                fly.canTimeout = true;
                fly.flyId = flyId;
                fly.spawnPoint = null;

                // Direction is a random x and y in [-1, 1] normalised to unit length; if both come
                // out 0, Normalize leaves a zero vector and the fly starts exactly at the origin.
                random.x = UnityEngine.Random.Range(-1f, 1f);
                random.y = UnityEngine.Random.Range(-1f, 1f);
                random.z = 0;
                random.Normalize();
                // Distance from the origin is a random float between 0 and spread, so flies land
                // within a circle of that radius.
                pos = origin + (random * UnityEngine.Random.Range(0, spread));

                fly.flyData.Reset();
                fly.flyData.targetFrogId = 0;
                fly.flyData.startPosX = pos.x;
                fly.flyData.startPosY = pos.y;
                fly.flyData.InheritUpdates();
                // Added to flies before OnSpawn, matching the order in SpawnFliesWhereNeeded.
                flies.Add(flyId, fly);
                fly.OnSpawn();

                fliesSpawned.Add(flyId);
            }

            // Same payload layout and channel as the grid fly spawn event.
            if (fliesSpawned.Count > 0)
            {
                Writer writer = clientServer.PrepareEvent(EventCode.fliesSpawned);
                writer.WriteShort((short)fliesSpawned.Count);
                foreach (int flyId in fliesSpawned)
                {
                    writer.WriteInt(flyId);
                    flies[flyId].flyData.WriteInitial(writer);
                }
                clientServer.BroadcastEvent(Channel.reliableFragmented);
            }
        }

        /// <summary>
        /// Requests the AI player list from the web API and stores it on success, after which
        /// Update calls SpawnFillerFrogs instead.
        /// </summary>
        void GetAIPlayerData()
        {
            // Guards against repeated requests, because Update calls this every frame until the
            // data arrives; after a failure it waits for the next filler spawn time.
            if (gettingAIPlayerData || gotAIPlayerData || Time.realtimeSinceStartup < nextFillerFrogSpawn)
            {
                return;
            }

            // Set before the request starts and cleared in the completion callback.
            gettingAIPlayerData = true;

            //Get some AI frogs from the database
            Sellerel.Api.Get(new Sellerel.Request().secure(true).endpoint("/players/get_ai_players")
                        .onComplete(() =>
                        {
                            // Pushes the next filler spawn back by one interval after each request
                            // completes.
                            nextFillerFrogSpawn = Time.realtimeSinceStartup + fillerFrogSpawnInterval;
                            gettingAIPlayerData = false;
                        })
                            .onSuccess((resp) =>
                            {
                                // The response's data field is re-serialised to JSON and mapped
                                // onto a list of Player records, replacing aiPlayers.
                                aiPlayers = JsonMapper.ToObject<List<Player>>(resp["data"].ToJson());
                                gotAIPlayerData = true;
                            })
                );
        }

        /// <summary>
        /// Queues at most one AI frog every fillerFrogSpawnInterval seconds while the frog count is
        /// below maxFrogCountToSpawnFillers and AI players are loaded.
        /// </summary>
        void SpawnFillerFrogs()
        {
            if (Time.realtimeSinceStartup > nextFillerFrogSpawn && frogs.Count < maxFrogCountToSpawnFillers && gotAIPlayerData && aiPlayers.Count > 0)
            {
                nextFillerFrogSpawn = Time.realtimeSinceStartup + fillerFrogSpawnInterval;

                // The round-robin index advances even when this player is skipped below, so a
                // skipped turn goes to the next player at the next interval.
                Player player = GetNextAiPlayer();

                //Make sure we're not already spawning a frog for this player
                if (playerIdsSpawning.Contains(player.id))
                {
                    // A player already in the queue is not queued again until its frog spawns.
                    return;
                }

                //Make sure a frog was not spawned in the meantime
                if (playerIdToFrogId.ContainsKey(player.id))
                {
                    // A player that already has a frog in the map is not queued again.
                    return;
                }

                // Marked as spawning before being queued, so the checks above reject it on later
                // intervals.
                playerIdsSpawning.Add(player.id);

                //Queue a frog for this AI player
                FrogToSpawn frogToSpawn = new FrogToSpawn();
                frogToSpawn.playerId = player.id;
                // Network id 0 marks the frog as having no peer, so revenge lists and live
                // rankings are never sent for it; asset 0 and no auto-rotate are the filler
                // defaults.
                frogToSpawn.networkId = 0;
                frogToSpawn.name = player.playername;
                frogToSpawn.assetName = 0;
                frogToSpawn.autoRotate = false;
                frogsSpawnQueue.Add(frogToSpawn);
            }
        }

        /// <summary>
        /// Timer and buffers for frog state sends; peerIds is also cleared and reused by
        /// sendReliableFlyData.
        /// </summary>
        float nextReliableFrogData;
        List<int> frogsToUpdate = new List<int>();
        List<int> peerIds = new List<int>();
        /// <summary>
        /// Every game.currentSendRate seconds, sends the changed state of every frog that reports
        /// an update as required to peers that have received room data.
        /// </summary>
        void sendReliableFrogData()
        {
            if (Time.realtimeSinceStartup > nextReliableFrogData)
            {
                nextReliableFrogData = Time.realtimeSinceStartup + game.currentSendRate;

                //Loop through frogs and get only updated frog data
                frogsToUpdate.Clear();
                peerIds.Clear();
                // Only frogs whose data reports an update as required are included.
                foreach (KeyValuePair<int, ServerFrog> kvp in frogs)
                {
                    if (kvp.Value.frogData.UpdateRequired())
                    {
                        frogsToUpdate.Add(kvp.Key);
                    }
                }

                //Get a list of peers, extract peer ids.
                //Ensure we're only sending to joined peers
                foreach (RemoteClient peer in clientServer.GetPeers<RemoteClient>())
                {
                    // Peers without room data are left out, so frog updates only go to clients
                    // that have already joined.
                    if (peer.gotRoomData)
                    {
                        peerIds.Add(peer.networkId);
                    }
                }

                //Ensure we've got something to send and enough peers
                if (frogsToUpdate.Count > 0 && peerIds.Count > 0)
                {
                    //Send frog data to given peer ids
                    Writer writer = clientServer.PrepareEvent(EventCode.frogsUpdated);
                    // Payload: frog count as a short, then each frog id with its update data, sent
                    // only to the collected peer ids.
                    writer.WriteShort((short)frogsToUpdate.Count);
                    foreach (int frogId in frogsToUpdate)
                    {
                        writer.WriteInt(frogId);
                        frogs[frogId].frogData.WriteUpdate(writer);
                    }
                    // Nothing is sent when no frog changed or no peer has joined.
                    clientServer.BroadcastEvent(peerIds, Channel.reliableFragmented);
                }
            }
        }

        /// <summary>
        /// Timer and buffer for fly state sends, which run on the same send rate as frogs.
        /// </summary>
        float nextReliableFlyData;
        List<int> fliesToUpdate = new List<int>();

        /// <summary>
        /// Mirrors sendReliableFrogData for flies: collects flies whose data reports an update as
        /// required and sends them only to peers with room data.
        /// </summary>
        void sendReliableFlyData()
        {
            if (Time.realtimeSinceStartup > nextReliableFlyData)
            {
                nextReliableFlyData = Time.realtimeSinceStartup + game.currentSendRate;

                fliesToUpdate.Clear();
                peerIds.Clear();
                // Only flies whose data reports an update as required are collected.
                foreach (var kvp in flies)
                {
                    if (kvp.Value.flyData.UpdateRequired())
                    {
                        fliesToUpdate.Add(kvp.Key);
                    }
                }

                //Get a list of peers, extract peer ids.
                //Ensure we're only sending to joined peers
                foreach (RemoteClient peer in clientServer.GetPeers<RemoteClient>())
                {
                    if (peer.gotRoomData)
                    {
                        peerIds.Add(peer.networkId);
                    }
                }

                //Ensure we've got something to send and enough peers
                if (fliesToUpdate.Count > 0 && peerIds.Count > 0)
                {
                    //Send fly data to given peer ids
                    Writer writer = clientServer.PrepareEvent(EventCode.fliesUpdated);
                    // Payload: fly count as a short, then each fly id with its update data.
                    writer.WriteShort((short)fliesToUpdate.Count);
                    foreach (int flyId in fliesToUpdate)
                    {
                        writer.WriteInt(flyId);
                        flies[flyId].flyData.WriteUpdate(writer);
                    }
                    // Sent on the reliable fragmented channel to the collected peer ids only.
                    clientServer.BroadcastEvent(peerIds, Channel.reliableFragmented);
                }
            }
        }
    }
}
