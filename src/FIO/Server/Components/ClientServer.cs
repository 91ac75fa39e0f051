using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sybelor;
using Sybelor.Internals;
using Sellerel;
using LitJson;
using FIO.Commons.Components;
using FIO.Commons.Models;
using FIO.Server.Helpers;

namespace FIO.Server.Components
{

	/**
		*  ClientServer runs on the client (how you play).
		*
		*  On start it checks the game version, downloads the frogs asset bundle and pre-loads
		*  its assets into memory, fetches country and continent data and authenticates the
		*  stored player session. It then connects to the best SubServer, reconnecting
		*  automatically and disconnecting while the application is paused or unfocused.
	**/
	public class ClientServer : MonoBehaviour
	{

		/**
			*  Singleton instance of ClientServer
		**/
		public static ClientServer instance { get; private set; }
		public Game game;
		public UIManager ui;
		public GameObject ground;
		public GameObject wall;
		public Client subServerClient; // this client connects to SubServer
		public bool finishedPreparing;
		public Dictionary<int, Country> countries = new Dictionary<int, Country>();
		public Dictionary<int, Continent> continents = new Dictionary<int, Continent>();

		/// <summary>
		/// Starts true so that the first pause or unfocus triggers UnsetGame.
		/// </summary>
		private bool gameSet = true;
		private int totalAssetsLoaded = 0;
		/// <summary>
		/// -1 marks that the preload total has not been read yet. Start_PreLoadAssets sets it once,
		/// on its first call.
		/// </summary>
		private int totalAssetsToLoad = -1;
		private string bestSubServerIp = string.Empty;
		private float nextGetLeaderboardPosition = 0f;

		/**
			*  Singleton initialisation
		**/
		private void Awake()
		{
			instance = this;
			// Audio starts muted.
			AudioListener.volume = 0f;
		}

		/**
			*  Load best SubServer in the background, automatically retrying on failure.
		**/
		public void SetUpAutoConnection()
		{
			// SubServer port for are only one allowed at a time - could possibly have multiple instances
			// with one SubServer per instance, where this would depend on the instance we're connecting to
			int subServerPort = GlobalSettings.subServerClientPort_Udp;

			// start auto connection
			subServerClient.AutoConnect(
				bestSubServerIp,
				subServerPort,
				() => {
					UIManager.instance.Connecting_Open();
					Game.instance.Reset();
				},
				() => {
					UIManager.instance.Connecting_Close();
					Game.instance.Reset();

					// if no menu is showing then open the lobby, otherwise reset the game token of a prepared session
					if (UIManager.instance.lobby.GetAlpha() <= 0.1f &&
						UIManager.instance.preparation.GetAlpha() <= 0.1f &&
						UIManager.instance.signIn.GetAlpha() <= 0.1f)
					{
						UIManager.instance.Lobby_Open_Initial();
					}
					else if (finishedPreparing && Game.instance.playerSession != null && Game.instance.playerSession.Length > 0)
					{
						UIManager.instance.Lobby_ResetGameToken();
					}
					// Room data is requested after every successful connect, including reconnects.
					subServerClient.PrepareAndSendOperationRequest(OperationCode.getRoomData, Channel.reliable);
				},
				10,
				(string error) => {
					UIManager.instance.Connecting_Close();
					UIManager.instance.Dialog_Open("Unable to connect...", "Oops! It looks like you are unable to connect to the game server at this moment in time. This may mean that the server is down for maintenance while we are applying updates/changes, in which case please try again shortly.\n\nIf you continue to see this message, please contact us at support@frogstudio.example.", () => {
						Game.Quit();
					}, "Quit");
				}
			);
		}

		/// <summary>
		/// Losing focus disconnects and regaining it reconnects. gameSet keeps focus and pause
		/// events from doing this twice.
		/// </summary>
		private void OnApplicationFocus(bool focus)
		{
			Debug.LogFormat("application focus state has changed to {0}", focus);
			if (focus && !gameSet)
			{
				SetUpGame();
			}
			else if (!focus && gameSet)
			{
				UnsetGame();
			}
		}

		private void OnApplicationPause(bool pause)
		{
			Debug.LogFormat("application pause state has changed to {0}", pause);
			if (pause && gameSet)
			{
				UnsetGame();
			}
			else if (!pause && !gameSet)
			{
				SetUpGame();
			}
		}

		/**
			*  Set up game for play, connect to SubServer
		**/
		public void SetUpGame()
		{
			// Guard against a second setup. If preparation has not finished, the initial sequence
			// connects once it is done.
			if (gameSet)
			{
				return;
			}
			gameSet = true;

			if (finishedPreparing)
			{
				ConnectToBestSubServer((string error) => {
					Debug.LogErrorFormat("Failed to connect to best sub server: {0}", error);
					UIManager.instance.Dialog_Open("Connection failed...", "Failed to connect to server: " + error + ". Please restart the game and try again.", () => {
						Game.Quit();
					}, "Exit");
				});
			}
		}

		/**
			*  Unset game upon pause, disconnect from SubServer
		**/
		public void UnsetGame()
		{
			if (!gameSet)
			{
				return;
			}
			gameSet = false;

			// reset game
			Game.instance.Reset();

			// No disconnect is attempted before preparation, since no connection has been made
			// yet.
			if (finishedPreparing)
			{
				// disconnect from SubServer
				subServerClient.Disconnect(() => {
					Game.instance.Reset();
				});
			}
		}

		/**
			*  Start is called before the first frame update
		**/
		private void Start()
		{
			Application.targetFrameRate = -1;

			subServerClient.SetClientPeerHandlerType<PeerHandlers.Client.LocalSub>();

			// mobile optimisation - don't use map
			game.mapCameraDisable();
			game.mapCameraResetSize();

			// set ground/wall prefabs to world size
			Vector3 newScale = Vector3.one * game.worldSize * 0.12f; // texture sizes of ground is 12% world size
			newScale.z = 1f;
			ground.transform.localScale = newScale;

			newScale = Vector3.one * game.worldSize * 0.26f; // texture sizes of wall is 26% world size
			newScale.z = 1f;
			wall.transform.localScale = newScale;

			// on error pertains to connecting to sub server
			System.Action<string> onError = (string error) => {
				ui.Dialog_Open("Oops! Something went wrong...", error, () => {
					Game.Quit();
				}, "Exit");
			};

			ui.splashLoadingText.text = "Checking version...";
			// The steps run strictly in order: version, bundle download, asset preload, countries,
			// continents, then session. Each step starts only from the previous step's success
			// callback.
			Start_VersionCheck(() => {

				ui.splashLoadingText.text = "Downloading assets...";
				Start_DownloadBundles(() => {

					ui.splashLoadingText.text = "Pre-loading assets...";
					Start_PreLoadAssets(() => {

						ui.splashLoadingText.text = "Preparing game... 0%";

						Api.Get(
							new Request()
								.secure(false)
								.endpoint("/countries")
								.onError((string error) => {
									ui.Dialog_Open("Error", "Unable to fetch country data (" + error + "). Please restart the game and try again.", () => {
										Game.Quit();
									}, "Exit");
								})
								.onSuccess((JsonData data) => {
									List<Country> countryData = JsonMapper.ToObject<List<Country>>(data["data"].ToJson());
									foreach (Country country in countryData)
									{
										// Dictionary.Add throws on a duplicate id, which would
										// stop preparation here.
										countries.Add(country.id, country);
									}

									ui.splashLoadingText.text = "Preparing game... 33%";

									// get continent data
									Api.Get(
										new Request()
											.secure(false)
											.endpoint("/continents")
											.onError((string error) => {
												ui.Dialog_Open("Error", "Unable to fetch continent data (" + error + "). Please restart the game and try again.", () => {
													Game.Quit();
												}, "Exit");
											})
											.onSuccess((JsonData continentJson) => {
												List<Continent> continentData = JsonMapper.ToObject<List<Continent>>(continentJson["data"].ToJson());
												foreach (Continent continent in continentData)
												{
													continents.Add(continent.id, continent);
												}

												ui.splashLoadingText.text = "Preparing game... 66%";

												// PLAYER SESSION ON DEVICE
												if (!string.IsNullOrEmpty(PlayerPrefs.GetString("player_session")))
												{
													// attempt to authenticate the player session
													Api.Post(
														new Request()
															.secure(true)
															.endpoint("/players/authenticate_new")
															.parameters(new System.Collections.Hashtable {
																{ "playerSession", PlayerPrefs.GetString("player_session") },
																{ "platform", Game.instance.platform}
															})
															.onComplete(() => {
																finishedPreparing = true;
																if (gameSet)
																{
																	ConnectToBestSubServer(onError);
																}
															})
															.onError((string err) => {
																// couldn't authenticate - go to log in page
																ui.Splash_Close();
																// On failure the sign in UI is shown, but the
																// connection still proceeds through onComplete.
																ui.Preparation_Open();
															})
															.onSuccess((JsonData authJson) => {
																// authenticated successfully - load player session
																ui.splashLoadingText.text = "Preparing game... 100%";
																game.SetPlayerSession((string)authJson["playerSession"]);
																ui.Splash_Close();
																game.FetchFriendIds();
																game.SetCurrentGameCount(float.Parse(authJson["gameCount"].ToString()));
															})
													);
												}
												// NO PLAYER SESSION - open preparation UI for sign in/sign up
												else
												{
													ui.Splash_Close();
													ui.Preparation_Open();
													finishedPreparing = true;
													if (gameSet)
													{
														ConnectToBestSubServer(onError);
													}
												}

											})
										);
									})
								);
					},
					onError,
					(float prog) => {
						// nothing
					});
				},
				onError,
				(float prog) => {
					ui.splashLoadingText.text = "Downloading assets... " + (Mathf.Round(prog * 100f)) + "%";
				});
			},
			onError
			);
		}

		/**
			*  Starts and supervises the version check step of the opening splash sequence.
			*
			*  	onSuccess : System.Action : callback of what to do on version check success
		**/
		private void Start_VersionCheck(System.Action onSuccess, System.Action<string> onError)
		{
			Api.Get(
				new Request()
					.endpoint("/general/get_version")
					.onError(onError)
					.onSuccess((JsonData data) => {
						// The game proceeds only when the server reports exactly codeBuild. Any
						// other value blocks play behind the update modal.
						if (int.Parse(data["data"].ToString()) == GlobalSettings.codeBuild)
						{
							onSuccess();
						}
						else
						{
							ui.Modal_Open("Oops! Something went wrong...", "Your game version is out of date. Please update it via the app store.", () => {
								// do nothing
							}, () => {
								Game.Quit();
							}, "Go To App Store", "Exit Game");
						}
					})
			);
		}

		/**
			*  Starts and supervises the downloading of the frogs bundle.
			*
			*  	onSuccess : System.Action : callback of what to do on bundle download completion
		**/
		private void Start_DownloadBundles(System.Action onSuccess, System.Action<string> onError, System.Action<float> onProgress)
		{
			game.LoadAssetBundle("frogs", onSuccess, onProgress, onError);
		}

		/**
			*  Starts and supervises the pre-loading of bundle assets which were just downloaded.
			*
			*  	onSuccess : System.Action : callback of what to do on pre-loading completion
		**/
		private void Start_PreLoadAssets(System.Action onSuccess, System.Action<string> onError, System.Action<float> onProgress)
		{
			// Runs only on the first call. Later recursive calls reuse the counters.
			if (totalAssetsToLoad < 0)
			{
				totalAssetsToLoad = game.frogAssetNames.Count;
				onProgress(0f);
			}

			// frogs bundle
			game.LoadAssetFromBundle<UnityEngine.Object>(
				"frogs",
				game.frogAssetNames[totalAssetsLoaded],
				(UnityEngine.Object o) => {
					totalAssetsLoaded++;
					onProgress((float)totalAssetsLoaded / totalAssetsToLoad);
					if (totalAssetsLoaded < totalAssetsToLoad)
					{
						// From here on, an error on any later asset ends preloading as a success
						// with the assets loaded so far.
						Start_PreLoadAssets(onSuccess, (string error) => {
							onSuccess();
						}, onProgress);
					}
					else
					{
						onSuccess();
					}
				},
				null,
				(string error) => {
					// A load error is treated as completion, so a missing asset never blocks start
					// up.
					onSuccess();
				}
			);
		}

		private void Start_Preparation(System.Action onSuccess, System.Action<string> onError)
		{
		}

		/**
			*  Update is called once per frame
		**/
		private void Update()
		{

		}

		public void ConnectToBestSubServer(System.Action<string> onError = null)
		{
			// The external IP is fetched first because it is compared with the server IP below.
			if (Game.instance.externalIpAddress.Length > 0)
			{
				connectToBestSubServerOnFetchIp(onError);
			}
			else
			{
				Game.instance.fetchExternalIpAddress(() => {
					connectToBestSubServerOnFetchIp(onError);
				}, onError);
			}
		}
		private void connectToBestSubServerOnFetchIp(System.Action<string> onError = null)
		{
			// its set already
			if (bestSubServerIp.Length > 0)
			{
				connectToBestSubServerOnReady();
			}
			// otherwise, fetch it
			else
			{
				Api.Get(
					new Request()
						.endpoint("/general/get_best_sub_server")
						.onError(onError)
						.onSuccess((JsonData data) => {
							if (data["data"] != null)
							{
								bestSubServerIp = data["data"]["ipAddress"].ToString();

								// mobile optimisation: change to localhost on device if ip is same
								if (bestSubServerIp == Game.instance.externalIpAddress)
								{
									// When the device shares the server's public IP, it connects
									// over loopback instead.
									bestSubServerIp = "127.0.0.1";
								}

								connectToBestSubServerOnReady();
							}
							else
							{
								// no subserver to play on
								bestSubServerIp = string.Empty;

								if (onError != null)
								{
									onError("Failed to find a server to play on. Please restart the game and try again.");
								}
								
								Debug.LogError("Failed to find a server to play on");
							}
						})
				);
			}
		}

		private void connectToBestSubServerOnReady()
		{
			SetUpAutoConnection();
		}

	}

}
