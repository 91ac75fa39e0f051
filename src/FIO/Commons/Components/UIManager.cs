using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sybelor.Internals;
using FIO.Commons.Models;
using FIO.UI.Components;

namespace FIO.Commons.Components
{
    /// <summary>
    /// The client's menus and HUD.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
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
        public List<GameObject> loadedEmoticons = new List<GameObject>();

        public bool displayFrogNames;
        public bool gameTokenSet;
        public string lobbyGameToken;

        void Awake() {
            instance = this;
        }

        public void Splash_Close() { }
        public void Connecting_Open() { }
        public void Connecting_Close() { }
        public void FullPageLoader_Close() { }
        public void Dialog_Open(string title, string message, System.Action onClose, string buttonText) { }
        public void Modal_Open(string title, string message, System.Action onYes, System.Action onNo, string yesText, string noText) { }
        public void TopMessage_Error(string message, float seconds) { }
        public void Audio_Click() { }
        public void Preparation_Open() { }
        public void Preparation_Close() { }
        public void Lobby_Open_Initial() { }
        public void Lobby_ResetGameToken() { }
        public void Lobby_PlayFrog(byte assetName) { }
        public void Lobby_BuyFrog(int frogId, string frogName, int coins, Sprite sprite) { }
        public void Lobby_Open_EndOfGame(EndOfGameStats stats) { }
        public void Lobby_Close() { }
        public void Score_Open() { }
        public void Score_Close() { }
        public void Score_Set(float score) { }
        public void Score_AddFloatingMessage(string message) { }
        public void Multiplier_Open() { }
        public void Multiplier_Close() { }
        public void Multiplier_Set(float multiplier) { }
        public void Multiplier_AddFloatingMessage(float change) { }
        public void Multiplier_ResetLifetime() { }
        public void AddCentralFloatingMessage(string message, Color color) { }
        public void FrogKillComboIncrement() { }
        public bool FlyCollectionComboIncrement() { return false; }
        public void LiveRanking_OpenOnLoad() { }
        public void LiveRanking_Close() { }
        public void LiveRanking_LoadData(Reader reader) { }
        public void EmoticonsMenu_Close() { }
        public void Emoticons_AddLiveEntry(string name, int playerId, byte emoticon) { }
        public void PlayerProfile_Open(int playerId) { }
        public void GameDetail_Open(int gameId) { }
        public void PurchaseFriendSearch_Continue(int playerId) { }
    }
}
