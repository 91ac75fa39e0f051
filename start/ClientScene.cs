// The start: the game client's scene (Game with its cameras, audio and prefabs, the UI with every
// panel, the ClientServer with its ground, wall and sub-server client) and the frog animation
// assets of the frogs bundle, as the client's Unity scene and prefabs would hold them. The public
// builders serve the tutorial and frogtest scenes too.
using FIO.Camera.Components;
using FIO.Commons.Components;
using FIO.Flies.Components;
using FIO.Frogs.Components;
using FIO.Server.Components;
using FIO.UI.Components;
using FIO.UI.Components.Players;
using FIO.Utilities.Components;
using StandIn;
using Sybelor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIFrog = FIO.UI.Components.Frog;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>The frog animations, in the order Frog plays them by index.</summary>
        static readonly string[] FrogAnimationNames = { "idle", "takeOff", "landing", "midAir", "rotateLeft", "rotateRight" };

        /// <summary>
        /// Created by the first ClientPrefab call and reused by every later one, so all templates
        /// of this scene share one holder.
        /// </summary>
        static Transform clientPrefabs;

        /// <summary>
        /// The client: Game, the UI and the ClientServer, whose sub-server client connects to the
        /// best sub-server once start-up is done.
        /// </summary>
        static partial void Client(ref bool built)
        {
            // Game and the UI are built first, because ClientServer takes references to both.
            Game game = ClientGame();
            UIManager ui = ClientUI();

            // The object is switched on only after every field is set, so its Awake and OnEnable
            // see them filled.
            var go = Inactive("ClientServer");
            var clientServer = go.AddComponent<ClientServer>();
            clientServer.game = game;
            clientServer.ui = ui;
            // Ground and wall are sprite children of the ClientServer object.
            clientServer.ground = NewSprite("Ground", go.transform).gameObject;
            clientServer.wall = NewSprite("Wall", go.transform).gameObject;
            // The sub-server client gets its own child object under ClientServer.
            clientServer.subServerClient = Child("SubServerClient", go.transform).AddComponent<Client>();
            clientServer.subServerClient.description = "Sub server client";
            clientServer.subServerClient.networkConfig = NewNetworkConfig();
            go.SetActive(true);
            // Tells the caller that this builder ran.
            built = true;
        }

        /// <summary>
        /// The Api and Game objects with the client's part of Game: audio, the main camera (root,
        /// smoke, tap icon) and map camera, map icon sprites, the frog, map icon, nameplate, splat
        /// and fly prefabs; the frog animation assets are registered. Game is returned active.
        /// </summary>
        public static Game ClientGame()
        {
            Game game = NewGame();
            game.bgAudioSource = game.gameObject.AddComponent<AudioSource>();
            game.bgAudioSource.clip = new AudioClip();
            game.bgAudioSource.loop = true;
            game.bgAudioSourceVolume = 0.5f;
            game.frogJumpClip = new AudioClip();
            game.frogLandClip = new AudioClip();
            game.frogGulpClip = new AudioClip();
            game.frogCollectClip = new AudioClip();
            game.frogSpecialClip = new AudioClip();
            game.frogMultikillClip = new AudioClip();
            game.mapIconCircle = new Sprite();
            game.mapIconStar = new Sprite();

            var root = Inactive("MainCameraRoot");
            var cameraObject = Child("MainCamera", root.transform);
            // The MainCamera tag is what Camera.main looks up.
            cameraObject.tag = "MainCamera";
            game.mainCameraRoot = root.transform;
            game.mainCameraCamera = cameraObject.AddComponent<UnityEngine.Camera>();
            // In Unity an orthographic size is half the view's height, so 60 world units fit from
            // top to bottom.
            game.mainCameraCamera.orthographicSize = 30;
            game.mainCamera = cameraObject.AddComponent<MainCamera>();
            game.mainCamera.cam = game.mainCameraCamera;
            game.mainCamera.root = root.transform;
            game.mainCamera.smokeEffect = NewSprite("Smoke", cameraObject.transform);
            // The tap icon template is made under the prefab holder first and given its
            // SpriteRenderer afterwards.
            game.mainCamera.tapIconPrefab = ClientPrefab("TapIcon");
            game.mainCamera.tapIconPrefab.AddComponent<SpriteRenderer>().sprite = new Sprite();
            // The camera root is activated only after MainCamera's fields point at the camera,
            // root and smoke.
            root.SetActive(true);

            var mapCamera = Inactive("MapCamera");
            game.mapCamera = mapCamera.AddComponent<UnityEngine.Camera>();
            mapCamera.SetActive(true);

            // The map icon template carries two renderers: the icon on its own object and the
            // outer icon on a child.
            var mapIcon = ClientPrefab("MapIcon").AddComponent<MapIcon>();
            mapIcon.mapIcon = mapIcon.gameObject.AddComponent<SpriteRenderer>();
            mapIcon.outerIcon = NewSprite("OuterIcon", mapIcon.transform);
            game.mapIconPrefab = mapIcon.gameObject;

            // The nameplate's label sits on a child of the template.
            var nameplate = ClientPrefab("Nameplate").AddComponent<Nameplate>();
            nameplate.text = NewLabel("Nameplate", nameplate.transform);
            game.nameplatePrefab = nameplate.gameObject;

            game.frogPrefab = FrogPrefab();
            game.frogDeathPrefab = SplatPrefab();
            game.flyPrefab = FlyPrefab();
            // Each name in FrogAssetNames gets an animation asset built and registered under that
            // name.
            foreach (string name in FrogAssetNames)
            {
                FrogAsset(name);
            }
            // Game is activated last, once all its references are in place.
            game.gameObject.SetActive(true);
            return game;
        }

        /// <summary>
        /// The client frog: Frog with a looping and a one-shot AudioSource, body, shadow and the
        /// tongue (rotator, base, tip). Its animation asset is put under the body when it spawns.
        /// </summary>
        public static GameObject FrogPrefab()
        {
            var go = ClientPrefab("Frog");
            var frog = go.AddComponent<FIO.Frogs.Components.Frog>();
            frog.loopAudioSource = go.AddComponent<AudioSource>();
            frog.loopAudioSource.clip = new AudioClip();
            frog.loopAudioSource.loop = true;
            // The one-shot source is given no clip, unlike the looping one.
            frog.oneShotAudioSource = go.AddComponent<AudioSource>();
            frog.body = Child("Body", go.transform).transform;
            frog.shadow = NewSprite("Shadow", go.transform).transform;
            frog.tongueRotator = Child("TongueRotator", go.transform).transform;
            // Base and tip sit under the rotator, so turning the rotator swings the whole tongue.
            frog.tongueBase = NewSprite("TongueBase", frog.tongueRotator).transform;
            frog.tongueTip = NewSprite("TongueTip", frog.tongueRotator).transform;
            return go;
        }

        /// <summary>
        /// A frog animation asset of the frogs bundle, registered under its name: FrogAnimator,
        /// SpriteRenderer and a SpriteSheetAnimator with the six animations of blank sprites.
        /// </summary>
        public static FrogAnimator FrogAsset(string name)
        {
            // Registered under the bare asset name; the lobby thumbnails use separate keys that
            // start with "Frogs/".
            var go = ClientPrefab(name);
            var animator = go.AddComponent<FrogAnimator>();
            animator.spriteRenderer = go.AddComponent<SpriteRenderer>();
            // The animations follow FrogAnimationNames, so index 0 is idle and index 5 is
            // rotateRight.
            animator.spriteSheetAnimator = NewAnimator(animator.spriteRenderer, FrogAnimationNames);
            Engine.RegisterPrefab(name, go);
            return animator;
        }

        /// <summary>The fly: Fly with its SpriteRenderer and a one-animation SpriteSheetAnimator.</summary>
        public static GameObject FlyPrefab()
        {
            var fly = ClientPrefab("Fly").AddComponent<Fly>();
            fly.sprite = fly.gameObject.AddComponent<SpriteRenderer>();
            // A single animation named fly, at index 0.
            fly.spriteSheetAnimator = NewAnimator(fly.sprite, "fly");
            return fly.gameObject;
        }

        /// <summary>The splat a killed frog leaves: sound, sprite and its animation.</summary>
        public static GameObject SplatPrefab()
        {
            var splat = ClientPrefab("Splat").AddComponent<Splat>();
            splat.audioSource = splat.gameObject.AddComponent<AudioSource>();
            splat.audioSource.clip = new AudioClip();
            splat.sr = splat.gameObject.AddComponent<SpriteRenderer>();
            splat.ssa = NewAnimator(splat.sr, "splat");
            return splat.gameObject;
        }

        /// <summary>
        /// The EventSystem, the world canvas and the UI canvas with the UIManager: every panel, its
        /// texts, input fields and buttons (named for the click and type commands, wired as the
        /// editor would), the row prefabs, and the FloatingMessage prefab and frog thumbnails for
        /// Resources.
        /// </summary>
        public static UIManager ClientUI()
        {
            // Without an EventSystem the UI buttons receive no clicks.
            var eventSystem = Inactive("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.SetActive(true);

            // The canvas stays inactive until every field is set, so UIManager's Awake runs with
            // the panels already wired.
            var canvas = Inactive("UI");
            canvas.AddComponent<Canvas>();
            var ui = canvas.AddComponent<UIManager>();
            Transform t = canvas.transform;
            ui.worldCanvas = Inactive("WorldCanvas").transform;
            ui.audioSource = canvas.AddComponent<AudioSource>();
            ui.clickClip = new AudioClip();

            // Of the panels built here, only the splash starts at alpha 1; every other panel
            // starts hidden at 0.
            ui.splash = NewPanel("Splash", t, 1);
            ui.splashLoadingText = NewLabel("SplashLoading", ui.splash.transform);
            ui.connecting = NewPanel("Connecting", t);
            ui.fullPageLoader = NewPanel("FullPageLoader", t);

            ui.preparation = NewPanel("Preparation", t);
            ui.signIn = NewPanel("SignIn", t);
            // Pressing Return in the name field signs up just as the SignUp button does; the same
            // holds for the two sign-in fields.
            ui.preparationPlayername = NewField("PlayerName", ui.preparation.transform, ui.Preparation_SignUp);
            NewButton("SignUp", ui.preparation.transform, ui.Preparation_SignUp);
            // Listeners run in the order given: the preparation panel fades out, then sign-in
            // fades in; SignInBack does the reverse.
            NewButton("SignInOpen", ui.preparation.transform, () => ui.preparation.FadeOut(), () => ui.signIn.FadeIn());
            ui.signInUsername = NewField("Username", ui.signIn.transform, ui.SignIn_Submit);
            ui.signInPassword = NewField("Password", ui.signIn.transform, ui.SignIn_Submit);
            NewButton("SignIn", ui.signIn.transform, ui.SignIn_Submit);
            NewButton("SignInBack", ui.signIn.transform, () => ui.signIn.FadeOut(), () => ui.preparation.FadeIn());

            ui.lobby = NewPanel("Lobby", t);
            Transform lobby = ui.lobby.transform;
            ui.lobbyPlayer = NewLabel("LobbyPlayer", lobby);
            // Lobby_Open_Initial clears this parent and refills it with one card per frog.
            ui.lobbyFrogs = Child("LobbyFrogs", lobby).transform;
            ui.lobbyQuests = NewLabel("LobbyQuests", lobby);
            ui.lobbyRewards = NewLabel("LobbyRewards", lobby);
            ui.lobbySummaryTopLine = NewLabel("SummaryTopLine", lobby);
            ui.lobbySummaryKiller = NewLabel("SummaryKiller", lobby);
            ui.lobbySummaryToday = NewLabel("SummaryToday", lobby);
            ui.lobbySummaryAllTime = NewLabel("SummaryAllTime", lobby);
            ui.lobbySummaryCoins = NewLabel("SummaryCoins", lobby);
            // Card template: the button and the label are on the card object itself, and the frog
            // picture is on a child.
            var card = ClientPrefab("FrogCard").AddComponent<UIFrog>();
            card.button = card.gameObject.AddComponent<Button>();
            card.buttonText = card.gameObject.AddComponent<Text>();
            card.frogImage = Child("FrogImage", card.transform).AddComponent<Image>();
            ui.lobbyFrogPrefab = card.gameObject;
            foreach (string name in FrogAssetNames)
            {
                // The thumbnails are registered as sprites under "Frogs/" plus each asset name,
                // apart from the animation assets registered under the bare names.
                Engine.RegisterPrefab("Frogs/" + name, new Sprite());
            }

            ui.scorePanel = NewPanel("ScoreHud", t);
            ui.scoreText = NewLabel("Score", ui.scorePanel.transform);
            // Score and multiplier messages move up; the central queue below moves down.
            ui.scoreMessages = NewMessageQueue("ScoreMessages", ui.scorePanel.transform, FloatingMessageQueueDirection.up);
            ui.multiplierPanel = NewPanel("MultiplierHud", t);
            ui.multiplierText = NewLabel("Multiplier", ui.multiplierPanel.transform);
            // An Image whose fillAmount UIManager.Update drains and Multiplier_ResetLifetime
            // refills.
            ui.multiplierLifetime = Child("MultiplierLifetime", ui.multiplierPanel.transform).AddComponent<Image>();
            ui.multiplierMessages = NewMessageQueue("MultiplierMessages", ui.multiplierPanel.transform, FloatingMessageQueueDirection.up);
            ui.centralMessages = NewMessageQueue("CentralMessages", t, FloatingMessageQueueDirection.down);
            var floating = ClientPrefab("FloatingMessage").AddComponent<FloatingMessage>();
            floating.text = NewLabel("FloatingMessage", floating.transform);
            floating.outline = floating.text.gameObject.AddComponent<Outline>();
            Engine.RegisterPrefab("UI/FloatingMessage", floating.gameObject);

            ui.liveRanking = NewPanel("LiveRanking", t);
            ui.liveRankingPosition = NewLabel("Rank", ui.liveRanking.transform);
            // LiveRanking_LoadData creates and reuses its rows under this object.
            ui.liveRankingData = Child("LiveRankingRows", ui.liveRanking.transform).transform;
            var rankingRow = ClientPrefab("LiveRankingRow").AddComponent<LiveRankingDataEntry>();
            rankingRow.pos = NewLabel("RankPosition", rankingRow.transform);
            rankingRow.playername = NewLabel("RankName", rankingRow.transform);
            rankingRow.score = NewLabel("RankScore", rankingRow.transform);
            ui.liveRankingEntryPrefab = rankingRow.gameObject;

            ui.emoticonMenuButton = NewPanel("EmoticonMenuButton", t);
            NewButton("Emoticons", ui.emoticonMenuButton.transform, ui.EmoticonsMenu_Open);
            ui.emoticonMenu = NewPanel("EmoticonMenu", t);
            ui.emoticonTexts = new[] { "Hi!", "LOL", "Yum!", "Oops!", "Run!", "GG" };
            // The sprites array gets the same length as the texts, so each index from 0 to 5 is
            // valid in Emoticons_AddLiveEntry.
            ui.emoticonSprites = new Sprite[ui.emoticonTexts.Length];
            for (int i = 0; i < ui.emoticonTexts.Length; i++)
            {
                // Each lambda captures its own copy. Capturing i itself would share one variable
                // across all iterations, and every button would send 6, its value after the loop.
                int index = i;
                ui.emoticonSprites[i] = new Sprite();
                NewButton("Emoticon" + i, ui.emoticonMenu.transform, () => ui.EmoticonsMenu_Send(index));
            }
            NewButton("EmoticonMenuClose", ui.emoticonMenu.transform, ui.EmoticonsMenu_Close);
            // Live emoticon entries are instantiated directly under this child of the canvas.
            ui.emoticonLiveEntries = Child("EmoticonLive", t).transform;
            var liveEntry = ClientPrefab("EmoticonLiveEntry").AddComponent<EmoticonLiveEntry>();
            liveEntry.canvasGroup = liveEntry.gameObject.AddComponent<CanvasGroup>();
            liveEntry.playername = NewLabel("EmoticonPlayer", liveEntry.transform);
            liveEntry.emoticon = Child("EmoticonImage", liveEntry.transform).AddComponent<Image>();
            liveEntry.text = NewLabel("EmoticonText", liveEntry.transform);
            ui.emoticonLiveEntryPrefab = liveEntry.gameObject;
            // The bubble template is stored in ui.emoticon.
            var bubble = ClientPrefab("Emoticon").AddComponent<Emoticon>();
            bubble.canvasGroup = bubble.gameObject.AddComponent<CanvasGroup>();
            bubble.emoticon = Child("EmoticonImage", bubble.transform).AddComponent<Image>();
            bubble.text = NewLabel("EmoticonBubble", bubble.transform);
            ui.emoticon = bubble.gameObject;

            var players = NewPanel("Players", t);
            // PlayersClose fades the players panel, and the panels built inside it go with it.
            NewButton("PlayersClose", players.transform, () => players.FadeOut());
            ui.breadcrumbPlayers = NewBreadcrumb("BreadcrumbPlayers", players.transform, true);
            ui.breadcrumbProfile = NewBreadcrumb("BreadcrumbProfile", players.transform, false);
            ui.breadcrumbGame = NewBreadcrumb("BreadcrumbGame", players.transform, false);
            ui.loaderPrefab = ClientPrefab("Loader");
            ui.nothingToDisplayPrefab = ClientPrefab("NothingToDisplay");
            ui.playersLeaderboardFillerPrefab = ClientPrefab("LeaderboardFiller");
            var leaderboardRow = ClientPrefab("LeaderboardRow").AddComponent<LeaderboardDataEntry>();
            leaderboardRow.position = NewLabel("RowPosition", leaderboardRow.transform);
            leaderboardRow.playerName = NewLabel("RowName", leaderboardRow.transform);
            leaderboardRow.entryButton = leaderboardRow.playerName.gameObject.AddComponent<Button>();
            leaderboardRow.score = NewLabel("RowScore", leaderboardRow.transform);
            ui.playersLeaderboardDataEntryPrefab = leaderboardRow.gameObject;
            // Starts null and takes the first leaderboard the loop builds.
            Leaderboard world = null;
            foreach (LeaderboardType type in System.Enum.GetValues(typeof(LeaderboardType)))
            {
                // Upper-cases the first letter of the enum name: a value named abc yields
                // AbcLeaderboard, AbcHeader and AbcRows.
                string name = char.ToUpper(type.ToString()[0]) + type.ToString().Substring(1);
                var leaderboard = Child(name + "Leaderboard", players.transform).AddComponent<Leaderboard>();
                leaderboard.type = type;
                leaderboard.header = NewLabel(name + "Header", leaderboard.transform);
                // A VerticalLayoutGroup lays out each leaderboard's rows from top to bottom.
                leaderboard.data = Child(name + "Rows", leaderboard.transform).AddComponent<VerticalLayoutGroup>();
                // The four paging buttons call the leaderboard's own StartPage, EndPage, PrevPage
                // and NextPage.
                leaderboard.pageStart = NewButton(name + "Start", leaderboard.transform, leaderboard.StartPage);
                leaderboard.pageEnd = NewButton(name + "End", leaderboard.transform, leaderboard.EndPage);
                leaderboard.pagePrev = NewButton(name + "Prev", leaderboard.transform, leaderboard.PrevPage);
                leaderboard.pageNext = NewButton(name + "Next", leaderboard.transform, leaderboard.NextPage);
                // Each leaderboard also gets a tab button in the players panel that loads its
                // start page.
                NewButton(name, players.transform, leaderboard.StartPage);
                // Keeps the leaderboard of the first enum value, since Enum.GetValues orders
                // values by their underlying number.
                world = world ?? leaderboard;
            }
            // The lobby's Leaderboards button shows the players panel, then loads that first
            // leaderboard.
            NewButton("Leaderboards", lobby, () => players.FadeIn(), world.StartPage);

            // The profile and the game detail sit inside the players panel, so its CanvasGroup
            // alpha also hides them.
            ui.playerProfile = NewPanel("PlayerProfile", players.transform);
            Transform profile = ui.playerProfile.transform;
            ui.playerProfileName = NewLabel("ProfileName", profile);
            ui.playerProfileRanks = NewLabel("ProfileRanks", profile);
            ui.playerProfileStats = NewLabel("ProfileStats", profile);
            ui.playerProfileFrogs = Child("ProfileFrogs", profile).transform;
            var frogListEntry = ClientPrefab("FrogListEntry").AddComponent<FrogListEntry>();
            frogListEntry.canvasGroup = frogListEntry.gameObject.AddComponent<CanvasGroup>();
            frogListEntry.thumbnail = Child("Thumbnail", frogListEntry.transform).AddComponent<Image>();
            ui.frogListEntryPrefab = frogListEntry.gameObject;
            var games = Child("ProfileGames", profile).AddComponent<GameList>();
            games.data = Child("GamesRows", games.transform).AddComponent<VerticalLayoutGroup>();
            games.start = NewButton("GamesStart", games.transform, games.PageStart);
            games.end = NewButton("GamesEnd", games.transform, games.PageEnd);
            games.prev = NewButton("GamesPrev", games.transform, games.PagePrev);
            games.next = NewButton("GamesNext", games.transform, games.PageNext);
            ui.playerProfileGameList = games;
            ui.playersGameListFiller = ClientPrefab("GameListFiller");
            var gameRow = ClientPrefab("GameListRow").AddComponent<GameListEntry>();
            gameRow.text = NewLabel("GameRow", gameRow.transform);
            // The row's more button is created without a listener here.
            gameRow.more = NewButton("GameMore", gameRow.transform);
            ui.playersGameListEntryPrefab = gameRow.gameObject;
            ui.gameDetail = NewPanel("GameDetail", players.transform);
            ui.gameDetailText = NewLabel("GameDetailText", ui.gameDetail.transform);

            ui.store = NewPanel("Store", t);
            ui.storeTarget = NewLabel("StoreTarget", ui.store.transform);
            ui.purchaseFriendSearch = NewPanel("FriendSearch", t);
            // The lobby's Store button opens the store, and StoreForFriend opens the friend search
            // over it.
            NewButton("Store", lobby, () => ui.store.FadeIn());
            NewButton("StoreClose", ui.store.transform, () => ui.store.FadeOut());
            NewButton("StoreForFriend", ui.store.transform, () => ui.purchaseFriendSearch.FadeIn());
            // Pressing Return in the search field searches, just as the FriendSearch button does.
            ui.purchaseFriendSearchPlayername = NewField("FriendSearchName", ui.purchaseFriendSearch.transform, ui.PurchaseFriendSearch_Search);
            NewButton("FriendSearch", ui.purchaseFriendSearch.transform, ui.PurchaseFriendSearch_Search);
            ui.purchaseFriendSearchResults = Child("FriendSearchResults", ui.purchaseFriendSearch.transform).transform;
            var friendEntry = ClientPrefab("FriendSearchEntry").AddComponent<FriendSearchEntry>();
            friendEntry.text = NewLabel("FriendResult", friendEntry.transform);
            // A click on a result's name calls the entry's HandleClick.
            friendEntry.text.gameObject.AddComponent<Button>().onClick.AddListener(friendEntry.HandleClick);
            ui.friendSearchEntryPrefab = friendEntry.gameObject;

            ui.dialog = NewPanel("Dialog", t);
            ui.dialogTitle = NewLabel("DialogTitle", ui.dialog.transform);
            ui.dialogMessage = NewLabel("DialogMessage", ui.dialog.transform);
            ui.dialogButton = NewButton("DialogButton", ui.dialog.transform);
            // The button's label is a Text on the button object itself; the modal's yes and no
            // buttons are built the same way.
            ui.dialogButtonText = ui.dialogButton.gameObject.AddComponent<Text>();
            ui.modal = NewPanel("Modal", t);
            ui.modalTitle = NewLabel("ModalTitle", ui.modal.transform);
            ui.modalMessage = NewLabel("ModalMessage", ui.modal.transform);
            ui.modalYes = NewButton("ModalYes", ui.modal.transform);
            ui.modalYesText = ui.modalYes.gameObject.AddComponent<Text>();
            ui.modalNo = NewButton("ModalNo", ui.modal.transform);
            ui.modalNoText = ui.modalNo.gameObject.AddComponent<Text>();
            ui.topMessages = Child("TopMessages", t).transform;
            var message = ClientPrefab("TopMessage").AddComponent<Message>();
            // Each top message has a CanvasGroup as its group.
            message.group = message.gameObject.AddComponent<CanvasGroup>();
            message.text = NewLabel("TopMessage", message.transform);
            ui.topMessagePrefab = message.gameObject;

            // Activated last, at which point UIManager.Awake sets UIManager.instance.
            canvas.SetActive(true);
            return ui;
        }

        /// <summary>A prefab template: active itself under the inactive Prefabs holder, so only its clones run.</summary>
        static GameObject ClientPrefab(string name)
        {
            // Unity's bool test on objects also treats a destroyed holder as missing, so a new
            // holder is made.
            if (!clientPrefabs)
            {
                clientPrefabs = Inactive("Prefabs").transform;
            }
            return Child(name, clientPrefabs);
        }

        static SpriteRenderer NewSprite(string name, Transform parent)
        {
            var sprite = Child(name, parent).AddComponent<SpriteRenderer>();
            // Each renderer made here starts with a sprite rather than none.
            sprite.sprite = new Sprite();
            return sprite;
        }

        /// <summary>A SpriteSheetAnimator on the renderer's object with one animation of blank sprites per name.</summary>
        static SpriteSheetAnimator NewAnimator(SpriteRenderer renderer, params string[] names)
        {
            // The animator goes on the renderer's own object and drives that renderer.
            var animator = renderer.gameObject.AddComponent<SpriteSheetAnimator>();
            animator.spriteRenderer = renderer;
            animator.animations = new SpriteSheetAnimator.Animation[names.Length];
            var blank = new Sprite();
            for (int i = 0; i < names.Length; i++)
            {
                // Every animation gets six frames of one shared sprite. At the animator's default
                // 30 frames per second, playing one through once takes 0.2 seconds.
                animator.animations[i] = new SpriteSheetAnimator.Animation { name = names[i], sprites = new[] { blank, blank, blank, blank, blank, blank } };
            }
            return animator;
        }

        /// <summary>A panel: a Fader over a CanvasGroup at the given alpha.</summary>
        static Fader NewPanel(string name, Transform parent, float alpha = 0)
        {
            var fader = Child(name, parent).AddComponent<Fader>();
            fader.canvasGroup = fader.gameObject.AddComponent<CanvasGroup>();
            // With the default alpha of 0 the panel starts hidden.
            fader.canvasGroup.alpha = alpha;
            return fader;
        }

        static Text NewLabel(string name, Transform parent)
        {
            return Child(name, parent).AddComponent<Text>();
        }

        static Button NewButton(string name, Transform parent, params UnityAction[] onClick)
        {
            var button = Child(name, parent).AddComponent<Button>();
            foreach (UnityAction action in onClick)
            {
                // UnityEvent invokes listeners in the order they were added, so the order of the
                // arguments is the order on click.
                button.onClick.AddListener(action);
            }
            return button;
        }

        /// <summary>An input field; Return in it submits.</summary>
        static InputField NewField(string name, Transform parent, UnityAction onSubmit)
        {
            var field = Child(name, parent).AddComponent<InputField>();
            // The submit action hangs on an OnSubmit component added to the field's object.
            field.gameObject.AddComponent<OnSubmit>().onSubmit.AddListener(onSubmit);
            return field;
        }

        static FloatingMessageQueue NewMessageQueue(string name, Transform parent, FloatingMessageQueueDirection direction)
        {
            var queue = Child(name, parent).AddComponent<FloatingMessageQueue>();
            queue.direction = direction;
            queue.font = new Font();
            // Every queue built here uses a new font at size 24.
            queue.fontSize = 24;
            return queue;
        }

        /// <summary>A breadcrumb: its text and button on one object, with an underline; hidden unless shown.</summary>
        static PlayersBreadcrumb NewBreadcrumb(string name, Transform parent, bool shown)
        {
            var breadcrumb = Child(name, parent).AddComponent<PlayersBreadcrumb>();
            breadcrumb.text = breadcrumb.gameObject.AddComponent<Text>();
            breadcrumb.button = breadcrumb.gameObject.AddComponent<Button>();
            breadcrumb.underline = NewLabel("Underline", breadcrumb.transform);
            // The underline starts hidden; of the three breadcrumbs, only BreadcrumbPlayers is
            // created active.
            breadcrumb.underline.gameObject.SetActive(false);
            breadcrumb.gameObject.SetActive(shown);
            return breadcrumb;
        }
    }
}
