/*
 * Runs the client's screens around a web API and a sub-server connection. Sign-up and sign-in both
 * post to the API and, on success, store the player session and open the lobby. The lobby reloads
 * its data each time it opens. Each load stores the game token from the reply and forwards it over
 * the sub-server client when that client is connected. Picking a frog sends a spawn request over
 * the same connection, and during play the score, multiplier, combo, ranking and emoticon methods
 * update the HUD. Panels are Fader components shown with FadeIn and hidden with FadeOut, and
 * failures surface as timed top messages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sybelor;
using Sybelor.Internals;
using Sellerel;
using LitJson;
using FIO.Commons.Models;
using FIO.Server.Components;
using FIO.UI.Components;
using FIO.UI.Components.Players;
using FIO.UI.Enums;

namespace FIO.Commons.Components
{
    /// <summary>
    /// The client's menus and HUD.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Each Awake of a UIManager overwrites this, so the last one to wake is the one other code
        /// reaches.
        /// </summary>
        public static UIManager instance;

        public Text splashLoadingText;
        public Fader lobby;
        public Fader preparation;
        public Fader signIn;
        public Fader emoticonMenuButton;
        public Transform worldCanvas;

        public GameObject loaderPrefab;
        public GameObject nothingToDisplayPrefab;
        public GameObject playersLeaderboardFillerPrefab;
        public GameObject playersLeaderboardDataEntryPrefab;
        public GameObject playersGameListFiller;
        public GameObject playersGameListEntryPrefab;
        public GameObject emoticon;
        public Sprite[] emoticonSprites;
        public string[] emoticonTexts;
        public Color revengeMessageColor = Color.red;
        /// <summary>
        /// Every live entry built by Emoticons_AddLiveEntry is appended here, in the order the
        /// entries arrive.
        /// </summary>
        public List<GameObject> loadedEmoticons = new List<GameObject>();

        public bool displayFrogNames;
        /// <summary>
        /// False from the moment Lobby_Load stores a token until the sub-server answers
        /// setGameToken; if the client was not connected at load time, it stays false.
        /// </summary>
        public bool gameTokenSet;
        /// <summary>
        /// The token from the latest lobby data, which is the whole string written in the
        /// setGameToken request.
        /// </summary>
        public string lobbyGameToken;

        #region Panels, texts and prefabs wired in the scene
        public Fader splash;
        public Fader connecting;
        public Fader fullPageLoader;

        public Fader dialog;
        public Text dialogTitle;
        public Text dialogMessage;
        public Button dialogButton;
        public Text dialogButtonText;

        public Fader modal;
        public Text modalTitle;
        public Text modalMessage;
        public Button modalYes;
        public Text modalYesText;
        public Button modalNo;
        public Text modalNoText;

        public Transform topMessages;
        public GameObject topMessagePrefab;

        public AudioSource audioSource;
        public AudioClip clickClip;

        public InputField preparationPlayername;
        public InputField signInUsername;
        public InputField signInPassword;

        public Text lobbyPlayer;
        public Transform lobbyFrogs;
        public GameObject lobbyFrogPrefab;
        public Text lobbyQuests;
        public Text lobbyRewards;
        public Text lobbySummaryTopLine;
        public Text lobbySummaryKiller;
        public Text lobbySummaryToday;
        public Text lobbySummaryAllTime;
        public Text lobbySummaryCoins;
        /// <summary>
        /// Sent as the bool that follows the frog asset byte in every spawn request from
        /// Lobby_PlayFrog.
        /// </summary>
        public bool autoRotate = true;

        public Fader scorePanel;
        public Text scoreText;
        public FloatingMessageQueue scoreMessages;
        public Fader multiplierPanel;
        public Text multiplierText;
        public Image multiplierLifetime;
        public FloatingMessageQueue multiplierMessages;
        public FloatingMessageQueue centralMessages;

        public Fader liveRanking;
        public Text liveRankingPosition;
        public Transform liveRankingData;
        public GameObject liveRankingEntryPrefab;

        public Fader emoticonMenu;
        public Transform emoticonLiveEntries;
        public GameObject emoticonLiveEntryPrefab;

        public Fader playerProfile;
        public Text playerProfileName;
        public Text playerProfileRanks;
        public Text playerProfileStats;
        public Transform playerProfileFrogs;
        public GameObject frogListEntryPrefab;
        public GameList playerProfileGameList;
        public Fader gameDetail;
        public Text gameDetailText;
        public PlayersBreadcrumb breadcrumbPlayers;
        public PlayersBreadcrumb breadcrumbProfile;
        public PlayersBreadcrumb breadcrumbGame;

        public Fader purchaseFriendSearch;
        public InputField purchaseFriendSearchPlayername;
        public Transform purchaseFriendSearchResults;
        public GameObject friendSearchEntryPrefab;
        public Fader store;
        public Text storeTarget;
        /// <summary>
        /// PurchaseFriendSearch_Continue sets both store fields together when a friend is chosen.
        /// </summary>
        public StorePurchaseType storePurchaseType;
        public int storePurchasePlayerId;
        #endregion

        /// <summary>
        /// Kill and catch counters count up while each follows the last within comboTimeout
        /// seconds; every flyComboMilestone-th catch in a row is a milestone.
        /// </summary>
        private const float comboTimeout = 3f;
        private const int flyComboMilestone = 10;
        private int frogKillCombo;
        /// <summary>
        /// A deadline in Time.realtimeSinceStartup seconds; a kill that comes after it restarts the
        /// count at one.
        /// </summary>
        private float frogKillComboEnd;
        private int flyCollectionCombo;
        private float flyCollectionComboEnd;
        /// <summary>
        /// LiveRanking_OpenOnLoad sets this flag and the next LiveRanking_LoadData consumes it, so
        /// the panel fades in only once it holds rows. LiveRanking_Close clears it, so a ranking
        /// event that arrives later does not reopen the panel.
        /// </summary>
        private bool liveRankingOpenOnLoad;

        void Awake() {
            instance = this;
        }

        /// <summary>
        /// With a frogMultiplierTimeout of 4 seconds, each frame removes deltaTime/4 from the fill.
        /// A full bar (Multiplier_ResetLifetime sets 1) therefore reaches 0 after 4 seconds of
        /// frames, and MoveTowards stops at 0 rather than going negative.
        /// </summary>
        void Update() {
            // The multiplier bar empties over the time the server keeps a multiplier.
            multiplierLifetime.fillAmount = Mathf.MoveTowards(multiplierLifetime.fillAmount, 0, Time.deltaTime / Game.instance.frogMultiplierTimeout);
        }

        #region Splash, dialogs, messages
        public void Splash_Close() {
            splash.FadeOut();
        }

        public void Connecting_Open() {
            connecting.FadeIn();
        }

        public void Connecting_Close() {
            connecting.FadeOut();
        }

        public void FullPageLoader_Close() {
            fullPageLoader.FadeOut();
        }

        /// <summary>
        /// The dialog has a single button; onClose may be null, and then the button only closes the
        /// dialog.
        /// </summary>
        public void Dialog_Open(string title, string message, System.Action onClose, string buttonText) {
            dialogTitle.text = title;
            dialogMessage.text = message;
            dialogButtonText.text = buttonText;
            Panel_SetButton(dialogButton, dialog, onClose);
            dialog.FadeIn();
        }

        /// <summary>
        /// Each button closes the modal and runs its own action; either action may be null, as
        /// Lobby_BuyFrog passes for Cancel.
        /// </summary>
        public void Modal_Open(string title, string message, System.Action onYes, System.Action onNo, string yesText, string noText) {
            modalTitle.text = title;
            modalMessage.text = message;
            modalYesText.text = yesText;
            modalNoText.text = noText;
            Panel_SetButton(modalYes, modal, onYes);
            Panel_SetButton(modalNo, modal, onNo);
            modal.FadeIn();
        }

        /**
            *  The button closes its panel, then calls the action, if any.
        **/
        private void Panel_SetButton(Button button, Fader panel, System.Action action) {
            // Removes the listeners that earlier calls added from script. A reused dialog or modal
            // button then runs only the action of the latest call, not every action it was ever
            // given.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => {
                Audio_Click();
                // The panel fades out before the action runs, so an action that opens the same
                // panel again ends with its FadeIn.
                panel.FadeOut();
                if (action != null) action();
            });
        }

        /// <summary>
        /// Each call instantiates a new Message under topMessages, so several errors stack up;
        /// seconds becomes that Message's lifeTime. Every caller here passes 5.
        /// </summary>
        public void TopMessage_Error(string message, float seconds) {
            Message topMessage = Instantiate(topMessagePrefab, topMessages).GetComponent<Message>();
            topMessage.text.text = message;
            topMessage.lifeTime = seconds;
        }

        public void Audio_Click() {
            // PlayOneShot lets quick clicks overlap instead of cutting each other off.
            audioSource.PlayOneShot(clickClip);
        }
        #endregion

        #region Sign up, sign in
        public void Preparation_Open() {
            preparation.FadeIn();
        }

        public void Preparation_Close() {
            preparation.FadeOut();
        }

        /**
            *  Sign up: creates a player with the name typed in the preparation panel.
        **/
        public void Preparation_SignUp() {
            // Trimming drops surrounding spaces, so a name of only spaces counts as empty and the
            // API receives the trimmed name.
            string playername = preparationPlayername.text.Trim();
            if (playername.Length == 0) {
                TopMessage_Error("Please enter a player name.", 5);
                return;
            }

            // Sign-up and sign-in share Preparation_OnPlayerSession, so both replies must carry a
            // playerSession string.
            Api.Post(new Request()
                .secure(true)
                .endpoint("/players/create")
                .parameters(new Hashtable {
                    { "playername", playername }
                })
                .onError((string error) => {
                    TopMessage_Error(error, 5);
                })
                .onSuccess(Preparation_OnPlayerSession)
            );
        }

        /**
            *  Sign in: logs in with the username and password typed in the sign in panel.
        **/
        public void SignIn_Submit() {
            // These fields are checked untrimmed, so a value of spaces passes the check and is
            // sent as typed.
            if (signInUsername.text.Length == 0 || signInPassword.text.Length == 0) {
                TopMessage_Error("Please enter your username and password.", 5);
                return;
            }

            Api.Post(new Request()
                .secure(true)
                .endpoint("/players/login")
                .parameters(new Hashtable {
                    { "username", signInUsername.text },
                    { "password", signInPassword.text }
                })
                .onError((string error) => {
                    TopMessage_Error(error, 5);
                })
                .onSuccess(Preparation_OnPlayerSession)
            );
        }

        /// <summary>
        /// The session is stored before Lobby_Open_Initial runs because Lobby_Load sends
        /// Game.instance.playerSession. Both entry panels fade out, whichever one was open.
        /// </summary>
        private void Preparation_OnPlayerSession(JsonData data) {
            Game.instance.SetPlayerSession((string)data["playerSession"]);
            Game.instance.FetchFriendIds();
            preparation.FadeOut();
            signIn.FadeOut();
            Lobby_Open_Initial();
        }
        #endregion

        #region Lobby
        /// <summary>
        /// Rebuilds the whole lobby from fresh data on every call; it runs after sign-in, after a
        /// frog purchase and at the end of a game.
        /// </summary>
        public void Lobby_Open_Initial() {
            Lobby_Load((LobbyData lobbyData) => {
                // The {0:n0} format adds group separators and drops decimals, so 12345 coins read
                // "12,345" under an English culture.
                lobbyPlayer.text = lobbyData.player.playername + ": " + string.Format("{0:n0}", lobbyData.player.coins) + " coins";

                // Destroy takes effect at the end of the frame, so removing cards while iterating
                // the transform is allowed; old and new cards exist side by side for that frame.
                foreach (Transform card in lobbyFrogs) {
                    Destroy(card.gameObject);
                }
                foreach (Models.Frog frog in lobbyData.frogs) {
                    GameObject go = Instantiate(lobbyFrogPrefab, lobbyFrogs);
                    go.name = frog.gameAssetName;

                    UI.Components.Frog card = go.GetComponent<UI.Components.Frog>();
                    card.frogId = frog.id;
                    // The card stores the asset as its position in Game.instance.frogAssetNames,
                    // which is the byte form that Lobby_PlayFrog sends.
                    card.frogAssetName = (byte)Game.instance.frogAssetNames.IndexOf(frog.gameAssetName);
                    card.frogName = frog.name;
                    card.coins = frog.coins;
                    // The one loaded thumbnail serves both as the shown image and as frogBuyImage.
                    card.frogImage.sprite = card.frogBuyImage = Resources.Load<Sprite>(frog.gameThumbnailResource);
                    // Claimed takes priority over limited: a claimed limited frog is playable. An
                    // unclaimed limited frog is limited, and any other frog is buyable.
                    card.state = frog.claimed ? FrogState.playable : (frog.limited ? FrogState.limited : FrogState.buyable);
                }

                string lines = string.Empty;
                foreach (Quest quest in lobbyData.quests) {
                    lines += quest.description + ": " + string.Format("{0:n0}", quest.playerValue) + "/" + string.Format("{0:n0}", quest.value) + (quest.rewarded ? " (done)" : string.Empty) + "\n";
                }
                // questsTimeLeft is read as seconds. With integer division, 5430 gives "1h 30m",
                // the minutes being what is left after the whole hours.
                lobbyQuests.text = lines + "New quests in " + (lobbyData.questsTimeLeft / 3600) + "h " + (lobbyData.questsTimeLeft / 60 % 60) + "m";

                lines = string.Empty;
                foreach (PlayerReward reward in lobbyData.rewards) {
                    lines += reward.topline + " " + reward.bottomline + "\n";
                }
                // One line per reward, with its top line and bottom line joined by a space.
                lobbyRewards.text = lines;

                lobby.FadeIn();
            });
        }

        /// <summary>
        /// Fetches a new token and player without touching the lobby's texts or cards, since no
        /// onLoad is given.
        /// </summary>
        public void Lobby_ResetGameToken() {
            Lobby_Load(null);
        }

        /**
            *  Fetches the lobby data with a fresh game token, which is sent to the SubServer when
            *  connected, then hands the data to onLoad.
        **/
        private void Lobby_Load(System.Action<LobbyData> onLoad) {
            Api.Get(new Request()
                .secure(true)
                .endpoint("/players/get_lobby_data")
                .parameters(new Hashtable {
                    { "playerSession", Game.instance.playerSession }
                })
                .onError((string error) => {
                    TopMessage_Error("Unable to load the lobby: " + error, 5);
                })
                .onSuccess((JsonData data) => {
                    // The data node is written back to JSON text and then mapped onto LobbyData,
                    // so its field names must match the model's.
                    LobbyData lobbyData = JsonMapper.ToObject<LobbyData>(data["data"].ToJson());
                    Game.instance.player = lobbyData.player;
                    lobbyGameToken = lobbyData.gameToken;
                    // Reset before any send, so a token refresh reads as unconfirmed until the
                    // sub-server answers.
                    gameTokenSet = false;

                    Client client = ClientServer.instance.subServerClient;
                    if (client.isConnected) {
                        // The success callback ignores the reader; receiving an answer is itself
                        // the acknowledgement.
                        client.PrepareOperationRequest(OperationCode.setGameToken, (Reader reader) => {
                            gameTokenSet = true;
                        }, (string error) => {
                            TopMessage_Error(error, 5);
                        }).WriteString(lobbyGameToken);
                        client.SendOperationRequest(Channel.reliable);
                    }

                    // onLoad runs right away, without waiting for the token acknowledgement, and
                    // it also runs when no connection existed.
                    if (onLoad != null) onLoad(lobbyData);
                })
            );
        }

        /// <summary>
        /// Refuses to start while the sub-server client is down; the asset byte is the frog's index
        /// in frogAssetNames.
        /// </summary>
        public void Lobby_PlayFrog(byte assetName) {
            Client client = ClientServer.instance.subServerClient;
            if (!client.isConnected) {
                TopMessage_Error("Not connected to the game server, please wait...", 5);
                return;
            }

            Game.instance.selectedFrogAssetName = assetName;
            // The full page loader covers the screen while the spawn is pending; here only the
            // error callback closes it.
            fullPageLoader.FadeIn();

            Writer writer = client.PrepareOperationRequest(OperationCode.playerFrogSpawn_NEW, null, (string error) => {
                FullPageLoader_Close();
                TopMessage_Error(error, 5);
            });
            // The request carries the asset byte and then the auto-rotate bool, so this write
            // order is part of the request format.
            writer.WriteByte(assetName);
            writer.WriteBool(autoRotate);
            client.SendOperationRequest(Channel.reliable);
        }

        public void Lobby_BuyFrog(int frogId, string frogName, int coins, Sprite sprite) {
            // The balance shown comes from Game.instance.player as set by the last Lobby_Load. The
            // purchase request runs only on Buy; Cancel just closes the modal.
            Modal_Open("Buy " + frogName + "?", "Buy " + frogName + " for " + string.Format("{0:n0}", coins) + " coins? You have " + string.Format("{0:n0}", Game.instance.player.coins) + " coins.", () => {
                Api.Post(new Request()
                    .secure(true)
                    .endpoint("/players/buy_frog")
                    .parameters(new Hashtable {
                        { "playerSession", Game.instance.playerSession },
                        { "frogId", frogId }
                    })
                    .onError((string error) => {
                        TopMessage_Error(error, 5);
                    })
                    .onSuccess((JsonData data) => {
                        // Reopening the lobby after a purchase means the coins and card states
                        // come from fresh lobby data.
                        Lobby_Open_Initial();
                    })
                );
            }, null, "Buy", "Cancel");
        }

        public void Lobby_Open_EndOfGame(EndOfGameStats stats) {
            // The HUD panels close first; LiveRanking_Close also clears the open-on-load flag.
            Score_Close();
            Multiplier_Close();
            LiveRanking_Close();

            // Lobby_Open_Initial does not touch these summary texts, so they stay until the next
            // game ends.
            lobbySummaryTopLine.text = stats.GetTopLineStat();
            lobbySummaryKiller.text = stats.killerPlayername;
            lobbySummaryToday.text = stats.GetPointsTodayComparison();
            lobbySummaryAllTime.text = stats.GetPointsAllTimeComparison();
            lobbySummaryCoins.text = "You earned " + string.Format("{0:n0}", stats.coinsEarned) + " coins.";

            Lobby_Open_Initial();
        }

        public void Lobby_Close() {
            lobby.FadeOut();
        }
        #endregion

        #region Score, multiplier, combos
        public void Score_Open() {
            scorePanel.FadeIn();
        }

        public void Score_Close() {
            scorePanel.FadeOut();
        }

        /// <summary>
        /// The {0:n0} format rounds the float, so 1234.6 shows as "1,235".
        /// </summary>
        public void Score_Set(float score) {
            scoreText.text = string.Format("{0:n0}", score);
        }

        public void Score_AddFloatingMessage(string message) {
            scoreMessages.AddMessage(message, Color.white);
        }

        public void Multiplier_Open() {
            multiplierPanel.FadeIn();
        }

        public void Multiplier_Close() {
            multiplierPanel.FadeOut();
        }

        public void Multiplier_Set(float multiplier) {
            // One decimal place: 1.46 shows as "x1.5" and 2 as "x2.0".
            multiplierText.text = "x" + string.Format("{0:n1}", multiplier);
        }

        public void Multiplier_AddFloatingMessage(float change) {
            // A change of 0.5 shows as "+x0.5".
            multiplierMessages.AddMessage("+x" + string.Format("{0:n1}", change), Color.white);
        }

        public void Multiplier_ResetLifetime() {
            multiplierLifetime.fillAmount = 1;
        }

        public void AddCentralFloatingMessage(string message, Color color) {
            centralMessages.AddMessage(message, color);
        }

        public void FrogKillComboIncrement() {
            int combo = Combo_Increment(ref frogKillCombo, ref frogKillComboEnd);
            // The first kill after a gap shows "kill!"; a second kill within comboTimeout shows
            // "2x kill combo!".
            AddCentralFloatingMessage(combo > 1 ? combo + "x kill combo!" : "kill!", Game.instance.contextColorSmaller);
        }

        /// <summary>
        /// Shows a message and returns true only on the 10th, 20th, 30th and later multiples of ten
        /// catches in a row; other catches show nothing.
        /// </summary>
        public bool FlyCollectionComboIncrement() {
            int combo = Combo_Increment(ref flyCollectionCombo, ref flyCollectionComboEnd);
            if (combo % flyComboMilestone == 0) {
                AddCentralFloatingMessage(combo + " fly combo!", Game.instance.contextColorOwner);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Realtime since startup ignores Time.timeScale. Trace: a kill at 10 s gives 1 and a
        /// deadline of 13; one at 12 s gives 2 and moves the deadline to 15; one at 15.5 s is past
        /// it, so the count resets and returns 1. A hit exactly at the deadline still continues,
        /// since the test is strictly greater.
        /// </summary>
        private int Combo_Increment(ref int combo, ref float comboEnd) {
            if (Time.realtimeSinceStartup > comboEnd) combo = 0;
            comboEnd = Time.realtimeSinceStartup + comboTimeout;
            return ++combo;
        }
        #endregion

        #region Live ranking
        public void LiveRanking_OpenOnLoad() {
            liveRankingOpenOnLoad = true;
        }

        public void LiveRanking_Close() {
            liveRankingOpenOnLoad = false;
            liveRanking.FadeOut();
        }

        /**
            *  Reads the live ranking event: own rank, the number of rows, then a player id and
            *  points per row. Rows are reused, so a text prints only when it changes.
        **/
        public void LiveRanking_LoadData(Reader reader) {
            Game game = Game.instance;
            liveRankingPosition.text = "Your rank: #" + reader.ReadInt();

            // The row count is a single byte, so one event holds at most 255 rows.
            byte count = reader.ReadByte();
            for (int i = 0; i < count; i++) {
                int playerId = reader.ReadInt();
                int points = reader.ReadInt();

                // A row is created only when the event has more rows than ever before. Rows are
                // never destroyed here, only hidden when fewer arrive.
                if (i >= liveRankingData.childCount) Instantiate(liveRankingEntryPrefab, liveRankingData);
                Transform row = liveRankingData.GetChild(i);
                row.gameObject.SetActive(true);

                int frogId;
                LiveRankingDataEntry entry = row.GetComponent<LiveRankingDataEntry>();
                // The position is the row index plus one, not a value read from the event, so rows
                // rank in the order received.
                entry.pos.text = "#" + (i + 1);
                // The name is the frog name reached through playerIdToFrogId and then
                // frogCollection; "?" shows when either lookup misses.
                entry.playername.text = game.playerIdToFrogId.TryGetValue(playerId, out frogId) && game.frogCollection.ContainsKey(frogId) ? game.frogCollection[frogId].frogData.name : "?";
                entry.score.text = string.Format("{0:n0}", points);
            }
            for (int i = count; i < liveRankingData.childCount; i++) {
                liveRankingData.GetChild(i).gameObject.SetActive(false);
            }

            // Fades in once, on the first load after the request; later loads only refresh the
            // rows.
            if (liveRankingOpenOnLoad) {
                liveRankingOpenOnLoad = false;
                liveRanking.FadeIn();
            }
        }
        #endregion

        #region Emoticons
        public void EmoticonsMenu_Open() {
            emoticonMenu.FadeIn();
        }

        public void EmoticonsMenu_Close() {
            emoticonMenu.FadeOut();
        }

        /// <summary>
        /// The index goes out as one byte. When the sub-server is down nothing is sent, yet the
        /// menu closes either way.
        /// </summary>
        public void EmoticonsMenu_Send(int index) {
            Client client = ClientServer.instance.subServerClient;
            if (client.isConnected) {
                client.PrepareOperationRequest(OperationCode.emoticon, null, (string error) => {
                    TopMessage_Error(error, 5);
                }).WriteByte((byte)index);
                client.SendOperationRequest(Channel.reliable);
            }
            EmoticonsMenu_Close();
        }

        public void Emoticons_AddLiveEntry(string name, int playerId, byte emoticon) {
            GameObject go = Instantiate(emoticonLiveEntryPrefab, emoticonLiveEntries);
            EmoticonLiveEntry entry = go.GetComponent<EmoticonLiveEntry>();
            entry.playername.text = name;
            // The emoticon byte indexes both arrays, so each needs an entry at that index or the
            // access throws IndexOutOfRangeException.
            entry.emoticon.sprite = emoticonSprites[emoticon];
            entry.text.text = emoticonTexts[emoticon];
            loadedEmoticons.Add(go);
        }
        #endregion

        #region Players: profile, game detail
        public void PlayerProfile_Open(int playerId) {
            // Sent with secure(false) and no session parameter, unlike the lobby and search
            // requests.
            Api.Get(new Request()
                .secure(false)
                .endpoint("/players/get_profile")
                .parameters(new Hashtable {
                    { "playerId", playerId }
                })
                .onError((string error) => {
                    TopMessage_Error("Unable to load the profile: " + error, 5);
                })
                .onSuccess((JsonData data) => {
                    PlayerProfileData profile = JsonMapper.ToObject<PlayerProfileData>(data["data"].ToJson());
                    ClientServer clientServer = ClientServer.instance;

                    playerProfileName.text = profile.playername;
                    // Continent and country names are looked up in ClientServer's tables by the
                    // ids in the profile.
                    playerProfileRanks.text = "World: #" + profile.worldRank + "\n" +
                        clientServer.continents[profile.continentId].name + ": #" + profile.continentRank + "\n" +
                        clientServer.countries[profile.countryId].name + ": #" + profile.countryRank;
                    playerProfileStats.text = "Points: best " + string.Format("{0:n0}", profile.pointsBest) + ", average " + string.Format("{0:n0}", profile.pointsAverage) + ", total " + string.Format("{0:n0}", profile.pointsTotal) + "\n" +
                        "Multiplier: best x" + string.Format("{0:n1}", profile.multiplierBest) + ", average x" + string.Format("{0:n1}", profile.multiplierAverage) + "\n" +
                        "Frogs: best " + string.Format("{0:n0}", profile.frogsBest) + ", average " + string.Format("{0:n1}", profile.frogsAverage) + ", total " + string.Format("{0:n0}", profile.frogsTotal) + "\n" +
                        "Flies: best " + string.Format("{0:n0}", profile.fliesBest) + ", average " + string.Format("{0:n1}", profile.fliesAverage) + ", total " + string.Format("{0:n0}", profile.fliesTotal);

                    foreach (Transform row in playerProfileFrogs) {
                        Destroy(row.gameObject);
                    }
                    foreach (Models.Frog frog in profile.frogs) {
                        // Each frog row gets only a thumbnail.
                        Instantiate(frogListEntryPrefab, playerProfileFrogs).GetComponent<FrogListEntry>().thumbnail.sprite = Resources.Load<Sprite>(frog.gameThumbnailResource);
                    }

                    // The game list is pointed at this player and reset to its first page before
                    // it loads.
                    playerProfileGameList.playerId = playerId;
                    playerProfileGameList.page = 1;
                    playerProfileGameList.Load();

                    // Players > profile: the first crumb leads back to the leaderboards.
                    breadcrumbProfile.SetText(profile.playername);
                    breadcrumbProfile.Show();
                    breadcrumbProfile.Disable();
                    breadcrumbGame.Hide();
                    // Clicking the first crumb also closes a game detail that may be open, and
                    // hides both deeper crumbs.
                    breadcrumbPlayers.Enable(() => {
                        Audio_Click();
                        playerProfile.FadeOut();
                        gameDetail.FadeOut();
                        breadcrumbPlayers.Disable();
                        breadcrumbProfile.Hide();
                        breadcrumbGame.Hide();
                    });

                    // Opening a profile closes any game detail, so the profile is shown on its
                    // own.
                    gameDetail.FadeOut();
                    playerProfile.FadeIn();
                })
            );
        }

        public void GameDetail_Open(int gameId) {
            Api.Get(new Request()
                .secure(false)
                .endpoint("/players/get_game_detail")
                .parameters(new Hashtable {
                    { "gameId", gameId }
                })
                .onError((string error) => {
                    TopMessage_Error("Unable to load the game: " + error, 5);
                })
                .onSuccess((JsonData data) => {
                    GameDetailData detail = JsonMapper.ToObject<GameDetailData>(data["data"].ToJson());
                    // A null or empty killer name shows as "Unknown".
                    string killerPlayername = detail.killerPlayername != null && detail.killerPlayername.Length > 0 ? detail.killerPlayername : "Unknown";

                    gameDetailText.text = "<b>" + detail.playername + "</b> scored <b>" + string.Format("{0:n0}", detail.score) + "</b> points <i>" + detail.timeago + "</i>\n" +
                        "Best multiplier: x" + string.Format("{0:n1}", detail.multiplier) + "\n" +
                        "Flies: " + string.Format("{0:n0}", detail.flies) + ", frogs: " + string.Format("{0:n0}", detail.frogs) + "\n" +
                        "Killed by: <b>" + killerPlayername + "</b>";

                    // Players > profile > game: the profile crumb leads back to the profile.
                    breadcrumbGame.SetText("Game #" + gameId);
                    breadcrumbGame.Show();
                    breadcrumbGame.Disable();
                    // The profile crumb is clickable only while a game is shown. Its click
                    // disables it again and hides the game crumb.
                    breadcrumbProfile.Enable(() => {
                        Audio_Click();
                        gameDetail.FadeOut();
                        breadcrumbProfile.Disable();
                        breadcrumbGame.Hide();
                    });

                    gameDetail.FadeIn();
                })
            );
        }
        #endregion

        #region Purchase for a friend
        /**
            *  Searches the players by the name typed in the friend search panel.
        **/
        public void PurchaseFriendSearch_Search() {
            // The typed name is sent untrimmed, together with the session.
            Api.Get(new Request()
                .secure(true)
                .endpoint("/players/search")
                .parameters(new Hashtable {
                    { "playerSession", Game.instance.playerSession },
                    { "playername", purchaseFriendSearchPlayername.text }
                })
                .onError((string error) => {
                    TopMessage_Error(error, 5);
                })
                .onSuccess((JsonData data) => {
                    // Each search replaces the earlier results rather than adding to them.
                    foreach (Transform row in purchaseFriendSearchResults) {
                        Destroy(row.gameObject);
                    }
                    // The data node must be a JSON array of results.
                    foreach (FriendSearchResult result in JsonMapper.ToObject<List<FriendSearchResult>>(data["data"].ToJson())) {
                        FriendSearchEntry entry = Instantiate(friendSearchEntryPrefab, purchaseFriendSearchResults).GetComponent<FriendSearchEntry>();
                        entry.playerId = result.id;
                        entry.text.text = result.playername;
                    }
                })
            );
        }

        /// <summary>
        /// If no result row carries playerId, storeTarget keeps whatever it showed before.
        /// </summary>
        public void PurchaseFriendSearch_Continue(int playerId) {
            storePurchaseType = StorePurchaseType.friend;
            storePurchasePlayerId = playerId;
            foreach (FriendSearchEntry entry in purchaseFriendSearchResults.GetComponentsInChildren<FriendSearchEntry>()) {
                if (entry.playerId == playerId) storeTarget.text = "Buying for " + entry.text.text;
            }
            purchaseFriendSearch.FadeOut();
            store.FadeIn();
        }
        #endregion
    }
}
