// The host's part: builds in code what the game's Unity scene and prefabs hold - every object, each
// script's Inspector references, the prefabs Pooly spawns by name and the UI game-event listeners - then
// activates it, as loading the scene does. Play's Program and the tests both start the game through it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using DoozyUI;
using EnhancedUI.EnhancedScroller;
using Ez.DataManager;
using Ez.Pooly;
using PigeonCoopToolkit.Effects.Trails;
using SciFiArsenal;

public static class WispScene
{
    /// <summary>
    /// WispNames and WispPrices are read in parallel by wisp id, so id 3 is Rose at price 75. Each
    /// id gets a shop item and a prefab named Wisp_ followed by the id.
    /// </summary>
    public static readonly string[] WispNames = { "Azure", "Amber", "Jade", "Rose", "Violet", "Ember", "Cobalt", "Pearl" };
    public static readonly int[] WispPrices = { 0, 25, 50, 75, 100, 150, 200, 300 };
    /// <summary>
    /// Each product id gets an IAPButton named CoinPack1 to CoinPack4 by its place in this array.
    /// Program's buy command finds the button by this id.
    /// </summary>
    public static readonly string[] CoinPacks = { "wisp_dream_dive_pack1", "wisp_dream_dive_pack2", "wisp_dream_dive_pack3", "wisp_dream_dive_pack4" };
    /// <summary>
    /// Each guard and fish type is built once per letter, and the letter's place (A is 0, D is 3)
    /// raises that prefab's speed.
    /// </summary>
    const string Classes = "ABCD";

    /// <summary>
    /// Holds every object made by Root, in order of creation. Build starts it empty and activates
    /// each entry at its end.
    /// </summary>
    static List<GameObject> roots;

    /// <summary>Builds the scene inactive, sets the references, then activates it root by root.</summary>
    public static void Build()
    {
        roots = new List<GameObject>();

        // Camera, with the shock wave, the Cleaner above the view and the background-fish spawner.
        var cameraObject = Root("Main Camera", 0, 0, -10);
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<CameraFilterPack_Distortion_ShockWaveManual>();
        var cleaner = Child(cameraObject, "Cleaner", 0, 8.5f);
        cleaner.AddComponent<BoxCollider2D>().size = new Vector2(20, 1);
        cleaner.AddComponent<Cleaner>();
        var fishSpawner = Child(cameraObject, "BackgroundFishSpawner").AddComponent<PoolySpawner>();
        // The spawner's two points sit left and right of the camera, at local (-4, -2) and (4, 1).
        // As children of the camera, they move with it.
        fishSpawner.spawnPoints = new[] { Child(fishSpawner.gameObject, "Left", -4, -2).transform, Child(fishSpawner.gameObject, "Right", 4, 1).transform };

        var themeManager = Root("ThemeManager").AddComponent<ThemeManager>();
        // Two themes, each with a palette from Palette; Ocean is set as the current one.
        themeManager.Themes = new List<Theme> { new Theme("Ocean", Palette(0.05f, 0.35f, 0.6f)), new Theme("Night", Palette(0.1f, 0.1f, 0.3f)) };
        themeManager.CurrentThemeName = "Ocean";

        // The UI on the master canvas, and EzDataManager pointing at it.
        var canvas = Root("MasterCanvas", rect: true);
        canvas.AddComponent<UICanvas>();
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1080, 1920);
        var data = Root("EzDataManager").AddComponent<EzDataManager>();
        // ScoreContainer sits 820 units above the canvas centre; AdvanceToNextSocketEffect is also
        // given its transform.
        var scoreContainer = Child(canvas, "ScoreContainer", 0, 820, rect: true);
        // EzDataManager keeps the label's GameObject rather than the Text; the color setter below
        // gets the Text back with GetComponent.
        data.CurrentScore = Label(scoreContainer, "CurrentScore", "0").gameObject;
        data.CurrentLevel = Label(canvas, "CurrentLevel", "Arcade").gameObject;
        data.ContinueCostText = Label(canvas, "ContinueCostText", "1").gameObject;
        data.UIPearl = (RectTransform)Child(canvas, "UIPearl", 430, 880, rect: true).transform;
        data.UIPearlEffect = Effect(data.UIPearl.gameObject, "UIPearlEffect");
        data.UIPearlTextEffect = Effect(data.UIPearl.gameObject, "UIPearlTextEffect");
        var pickupPearl = Child(canvas, "PickupPearl", rect: true);
        var pickupPearlImage = pickupPearl.AddComponent<Image>();
        // PickupPearl is turned off here and stays off after Build, because Build activates only
        // the root objects.
        pickupPearl.SetActive(false);
        data.PickupPearl = (RectTransform)pickupPearl.transform;
        data.CanBuyItemEffect = Effect(canvas, "CanBuyItemEffect");
        data.AdAvailableEffect = Child(canvas, "AdAvailableEffect");
        // Each input field's object has the same name as the EzDataManager field it fills, and
        // that field is found by reflection.
        foreach (var field in new[] { "LoginEmail", "LoginPassword", "RegisterEmail", "RegisterPassword", "DisplayNameInputField" })
        {
            var input = Child(canvas, field, rect: true);
            input.AddComponent<InputField>();
            typeof(EzDataManager).GetField(field).SetValue(data, input);
        }
        data.RegisterLoginContainer = Child(canvas, "RegisterLoginContainer");
        data.UserDataContainer = Child(canvas, "UserDataContainer");

        var advance = Child(canvas, "AdvanceToNextSocketEffect").AddComponent<AdvanceToNextSocketEffect>();
        advance.ScoreContainer = scoreContainer.transform;
        advance.NextSocketEffect = Effect(advance.gameObject, "NextSocketEffect");

        var colorSetter = Child(canvas, "WispColorSetter").AddComponent<ColorSetter>();
        // The color setter drives the same Text components as the score and level labels, the
        // pickup pearl's Image and the UI pearl effect. It also has a WispGlow sprite of its own.
        colorSetter.targetTexts = new List<Text> { data.CurrentScore.GetComponent<Text>(), data.CurrentLevel.GetComponent<Text>() };
        colorSetter.targetImages = new List<Image> { pickupPearlImage };
        colorSetter.targetParticleSystems = new List<ParticleSystem> { data.UIPearlEffect };
        colorSetter.targetSpriteRenderers = new List<SpriteRenderer> { Child(colorSetter.gameObject, "WispGlow").AddComponent<SpriteRenderer>() };

        var keyboard = Child(canvas, "KeyboardController").AddComponent<KeyboardController>();
        keyboard.showHandClickEffect = true;
        keyboard.HandGraphic = Child(keyboard.gameObject, "HandGraphic", rect: true);
        keyboard.ClickGraphic = Child(keyboard.gameObject, "ClickGraphic", rect: true);

        // The shop's scroller lives inside ShopPanel; ItemShopManager receives it further down.
        var shopScroller = Child(Child(canvas, "ShopPanel", rect: true), "ShopScroller", rect: true).AddComponent<EnhancedScroller>();

        // Leaderboards: two panels, each with its scroller, arrows and the player's rank line.
        var leaderboards = Root("LeaderboardManager").AddComponent<LeaderboardManager>();
        // Both boards are built the same way. They differ only in names, in the third label of
        // their row prefab (Score or Level) and in which LeaderboardManager fields receive them.
        foreach (var mode in new[] { "Arcade", "Classic" })
        {
            // Panels are named LeaderboardArcadePanel and LeaderboardClassicPanel. The UIElement
            // on each panel is the one its ScrollerManager targets.
            var panel = Child(canvas, "Leaderboard" + mode + "Panel", rect: true);
            var element = panel.AddComponent<UIElement>();
            var scroller = Child(panel, mode + "Scroller", rect: true).AddComponent<EnhancedScroller>();
            var manager = panel.AddComponent<ScrollerManager>();
            manager.targetUIElement = element;
            manager.scroller = scroller;
            manager.topArrow = Child(panel, mode + "TopArrow");
            manager.bottomArrow = Child(panel, mode + "BottomArrow");
            // Rank and score start as "?", and the name starts empty.
            Text rank = Label(panel, mode + "PlayerRank", "?"), name = Label(panel, mode + "PlayerName", string.Empty), score = Label(panel, mode + "PlayerScore", "?");
            if (mode == "Arcade")
            {
                (leaderboards.arcadeScroller, leaderboards.arcadeCellViewPrefab) = (scroller, LeaderboardCellPrefab(mode, "Score"));
                (leaderboards.arcadePlayerRank, leaderboards.arcadePlayerDisplayName, leaderboards.arcadePlayerScore) = (rank, name, score);
            }
            else
            {
                (leaderboards.classicScroller, leaderboards.classicCellViewPrefab) = (scroller, LeaderboardCellPrefab(mode, "Level"));
                (leaderboards.classicPlayerRank, leaderboards.classicPlayerDisplayName, leaderboards.classicPlayerScore) = (rank, name, score);
            }
        }

        // GameManager with its child managers; it hears every UI game event.
        var uiFsm = Root("UI FSM").AddComponent<PlayMakerFSM>();
        var game = Root("GameManager");
        var gameManager = game.AddComponent<GameManager>();
        gameManager.uiFSM = uiFsm;
        gameManager.SnapshotInMenu = new AudioMixerSnapshot("InMenu");
        gameManager.SnapshotInGame = new AudioMixerSnapshot("InGame");
        gameManager.SnapshotInGameWispMoving = new AudioMixerSnapshot("InGameWispMoving");
        gameManager.SnapshotEndGame = new AudioMixerSnapshot("EndGame");
        // GameManager gets the same spawner to which Prefabs later gives the background-fish
        // prefab.
        gameManager.backgroundFishSpawner = fishSpawner;
        Listen(game, string.Empty).OnGameEvent.AddListener(gameManager.OnGameEvent);
        // ItemShopManager, ConnectivityManager, AdManager and GameplayManager are children of
        // GameManager, so they become active together with it.
        var shop = Child(game, "ItemShopManager").AddComponent<ItemShopManager>();
        shop.Scroller = shopScroller;
        shop.ItemCellViewPrefab = ItemCellPrefab();
        // Every wisp except id 0 is locked. For example, id 2 gives Jade, with icon icon_Jade,
        // value 50 and locked set.
        for (int id = 0; id < WispNames.Length; id++)
            shop.ShopItems.Add(new ItemShopManager.Data { itemId = id, itemName = WispNames[id], itemIcon = new Sprite("icon_" + WispNames[id]), itemValue = WispPrices[id], isLocked = id > 0 });
        var connectivity = Child(game, "ConnectivityManager").AddComponent<ConnectivityManager>();
        // ConnectivityManager is given the LeaderboardManager made earlier.
        connectivity.leaderboardManager = leaderboards;
        Child(game, "AdManager").AddComponent<AdManager>();
        Child(game, "GameplayManager").AddComponent<GameplayManager>().advanceToNextSocketEffect = advance;

        // The coin shop's IAP buttons, one a pack, reporting to ConnectivityManager.
        foreach (var productId in CoinPacks)
        {
            // Array.IndexOf gives the pack's place in CoinPacks, so wisp_dream_dive_pack3 becomes
            // CoinPack3.
            var button = Child(canvas, "CoinPack" + (Array.IndexOf(CoinPacks, productId) + 1)).AddComponent<IAPButton>();
            button.productId = productId;
            // Success and failure of every pack both go to ConnectivityManager's two handlers.
            button.onPurchaseComplete.AddListener(connectivity.ItemPurchasedSuccessfully);
            button.onPurchaseFailed.AddListener(connectivity.ItemPurchaseFailed);
        }

        // Scenery that follows the theme, and one piece pinned to the Night theme.
        var environment = Root("Environment");
        var themed = Child(environment, "ThemedScenery").AddComponent<ThemeColorSetter>();
        themed.SelectedColorIndex = 2;
        themed.SpriteRenderers = new[] { Child(environment, "Backdrop").AddComponent<SpriteRenderer>() };
        themed.Images = new[] { Child(canvas, "MenuBackground", rect: true).AddComponent<Image>() };
        themed.Texts = new[] { Label(canvas, "Title", "Wisp") };
        themed.ParticleSystems = new[] { Effect(environment, "Bubbles") };
        themed.Lights = new[] { Child(environment, "AmbientLight").AddComponent<Light>() };
        themed.TrailRenderers = new TrailRenderer_Base[] { Child(environment, "Current").AddComponent<Trail>() };
        var pinned = Child(environment, "PinnedScenery").AddComponent<ThemeColorSetter>();
        pinned.useCurrentTheme = false;
        // Palette gives the Night theme Theme.DEFAULT_PALETTE_SIZE colors, and index 5 of them is
        // the one chosen here.
        pinned.SelectedThemeName = "Night";
        pinned.SelectedColorIndex = 5;
        pinned.SpriteRenderers = new[] { Child(environment, "Seabed").AddComponent<SpriteRenderer>() };

        Root("FPSDisplay").AddComponent<FPSDisplay>();
        Root("Test").AddComponent<Test>();

        var pool = Root("Pooly").AddComponent<Pooly>();
        // Pooly's list holds every prefab that Prefabs builds; Prefabs also hands the background
        // fish to the camera's spawner.
        pool.prefabs = Prefabs(fishSpawner);

        // Activation comes only after every reference is set. It goes root by root in creation
        // order, from the camera first to Pooly last.
        foreach (var root in roots) root.SetActive(true);
    }

    #region Prefabs
    /// <summary>
    /// Builds 82 prefabs in this order: 8 wisps, the Start, Middle and Shell sockets, 5 scenery
    /// pieces, the Finish socket, 24 guards, 36 fish, then Warning, Anchor, BackgroundFish, Coin
    /// and SciFiFlash.
    /// </summary>
    static List<Transform> Prefabs(PoolySpawner fishSpawner)
    {
        var prefabs = new List<Transform>();
        for (int id = 0; id < WispNames.Length; id++) prefabs.Add(WispPrefab(id));
        // The list is passed in because the Finish socket adds its scenery prefabs to it before
        // the socket itself is added.
        foreach (var type in new[] { SocketType.Start, SocketType.Middle, SocketType.Shell, SocketType.Finish })
            prefabs.Add(SocketPrefab(type, prefabs));
        // Types 1 to 6 in classes A to D, named SocketGuardType1A to SocketGuardType6D.
        for (int type = 1; type <= 6; type++)
            foreach (char c in Classes) prefabs.Add(GuardPrefab(type, c));
        // Fish types 1 to 9 in classes A to D, named FishType1A to FishType9D.
        for (int type = 1; type <= 9; type++)
            foreach (char c in Classes) prefabs.Add(FishPrefab(type, c));

        var warning = Prefab("Warning", rect: true);
        warning.AddComponent<Image>();
        prefabs.Add(Done(warning));

        var anchor = Prefab("Anchor");
        anchor.tag = "Enemy";
        anchor.AddComponent<Rigidbody2D>();
        anchor.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 1f);
        anchor.AddComponent<Anchor>();
        prefabs.Add(Done(anchor));

        var backgroundFish = Prefab("BackgroundFish");
        var fish = backgroundFish.AddComponent<BackgroundFish>();
        fish.fish = Child(backgroundFish, "Sprite").AddComponent<SpriteRenderer>();
        fish.colors = new[] { new Color(0.3f, 0.5f, 0.7f, 0.5f), new Color(0.2f, 0.4f, 0.6f, 0.5f) };
        fish.sprites = new[] { new Sprite("bgfish_0"), new Sprite("bgfish_1") };
        prefabs.Add(Done(backgroundFish));
        // The background fish is both in Pooly's list and the spawner's only prefab.
        fishSpawner.prefabs = new List<Transform> { backgroundFish.transform };

        var coin = Prefab("Coin");
        coin.AddComponent<CircleCollider2D>().radius = 0.25f;
        var coinScript = coin.AddComponent<CoinScript>();
        coinScript.TargetSprite = Child(coin, "Sprite");
        coinScript.TargetSprite.AddComponent<SpriteRenderer>();
        coinScript.NormalEffect = Effect(coin, "NormalEffect");
        coinScript.PickupEffect = Effect(coin, "PickupEffect");
        coinScript.PickupSound = "PickupCoin";
        prefabs.Add(Done(coin));

        var flash = Prefab("SciFiFlash");
        flash.AddComponent<Light>().intensity = 2f;
        flash.AddComponent<SciFiLightFade>().life = 0.5f;
        flash.AddComponent<SciFiRotation>().rotateVector = new Vector3(0, 0, 90);
        prefabs.Add(Done(flash));
        return prefabs;
    }

    /// <summary>
    /// Builds Wisp_0 to Wisp_7. The body sprite follows the wisp's name, so id 0 gets wisp_Azure.
    /// </summary>
    static Transform WispPrefab(int id)
    {
        var g = Prefab("Wisp_" + id);
        g.tag = "Player";
        g.AddComponent<Rigidbody2D>().gravityScale = 0f;
        g.AddComponent<CircleCollider2D>().radius = 0.3f;
        var wisp = g.AddComponent<Wisp>();
        wisp.speed = 5f;
        wisp.wispBody = Child(g, "Body");
        wisp.wispBody.AddComponent<SpriteRenderer>().sprite = new Sprite("wisp_" + WispNames[id]);
        wisp.explode = Effect(g, "Explode");
        wisp.implode = Effect(g, "Implode");
        Child(g, "Trail").AddComponent<Trail>();
        return Done(g);
    }

    static Transform SocketPrefab(SocketType type, List<Transform> prefabs)
    {
        // The enum value's name gives the prefab name, such as MiddleSocket or FinishSocket. A
        // Start socket gets only the collider, the target and empty color lists.
        var g = Prefab(type + "Socket");
        g.tag = "Socket";
        g.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
        var socket = g.AddComponent<Socket>();
        socket.type = type;
        socket.targetPosition = Child(g, "Target");
        socket.colorParticleSystems = new List<ParticleSystem>();
        socket.colorSpriteRenderers = new List<SpriteRenderer>();
        // Middle and Finish share the three state effects, and the available effect is also added
        // to the color particle list.
        if (type == SocketType.Middle || type == SocketType.Finish)
        {
            socket.availableEffect = Effect(g, "AvailableEffect");
            socket.onApproachEffect = Effect(g, "OnApproachEffect");
            socket.occupiedEffect = Effect(g, "OccupiedEffect");
            socket.colorParticleSystems.Add(socket.availableEffect);
        }
        if (type == SocketType.Middle)
        {
            socket.leaveSocketEffect = Effect(g, "LeaveSocketEffect");
            socket.floater = Child(g, "Floater").AddComponent<SpriteRenderer>();
            socket.floaterSprites = new[] { new Sprite("floater_0"), new Sprite("floater_1"), new Sprite("floater_2") };
            socket.colorSpriteRenderers.Add(socket.floater);
        }
        if (type == SocketType.Shell)
        {
            socket.shellTop = Child(g, "ShellTop");
            socket.colorSpriteRenderers.Add(socket.shellTop.AddComponent<SpriteRenderer>());
            // The Shell's pearl is a child tagged Coin with its own 0.3 collider. The standalone
            // Coin prefab, by contrast, gets no tag.
            socket.coin = Child(g, "Pearl");
            socket.coin.tag = "Coin";
            socket.coin.AddComponent<CircleCollider2D>().radius = 0.3f;
            socket.pickupCoinEffect = Effect(g, "PickupPearlEffect");
        }
        if (type == SocketType.Finish)
        {
            socket.launchWispEffect = Effect(g, "LaunchWispEffect");
            socket.onSpawned.AddListener(OceanFloorPrefabPart(g, prefabs).SetupFloor);
        }
        return Done(g);
    }

    /// <summary>The sea floor under the Finish socket: a new floor each time a level's end is spawned.</summary>
    static OceanFloor OceanFloorPrefabPart(GameObject finish, List<Transform> prefabs)
    {
        // The floor sits 3 units below the Finish socket and is part of that socket's prefab.
        var floor = Child(finish, "OceanFloor", 0, -3f).AddComponent<OceanFloor>();
        floor.floorSpriteRenderer = Child(floor.gameObject, "Floor").AddComponent<SpriteRenderer>();
        floor.oceanFloorSpriteReferences = new[] { new Sprite("floor_0"), new Sprite("floor_1"), new Sprite("floor_2") };
        // Scenery builds one prefab per name and adds it to Pooly's list, so the floor refers to
        // prefabs that Pooly holds under the same names.
        floor.decorReferences = new[] { "Coral", "Kelp", "Rock" }.Select(n => Scenery(n, prefabs)).ToArray();
        floor.statueReferences = new[] { "Statue", "Column" }.Select(n => Scenery(n, prefabs)).ToArray();
        floor.spawnData = new OceanFloor.SpawnData[2];
        // Builds two spawn sets. ToArray runs each Select at once, so the points use this pass's
        // i. Set 0 has decor at x -2, -0.5 and 1.5 and its statue at x 2. Set 1 has decor at -1,
        // 0.5 and 2.5 and its statue at -2.
        for (int i = 0; i < floor.spawnData.Length; i++)
            floor.spawnData[i] = new OceanFloor.SpawnData
            {
                decorSpawnPoint = new[] { -2f, -0.5f, 1.5f }.Select(x => Child(floor.gameObject, "Decor" + i, x + i, 0).transform).ToArray(),
                statueSpawnPoint = new[] { Child(floor.gameObject, "Statue" + i, i == 0 ? 2f : -2f, 0.5f).transform }
            };
        return floor;
    }

    /// <summary>
    /// The sprite name is the lower-case prefab name, so Coral uses coral.
    /// </summary>
    static Transform Scenery(string name, List<Transform> prefabs)
    {
        var g = Prefab(name);
        g.AddComponent<SpriteRenderer>().sprite = new Sprite(name.ToLowerInvariant());
        prefabs.Add(Done(g));
        return g.transform;
    }

    /// <summary>Guards turn around the socket they are spawned at; their blades sit off the pivot.</summary>
    static Transform GuardPrefab(int type, char guardClass)
    {
        // The root holds only the Guard child. That child carries the tag, body, blade colliders,
        // script and listeners.
        var g = Prefab("SocketGuardType" + type + guardClass);
        var guard = Child(g, "Guard");
        guard.tag = "EnemyWithParent";
        guard.AddComponent<Rigidbody2D>().gravityScale = 0f;
        // The type sets blades and radius: types 1 and 2 get one blade, 3 and 4 two, 5 and 6
        // three. Odd types use radius 1.3 and even ones 1.7.
        int blades = 1 + (type - 1) / 2;
        float radius = type % 2 == 1 ? 1.3f : 1.7f;
        for (int i = 0; i < blades; i++)
        {
            // Blades are spaced evenly. For type 5 the three blades sit at 0, 120 and 240 degrees,
            // and the second is at about (-0.65, 1.13).
            float angle = 2f * Mathf.PI * i / blades;
            var offset = new Vector2(radius * (float)Math.Cos(angle), radius * Mathf.Sin(angle));
            // Each blade adds its own 0.35 box collider to the Guard body, offset to where the
            // blade's sprite child sits.
            var collider = guard.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(0.35f, 0.35f);
            collider.offset = offset;
            Child(guard, "Blade" + i, offset.x, offset.y).AddComponent<SpriteRenderer>();
        }
        var socketGuard = guard.AddComponent<SocketGuard>();
        // Class A turns at 40, B at 60, C at 80 and D at 100.
        socketGuard.rotationSpeed = 40f + 20f * Classes.IndexOf(guardClass);
        // Each guard gets two GameEventListener components, one for each game event, wired to slow
        // down and to resume.
        Listen(guard, GameManager.GAME_EVENT_SLOWDOWN).OnEvent.AddListener(socketGuard.SlowDown);
        Listen(guard, GameManager.GAME_EVENT_RESUME_NORMAL_SPEED).OnEvent.AddListener(socketGuard.ResumeNormalSpeed);
        return Done(g);
    }

    static Transform FishPrefab(int type, char fishClass)
    {
        // Types 8 and 9 are the big fish, with a larger box and a higher base speed.
        bool big = type >= 8;
        var g = Prefab("FishType" + type + fishClass);
        g.tag = "Enemy";
        g.AddComponent<Rigidbody2D>().gravityScale = 0f;
        g.AddComponent<BoxCollider2D>().size = big ? new Vector2(1.6f, 0.7f) : new Vector2(0.6f, 0.3f);
        Child(g, "Sprite").AddComponent<SpriteRenderer>().sprite = new Sprite("fish_" + type);
        var enemy = g.AddComponent<Enemy>();
        // Speed rises by 0.3 per class: small fish go from 0.8 (A) to 1.7 (D), and big ones from
        // 1.2 to 2.1.
        enemy.moveSpeed = (big ? 1.2f : 0.8f) + 0.3f * Classes.IndexOf(fishClass);
        Listen(g, GameManager.GAME_EVENT_SLOWDOWN).OnEvent.AddListener(enemy.SlowDown);
        Listen(g, GameManager.GAME_EVENT_RESUME_NORMAL_SPEED).OnEvent.AddListener(enemy.ResumeNormalSpeed);
        return Done(g);
    }

    /// <summary>
    /// The cell prefabs go to the shop and leaderboard managers directly, not into Pooly's list.
    /// </summary>
    static EnhancedScrollerCellView ItemCellPrefab()
    {
        var g = Prefab("ItemCell", rect: true);
        var cell = g.AddComponent<ItemCellView>();
        cell.uiButton = g.AddComponent<UIButton>();
        cell.ItemIcon = Child(g, "Icon", rect: true).AddComponent<Image>();
        cell.SelectedBackground = Child(g, "SelectedBackground", rect: true);
        cell.Locked = Child(g, "Locked", rect: true);
        // ItemValue is a child of Locked, so deactivating Locked hides the price as well.
        cell.ItemValue = Label(cell.Locked, "ItemValue", string.Empty);
        cell.Unlocked = Child(g, "Unlocked", rect: true);
        cell.ItemName = Label(g, "ItemName", string.Empty);
        Done(g);
        return cell;
    }

    /// <summary>A leaderboard row; the Classic board's shows a level where the Arcade one shows a score.</summary>
    static EnhancedScrollerCellView LeaderboardCellPrefab(string mode, string scoreLabel)
    {
        var g = Prefab(mode + "LeaderboardCell", rect: true);
        var cell = g.AddComponent<LeaderboardCellView>();
        cell.RankText = Label(g, "Rank", string.Empty);
        cell.DisplayNameText = Label(g, "DisplayName", string.Empty);
        cell.ScoreText = Label(g, scoreLabel, string.Empty);
        Done(g);
        return cell;
    }
    #endregion

    #region Building blocks
    /// <summary>
    /// Every root starts inactive and is recorded in roots, so nothing under it is active before
    /// Build's final pass. rect gives the object a RectTransform for UI.
    /// </summary>
    static GameObject Root(string name, float x = 0, float y = 0, float z = 0, bool rect = false)
    {
        var g = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        g.SetActive(false);
        g.transform.position = new Vector3(x, y, z);
        roots.Add(g);
        return g;
    }

    /// <summary>
    /// Prefabs start inactive and are not added to roots, so Build's final pass never activates
    /// them.
    /// </summary>
    static GameObject Prefab(string name, bool rect = false)
    {
        var g = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        g.SetActive(false);
        return g;
    }

    static Transform Done(GameObject prefab)
    {
        Engine.MakePrefab(prefab);
        return prefab.transform;
    }

    /// <summary>
    /// A child is active itself but inactive in the hierarchy until its root is activated. x and y
    /// are local to the parent, with z set to 0.
    /// </summary>
    static GameObject Child(GameObject parent, string name, float x = 0, float y = 0, bool rect = false)
    {
        var g = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = new Vector3(x, y, 0);
        return g;
    }

    static Text Label(GameObject parent, string name, string text)
    {
        var label = Child(parent, name, rect: true).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static ParticleSystem Effect(GameObject parent, string name) => Child(parent, name).AddComponent<ParticleSystem>();

    /// <summary>
    /// Adds a new listener on each call, so one object can listen for several events, as guards and
    /// fish do.
    /// </summary>
    static GameEventListener Listen(GameObject g, string gameEvent)
    {
        var listener = g.AddComponent<GameEventListener>();
        listener.gameEvent = gameEvent;
        return listener;
    }

    /// <summary>
    /// Color i adds 0.07, 0.05 and 0.03 per step to r, g and b, each capped at 1. For example,
    /// Ocean's index 3 is (0.26, 0.5, 0.69).
    /// </summary>
    static List<Color> Palette(float r, float g, float b) =>
        Enumerable.Range(0, Theme.DEFAULT_PALETTE_SIZE).Select(i => new Color(Math.Min(1f, r + i * 0.07f), Math.Min(1f, g + i * 0.05f), Math.Min(1f, b + i * 0.03f))).ToList();
    #endregion
}
