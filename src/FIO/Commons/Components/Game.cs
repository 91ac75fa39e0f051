/*
 * Acts as the shared hub for a match: tuning ranges and constants, registries of live frogs and
 * flies keyed by id with pools for reuse, and helpers that call the web API. Awake publishes the
 * instance and sets the API domains, so other components may use Game.instance only after it has
 * run. Asset bundles and assets load through coroutines that each allow one load at a time, with
 * later callers waiting and then reusing cached results. Update fades background audio, expires
 * revenge entries and runs actions scheduled through Queue once their real-time deadline passes.
 */
using UnityEngine;
using System.Collections;
using FIO.Frogs.Components;
using Sellerel;
using System.Collections.Generic;
using FIO.Flies.Components;
using LitJson;
using FIO.Commons.Helpers;
using FIO.Commons.Models;
using System;
using FIO.Helpers;
using System.Linq;

namespace FIO.Commons.Components {
    public class Game : MonoBehaviour {

        #region Modifyable Variables
        /// <summary>
        /// The position within this range is games played divided by gameCountToMaxAdDisplayChance.
        /// </summary>
        public MinMax adDisplayChance = new MinMax();
        public float gameCountToMaxAdDisplayChance = 50;
        public float currentAdDisplayChance;
        private float currentGameCount;

        /// <summary>
        /// Replaced wholesale by FetchFriendIds with the ids from the response.
        /// </summary>
        public List<int> friendPlayerids = new List<int>();
        /// <summary>
        /// Each entry counts timeleft down in Update and is removed once it reaches zero.
        /// </summary>
        public Dictionary<int, Revenge> revengeList = new Dictionary<int, Revenge>();

        public MinMax sendRate = new MinMax();
        public MinMax frogCountToRate = new MinMax();
        /// <summary>
        /// Bundles keyed by the name passed to LoadAssetBundle; a name present here is not
        /// downloaded again.
        /// </summary>
        public Dictionary<string, AssetBundle> loadedAssetBundles = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Assets keyed by bundle + "." + asset, so bundle "b" and asset "a" give "b.a".
        /// </summary>
        public Dictionary<string, UnityEngine.Object> loadedAssets = new Dictionary<string, UnityEngine.Object>();

        public MinMax frogSize = new MinMax();
        public MinMax frogCameraSize = new MinMax();
        public MinMax frogCameraShake = new MinMax();
        public MinMax frogMovementSpeed = new MinMax();
        public MinMax frogRotationSpeed = new MinMax();
        public MinMax frogTongueSpeed = new MinMax();
        public MinMax frogTongueDistanceMinimum = new MinMax();
        public MinMax frogTongueDistanceMaximum = new MinMax();
        public MinMax frogJumpDistanceMinimum = new MinMax();
        public MinMax frogJumpDistanceMaximum = new MinMax();
        public MinMax frogMapIconSize = new MinMax();
        public MinMax frogRevengeIconSize = new MinMax();
        public MinMax frogRotationAnimationSpeed = new MinMax();
        

        public float frogMovementSpeedToMovementCorrectionSpeed = 1;
        public float frogRotationSpeedToRotationCorrectionSpeed = 1;
        public float frogCongestionToBestWeightMult = 2;
        public int frogAIMaxColliders = 25;
        public float frogAIOffset = 0.05f;
        public float frogCollectionOffset = 0.4f;
        public float frogJumpOffset = 0.2f;
        public MinMax frogAIJumpOffset = new MinMax();

        public float frogLandingOffset = 0.2f;
        public MinMax frogAILandingOffset = new MinMax();
        public float frogMovementSpeedToTakeOffAnimationSpeed;
        public float frogMovementSpeedToMidAirAnimationSpeed;
        public float frogSizeToIdleAnimationSpeed;

        // AUDIO
        public AudioSource bgAudioSource;
        public float bgAudioSourceVolume;
        public AudioClip frogJumpClip;
        public AudioClip frogLandClip;
        public AudioClip frogGulpClip;
        public AudioClip frogCollectClip;
        public AudioClip frogSpecialClip;
        public AudioClip frogMultikillClip;
        public MinMax frogOneShotPitch;

        // Components
        public GameObject frogPrefab;
        public GameObject mapIconPrefab;
        public GameObject nameplatePrefab;
        public Transform mainCameraRoot;
        public FIO.Camera.Components.MainCamera mainCamera;
        public UnityEngine.Camera mainCameraCamera;
        public UnityEngine.Camera mapCamera;
        public Sprite mapIconCircle;
        public Sprite mapIconStar;

        public float mapCameraScreenToWidth = .01f;
        public float mapCameraSize = 500;

        public Color contextColorBigger;
        public Color contextColorSmaller;
        public Color contextColorOwner;
        public Color contextColorFriend;
        public Color contextColorRevenge;
        #endregion

        #region Source Code
        public static Game instance { get; private set; }

        /// <summary>
        /// Recomputes the ad chance from count / gameCountToMaxAdDisplayChance; 25 games with the
        /// default 50 pass 0.5.
        /// </summary>
        public void SetCurrentGameCount(float count) {
            this.currentGameCount = count;

            this.currentAdDisplayChance = this.adDisplayChance.GetValue(this.currentGameCount / this.gameCountToMaxAdDisplayChance);
        }

        public void IncrementCurrentGameCount() {
            this.currentGameCount++;

            this.currentAdDisplayChance = this.adDisplayChance.GetValue(this.currentGameCount / this.gameCountToMaxAdDisplayChance);
        }

        public float currentSendRate { get; private set; }
        public float currentUpdateRate { get; private set; }

		/// <summary>
		/// More frogs give a lower input to sendRate: the count's normalized place in
		/// frogCountToRate is inverted, so 0.25 becomes 0.75.
		/// </summary>
		public void SetFrogCount(int count) {
            this.currentSendRate = this.sendRate.GetValue(1 - this.frogCountToRate.GetValueNormalized(count));
		}

        private bool tokenReceivedSet;

        public byte selectedFrogAssetName;

        public string externalIpAddress;

        #region Assetbundle loading

        /// <summary>
        /// Non-null while a bundle download runs; other DownloadAssetBundle coroutines wait on it,
        /// so only one download is in flight.
        /// </summary>
        private WWW assetBundleDownloadRequest;
        /// <summary>
        /// Returns at once; onComplete runs later from the coroutine, after the bundle is stored in
        /// loadedAssetBundles.
        /// </summary>
        public void LoadAssetBundle(string bundle, System.Action onComplete, System.Action<float> onProgress = null, System.Action<string> onError = null) {
            StartCoroutine(DownloadAssetBundle(bundle, onProgress, onComplete, onError));
        }

        /// <summary>
        /// Coroutines run on the main thread, so no other load can start between the wait loop
        /// ending and the field being set; a second request for the same bundle waits, then returns
        /// through the cached branch.
        /// </summary>
        private IEnumerator DownloadAssetBundle(string bundle, System.Action<float> onProgress, System.Action onComplete, System.Action<string> onError) {
            // Wait until the caching system is ready
            while (!Caching.ready) yield return null;

            // Wait until another asset bundle is done loading
            while (this.assetBundleDownloadRequest != null) yield return null;

            // Don't download again if it already exists
            if (loadedAssetBundles.ContainsKey(bundle)) {
                // Invoke the on progress for percentage
                if (onProgress != null) onProgress(1);

                // Invoke on complete
                if (onComplete != null) onComplete();

                yield break;
            }

            // Start new request
            this.assetBundleDownloadRequest = WWW.LoadFromCacheOrDownload(GlobalSettings.cdnWin64 + bundle, GlobalSettings.assetBuild);

            // Loop until a request is completed
            while (!this.assetBundleDownloadRequest.isDone) {
                // Invoke progress
                if (onProgress != null) onProgress(this.assetBundleDownloadRequest.progress);

                // Wait until next frame
                yield return null;
            }

            // Wait until frame is done
            yield return this.assetBundleDownloadRequest;

            // Check if there were no errors while requesting the bundle
            if (!string.IsNullOrEmpty(this.assetBundleDownloadRequest.error)) {
                // Handle error (could not request asset bundle)
                Debug.LogError("DownloadAssetBundle ERROR: " + this.assetBundleDownloadRequest.error);

                // Invoke on error
                if (onError != null) onError(this.assetBundleDownloadRequest.error);

                // We're done here!
                this.assetBundleDownloadRequest.Dispose();
                // Cleared so waiting coroutines can proceed after a failed request.
                this.assetBundleDownloadRequest = null;
            } else {
                // Get the bundle from the request
                AssetBundle assetBundle = this.assetBundleDownloadRequest.assetBundle;

                // We're done here! Cleared before the callbacks, so a failing callback cannot hold up later downloads
                this.assetBundleDownloadRequest.Dispose();
                this.assetBundleDownloadRequest = null;

                // A request without error can still yield no bundle; that case is reported through
                // onError and nothing is cached.
                if (assetBundle != null) {
                    // Store the bundle so we can get assets from it later on
                    loadedAssetBundles[bundle] = assetBundle;

                    // Invoke on complete
                    if (onComplete != null) onComplete();
                } else {
                    // Handle error (could not retrieve the bundle asset)
                    Debug.LogError("DownloadAssetBundle ERROR: the request did not retrieve a bundle for " + bundle);

                    // Invoke on error
                    if (onError != null) onError("the request did not retrieve a bundle for " + bundle);
                }
            }
        }
        #endregion

        #region Asset loading
        /// <summary>
        /// Returns at once; onComplete later receives the asset cast to T.
        /// </summary>
        public void LoadAssetFromBundle<T>(string bundle, string asset, System.Action<T> onComplete, System.Action<float> onProgress = null, System.Action<string> onError = null) where T : UnityEngine.Object {
            StartCoroutine(DownloadAssetFromBundle<T>(bundle, asset, onComplete, onProgress, onError));
        }

        /// <summary>
        /// Held true from the cache check until a load's callback finishes, so assets load one at a
        /// time.
        /// </summary>
        private bool loadingAsset;

        private IEnumerator DownloadAssetFromBundle<T>(string bundle, string asset, System.Action<T> onComplete, System.Action<float> onProgress = null, System.Action<string> onError = null) where T : UnityEngine.Object {
            // Wait until another asset is done loading
            while (this.loadingAsset) yield return null;

            this.loadingAsset = true;

            // Check if we already loaded then asset
            if (this.loadedAssets.ContainsKey(bundle + "." + asset)) {
                // Cleared before the callbacks, so a failing cast or callback cannot hold up later loads
                this.loadingAsset = false;

                // Invoke on progress with complete percentage
                if (onProgress != null) onProgress(1);

                // Invoke on complete
                if (onComplete != null) onComplete((T)this.loadedAssets[bundle + "." + asset]);

                yield break;
            }

            // Load the asset bundle
            LoadAssetBundle(bundle, () => {
                // The cast to T and onComplete run inside the try, so a wrong type or an exception
                // from the caller's callback is also reported through onError.
                try {
                    UnityEngine.Object load = this.loadedAssetBundles[bundle].LoadAsset(asset);
                    
                    // Uses UnityEngine.Object's bool conversion, which is false for null and for
                    // destroyed objects.
                    if (!load) {
                        Debug.LogError("Could not find an asset called '" + asset + "' in the bundle '" + bundle + "'");

                        if (onError != null) onError("Could not find an asset called '" + asset + "' in the bundle '" + bundle + "'");
                    } else {
                        // Store and retrieve the different assets on our bucket and return it for use
                        this.loadedAssets[bundle + "." + asset] = load;

                        if (onComplete != null) onComplete((T)this.loadedAssets[bundle + "." + asset]);
                    }
                } catch(Exception ex) {
                    Debug.LogError("Could not find an asset called '" + asset + "' in the bundle '" + bundle + "': " + ex.Message);

                    if (onError != null) onError("Could not find an asset called '" + asset + "' in the bundle '" + bundle + "': " + ex.Message);

                }

                // Released after success or a caught failure; the error lambda below releases it
                // when the bundle itself fails to load.
                this.loadingAsset = false;
            }, onProgress, (err) => {
                this.loadingAsset = false;

                if (onError != null) onError(err);
            });
        }
        #endregion

        public string playerSession { get; private set; }
        /// <summary>
        /// Also saved in PlayerPrefs under player_session, so it persists between runs.
        /// </summary>
        public void SetPlayerSession(string playerSession) {
            this.playerSession = playerSession;
            PlayerPrefs.SetString("player_session", this.playerSession);
        }

        /// <summary>
        /// Sends the stored player session over the secure domain and replaces friendPlayerids with
        /// the int list found under data.
        /// </summary>
        public void FetchFriendIds() {
            Api.Get(new Request()
                .secure(true)
                .endpoint("/players/friends")
                .parameters(new Hashtable {
                    {"playerSession", playerSession}
                })
                .onSuccess((JsonData data) => {
                    this.friendPlayerids = JsonMapper.ToObject<List<int>>(data["data"].ToJson());
                })
            );
        }

        public void mapCameraDisable() {
            this.mapCamera.enabled = false;
        }

        public void mapCameraEnable() {
            // Sized from the world, e.g. 200 * 0.62 = 124; the viewport is reset before enabling
            // so the camera starts with the current screen width.
            this.mapCamera.orthographicSize = this.worldSize * .62f;
            this.mapCameraResetSize();
            this.mapCamera.enabled = true;
        }
        
        public void mapCameraResetSize() {
            // A square viewport in the bottom-right corner, since pixelRect starts at the bottom
            // left; a width of 1920 with 0.01 gives a 19.2-pixel square starting at x 1900.8.
            var size = Screen.width * this.mapCameraScreenToWidth;
            this.mapCamera.pixelRect = new Rect(Screen.width - size, 0, size, size);
        }

        /// <summary>
        /// Schedules on real time, unaffected by time scale; called at 10 s with 2.5 it runs on the
        /// first Update at or after 12.5 s. Needs Game.instance set.
        /// </summary>
        public static void Queue(Action action, float afterSeconds) {
            Game.instance.queuedEvents.Add(new QueuedEvent(action, Time.realtimeSinceStartup + afterSeconds));
        }

        public static void Quit() {
            Application.Quit();
        }

        #region Frog / Fly Pooling
        /// <summary>
        /// Reuses and reactivates the first pooled frog, or instantiates the prefab when the pool
        /// is empty.
        /// </summary>
        public FIO.Frogs.Components.Frog ConsumeFrog() {
            if (this.frogPool.Count > 0) {
                var frog = this.frogPool[0];
                this.frogPool.RemoveAt(0);
                frog.gameObject.SetActive(true);

                return frog;
            }

            return GameObject.Instantiate(this.frogPrefab).GetComponent<FIO.Frogs.Components.Frog>();
        }

        /// <summary>
        /// Same reuse rule as ConsumeFrog, for flies.
        /// </summary>
        public Fly ConsumeFly() {
            if (this.flyPool.Count > 0) {
                var fly = this.flyPool[0];
                this.flyPool.RemoveAt(0);
                fly.gameObject.SetActive(true);

                return fly;
            }

            return GameObject.Instantiate(this.flyPrefab).GetComponent<Fly>();
        }
        #endregion

        public int frogRevengeTimeout = 3600;
        public float frogUserInputTimeout = 10;
        public float frogCameraShakeMaxDistance = 20;
        public float frogCameraScreenSizeMult = 0.003f;
        public float frogJumpBodyMaxSize = 1.2f;
        public float frogJumpShadowMaxSize = 3f;
        public float frogFliesToSizeMult = 0.1f;
        public float frogPointsToCoinsMult = 0.1f;
        public MinMax frogFlySpawnAmount = new MinMax();
        public float frogSizeToFlySpawnSpread = 3;
        public float frogCollectionPointsAdd = 1;
        public float frogCollectionMultiplierAdd = 0.1f;
        public float frogKillSizeToMultiplierAdd = 1;
        public float frogRevengeSizeToMultiplierAdd = 10;
        public float frogMultiplierTimeout = 5;
        public float frogHeadCollectionMinAngle = 35;
        public float frogHeadCollisionMinAngle = 25;
        public float frogSizeSmallerThreshold = .2f;
        public float frogJumpCollisionThreshold = .2f;
        public float frogTakeOffToLandingSwitch= .4f;

        public int spawnFrogsPerFrame = 1;
        public int spawnFliesPerFrame = 2;

        #region Fly parameters
        public float flyLifeTime = 60;
        public MinMax flySize = new MinMax();
        public float flyMoveCorrectionSpeed = 10;

        public List<string> frogAssetNames;
        #endregion
        
        /// <summary>
        /// Filled by Queue and drained by Update once each event's time passes.
        /// </summary>
        private List<QueuedEvent> queuedEvents = new List<QueuedEvent>();

        #region Frogs vars
        /// <summary>
        /// Live frogs keyed by int id; Reset kills every entry and clears it.
        /// </summary>
        public Dictionary<int, Frogs.Components.Frog> frogCollection = new Dictionary<int, Frogs.Components.Frog>();
        public List<Frogs.Components.Frog> frogPool = new List<Frogs.Components.Frog>();

        public List<int> frogKilledCollection = new List<int>();
        /// <summary>
        /// Paired with the opposite map below; Reset clears both together.
        /// </summary>
        public Dictionary<int, int> frogIdToPlayerId = new Dictionary<int, int>();
        public Dictionary<int, int> playerIdToFrogId = new Dictionary<int, int>();
        #endregion

        #region Fly vars
        public Dictionary<int, Flies.Components.Fly> flyCollection = new Dictionary<int, Flies.Components.Fly>();
        public List<Flies.Components.Fly> flyPool = new List<Flies.Components.Fly>();

        public List<int> flyKilledCollection = new List<int>();

        public GameObject frogDeathPrefab;

        public GameObject flyPrefab;
        public UnityEngine.Color[] flyColors;
        #endregion

        // Specific variables
        public bool debugServer = true;

        public int liveRankingMaxDisplay = 10;
        public float liveRankingUpdateInterval = 1;

        public string platform = "test";

        // Resource usage
        public int frogsMaxGetRoomDataBulk = 50;
        public int fliesMaxGetRoomDataBulk = 200;

        public Player player = new Player();

        public float worldSize = 200;

        /// <summary>
        /// Must run before any component reads Game.instance; SetFrogCount(0) gives currentSendRate
        /// a value before any frog is counted.
        /// </summary>
        void Awake() {
            instance = this;

            Api.SetSecureDomain("https://api.example");
            Api.SetUnsecureDomain("http://api.example");

            this.SetFrogCount(0);
        }

        /// <summary>
        /// Iterates copies so the loops stay valid if OnKill changes the collections, then clears
        /// registries and id maps and deactivates every pooled object.
        /// </summary>
        public void Reset() {
            foreach(KeyValuePair<int, Frogs.Components.Frog> row in new Dictionary<int, Frogs.Components.Frog>(this.frogCollection)) {
                row.Value.OnKill();
            }

            this.frogCollection.Clear();

            foreach (KeyValuePair<int, Flies.Components.Fly> row in new Dictionary<int, Flies.Components.Fly>(this.flyCollection)) {
                row.Value.OnKill();
            }

            this.flyCollection.Clear();

            this.frogKilledCollection.Clear();
            this.flyKilledCollection.Clear();

            this.frogIdToPlayerId.Clear();
            this.playerIdToFrogId.Clear();

            foreach (var row in this.frogPool) {
                row.gameObject.SetActive(false);
            }

            foreach (var row in this.flyPool) {
                row.gameObject.SetActive(false);
            }
        }

        public float currentFrogSizeNormalized { get; private set; }
        public void SetCurrentFrogSizeNormalized(float sizeNormalized) {
            // Rescales flies only when the value changes, so repeated calls with the same size do
            // no work.
            if (sizeNormalized != this.currentFrogSizeNormalized) {
                this.currentFrogSizeNormalized = sizeNormalized;

                Vector3 flyScale = Vector3.one * this.flySize.GetValue(this.currentFrogSizeNormalized);

                foreach (KeyValuePair<int, Flies.Components.Fly> row in this.flyCollection) {
                    row.Value.transform.localScale = flyScale;
                }
            }
        }

        void Start() {
            
        }
                
        // Update is called once per frame
        void Update() {
            if (this.bgAudioSource != null) {
                // Moves volume by 0.1 per second, e.g. from 0 to 0.5 in 5 seconds.
                this.bgAudioSource.volume = Mathf.MoveTowards(this.bgAudioSource.volume, this.bgAudioSourceVolume, Time.deltaTime * .1f);
            }

            // Expired keys are gathered first and removed after the loop, because a Dictionary
            // cannot change while being enumerated.
            this.toRemove.Clear();
            foreach (KeyValuePair<int, Revenge> row in this.revengeList) {
                row.Value.timeleft -= Time.deltaTime;

                if (row.Value.timeleft <= 0) {
                    this.toRemove.Add(row.Key);
                }
            }

            foreach (int pid in this.toRemove) {
                this.revengeList.Remove(pid);
            }

            // Time to play some server events.
            if (this.queuedEvents.Count > 0){
                // ToList iterates a snapshot, so removing fired events inside the loop is allowed;
                // events not yet due stay for a later frame.
                this.queuedEvents.ToList().ForEach ((qe) => {
                    if (Time.realtimeSinceStartup >= qe.time){
                        if (qe.action != null) qe.action.Invoke();
                        this.queuedEvents.Remove(qe);
                    }
                });
            }
        }

        /// <summary>
        /// Reused each frame by Update instead of allocating a new list.
        /// </summary>
        private List<int> toRemove = new List<int>();

        /// <summary>
        /// Stores the address from data in externalIpAddress; onSuccess takes no argument, so
        /// callers read the field once it fires.
        /// </summary>
        public void fetchExternalIpAddress(System.Action onSuccess, System.Action<string> onError = null) {
            Api.Get(new Request()
                .secure(false)
                .endpoint("/general/get_ip_address?nocache=true")
                .onSuccess((JsonData data) => {
                    this.externalIpAddress = (string)data["data"];

                    if (onSuccess != null) {
                        onSuccess();
                    }
                })
                .onError((string error) => {
                    // Something went wrong while fetching the ip address
                    Debug.LogErrorFormat("Could not get ip address: {0}", error);

                    // Invoke on error action
                    if (onError != null) {
                        onError(error);
                    }
                })
            );
        }

        /// <summary>
        /// Sends the address as a parameter and hands the parsed GeoData to onSuccess; errors are
        /// logged and forwarded to onError.
        /// </summary>
        public void getGeoData(string ipAddress, System.Action<GeoData> onSuccess, System.Action<string> onError = null) {
            Api.Get(new Request()
                .secure(false)
                .endpoint("/general/get_geo_data?nocache=true")
                .parameters(new Hashtable {
                    {"ipAddress", ipAddress}
                })
                .onSuccess((JsonData data) => {
                    // Parse geo data
                    var geoData = JsonMapper.ToObject<GeoData>(data["data"].ToJson());

                    // Invoke onsuccess
                    if (onSuccess != null) {
                        onSuccess(geoData);
                    }
                })
                .onError((string error) => {
                    // Something went wrong while fetching the geo data
                    Debug.LogErrorFormat("Could not get geo data: {0}", error);

                    // Invoke on error action
                    if (onError != null) {
                        onError(error);
                    }
                })
            );
        }
        #endregion
    }
}
