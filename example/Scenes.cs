// The host's part: the game's scenes as the engine would load them, with the objects, components, inspector
// values and prefabs that the scripts look up or read. Art, meshes, clips and materials are blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using EasyMobile;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// These are parallel per-theme arrays, where index 0 is Samurai and index 1 is Viking.
    /// MenuManager is handed the same order below.
    /// </summary>
    public static readonly string[] Themes = { "Samurai", "Viking" };
    public static readonly int[] LevelsCount = { 12, 8 };
    /// <summary>
    /// Levels still in development get no scene. Samurai gets 12 - 2 = 10 scenes, Samurai_0 to
    /// Samurai_9, and Viking gets 8 - 0 = 8, Viking_0 to Viking_7.
    /// </summary>
    public static readonly int[] LevelsUnderDevelop = { 2, 0 };

    /// <summary>
    /// Holds the root objects of the scene currently being built, by name. Obj looks roots up here,
    /// so each root is made once per build.
    /// </summary>
    static readonly Dictionary<string, GameObject> _roots = new Dictionary<string, GameObject>();

    public static void Register()
    {
        // Prices for the five coin pack ids are set before any scene is registered.
        StandInStore.Prices["1000coins"] = 0.99m;
        StandInStore.Prices["2000coins"] = 1.99m;
        StandInStore.Prices["5000coins"] = 3.99m;
        StandInStore.Prices["10000coins"] = 6.99m;
        StandInStore.Prices["50000coins"] = 19.99m;
        Add("MainMenu", MainMenu);
        Add("ShopMenu", ShopMenu);
        Add("StoreMenu", StoreMenu);
        for (int theme = 0; theme < Themes.Length; theme++)
            for (int level = 0; level < LevelsCount[theme] - LevelsUnderDevelop[theme]; level++)
            {
                // These copy the loop variables so each registered lambda builds its own level.
                // Capturing level directly would leave every lambda with the value the loop ended
                // on.
                int n = level;
                string themeName = Themes[theme];
                Add(themeName + "_" + n, () => Level(themeName, n));
            }
    }

    /// <summary>
    /// Every scene gets a LocalizationManager and a MusicBG audio source ahead of its own objects.
    /// Clearing _roots first makes Obj create new objects instead of reusing those of the last
    /// build.
    /// </summary>
    static void Add(string name, Action build) => EngineLoop.Register(name, () =>
    {
        _roots.Clear();
        Obj("LocalizationManager").AddComponent<LocalizationManager>();
        Obj("MusicBG").AddComponent<AudioSource>();
        build();
    });

    // The object at a path from a root of the scene being built, made with its missing parents; objects under
    // the Canvas get a RectTransform.
    static GameObject Obj(string path)
    {
        string[] parts = path.Split('/');
        // A root is made once, and Canvas alone starts with a RectTransform.
        if (!_roots.TryGetValue(parts[0], out GameObject node))
            _roots[parts[0]] = node = parts[0] == "Canvas" ? new GameObject("Canvas", typeof(RectTransform)) : new GameObject(parts[0]);
        foreach (string part in parts.Skip(1))
        {
            Transform child = node.transform.Find(part);
            if (child == null)
            {
                // A child takes a RectTransform only when its parent has one, so everything under
                // Canvas is UI and nothing else is.
                child = new GameObject(part, node.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes).transform;
                // worldPositionStays false keeps the child at local zero under its parent instead
                // of keeping its world position.
                child.SetParent(node.transform, false);
            }
            node = child.gameObject;
        }
        return node;
    }

    static T Add<T>(string path) where T : Component
    {
        GameObject node = Obj(path);
        // An existing component is returned instead of a second one, so two calls on one path
        // share it. A different type on the same path is added to the same object, as with
        // MenuManager and its AudioSource.
        return node.GetComponent<T>() ?? node.AddComponent<T>();
    }

    static void Texts(params string[] paths) { foreach (string p in paths) Add<Text>(p); }
    static void Buttons(params string[] paths) { foreach (string p in paths) Add<Button>(p); }
    static void Wire(string path, UnityAction call) => Add<Button>(path).onClick.AddListener(call);
    static void Images(params string[] paths) { foreach (string p in paths) Add<Image>(p); }
    static void Off(params string[] paths) { foreach (string p in paths) Obj(p).SetActive(false); }

    /// <summary>
    /// Makes one named placeholder per name, in the given order.
    /// </summary>
    static T[] Assets<T>(params string[] names) where T : UnityEngine.Object, new() => names.Select(n => new T { name = n }).ToArray();

    /// <summary>
    /// The template is built as a root of the scene under construction before EngineLoop.Prefab
    /// receives it. Every child made under that root beforehand is part of it.
    /// </summary>
    static GameObject Prefab(string rootName) => EngineLoop.Prefab(Obj(rootName));

    static void MainMenu()
    {
        var menu = Add<MenuManager>("MenuManager");
        Add<AudioSource>("MenuManager");
        menu._clips = Assets<AudioClip>("button", "menu", "map", "deny", "buy");
        menu._themesPrefabs = Themes.Select(t => Prefab(t + "Theme")).ToArray();
        menu._themeClips = Assets<AudioClip>("Samurai music", "Viking music");
        menu._themeNamesArray = Themes;
        menu._levelsCount = LevelsCount;
        // There is one entry per theme in Themes order: Samurai has 0 stars and 0 coins, Viking 6
        // and 500.
        menu._starsRequired = new[] { 0, 6 };
        menu._coinsRequired = new[] { 0, 500 };
        menu._levelsUnderDevelop = LevelsUnderDevelop;

        Buttons("LevelButton");
        Obj("PagePoint");
        Texts("LevelButton/LevelNum");
        Obj("LevelButton/Lock");
        for (int i = 1; i <= 3; i++)
            Off("LevelButton/star " + i + "/StarFilled", "LevelButton/star " + i);
        Off("LevelButton/Work", "PagePoint/Checkmark");
        menu._levelButtonPrefab = Prefab("LevelButton");
        menu._pagePoint = Prefab("PagePoint");

        // Shared prefix, with its trailing slash, of every object in the settings panel.
        const string settings = "Canvas/Settings/Settings Container/";
        Texts("Canvas/Play Button/Text", "Canvas/Options Button/Text", "Canvas/Shop Button/Text", "Canvas/Level Select/Header/Text",
            "Canvas/Settings/Header/Text", settings + "Sound Slider/Title", settings + "Music Slider/Title", settings + "Quality Toggles/Title",
            settings + "JumpHelper/Title", "Canvas/ThemeRestriction/Title", "Canvas/ThemeRestriction/OrText",
            "Canvas/ThemeRestriction/StarsRequired", "Canvas/ThemeRestriction/BuyButton/btn/Text", "Canvas/Stars/Insert/amount",
            "Canvas/Coins/Insert/amount");
        // Each Wire adds a listener to the button's onClick. A lambda is needed wherever the
        // handler takes an argument.
        Wire("Canvas/Play Button", () => menu.OpenMenu("Level Select"));
        Wire("Canvas/Options Button", () => menu.OpenMenu("Settings"));
        Wire("Canvas/Shop Button", menu.PrepareToShop);
        Wire("Canvas/ThemeRestriction/BuyButton/btn", menu.BuyTheme);
        Wire("Canvas/ChangeEnvironment_Left", () => menu.ChangeTheme(false));
        Wire("Canvas/ChangeEnvironment_Right", () => menu.ChangeTheme(true));
        Wire("Canvas/Level Select/ArrowLeft", () => menu.ChangeLevelSelectorPage(false));
        Wire("Canvas/Level Select/ArrowRight", () => menu.ChangeLevelSelectorPage(true));
        Images("Canvas/RaycastBlocker", "Canvas/LoadBG", "Canvas/LoadBG/GameLogo");
        Add<Image>("Canvas/RaycastBlockerTheme").color = new Color(1, 1, 1, 0);
        Obj("Canvas/Level Select/RadioGroup");
        Obj("Canvas/Level Select/Grid");
        string[] qualities = { "Low", "Medium", "Max" };
        for (int i = 0; i < qualities.Length; i++)
        {
            // id copies i for the closure. The handler acts only when a toggle turns on, so
            // picking Medium calls ChangeQualityLevel(1) and a toggle turning off calls nothing.
            int id = i;
            Add<Toggle>(settings + "Quality Toggles/Quality/" + qualities[i]).onValueChanged.AddListener(on => { if (on) menu.ChangeQualityLevel(id); });
        }
        Add<Toggle>(settings + "JumpHelper/checkbox").onValueChanged.AddListener(menu.SetJumpHelper);
        var sound = Add<Slider>(settings + "Sound Slider/Slider");
        var music = Add<Slider>(settings + "Music Slider/Slider");
        // Both sliders are set to 1 before their listeners exist, so this setup never reaches the
        // menu's volume handlers.
        sound.value = music.value = 1;
        // The handlers receive the slider itself, not the new value v.
        sound.onValueChanged.AddListener(v => menu.ChangeSoundVolume(sound));
        music.onValueChanged.AddListener(v => menu.ChangeMusicBGVolume(music));
        foreach (string cover in new[] { "LoadToShop", "LoadToStore" })
            Obj("Canvas/" + cover).transform.localPosition = new Vector3(1500, 0, 0);
        // These panels are switched off last, after all their children exist, so the scene opens
        // with them hidden.
        Off("Canvas/RaycastBlocker", "Canvas/Settings", "Canvas/Level Select", "Canvas/ThemeRestriction", "Canvas/RaycastBlockerTheme");
    }

    static void ShopMenu()
    {
        var shop = Add<ShopManager>("ShopManager");
        Add<AudioSource>("ShopManager");
        shop._clips = Assets<AudioClip>("catalog", "change", "buy", "choose");
        shop._charactersMeshes = Assets<Mesh>("Ronin", "Ninja", "Viking");
        shop._charactersMaterials = Assets<Material>("Ronin", "Ninja", "Viking");
        // Per-character arrays, index 0 to 2 for Ronin, Ninja and Viking. The Viking character
        // costs 300, has 6 and 500 as its stars and coins required, and belongs to theme 1.
        shop._charactersPrice = new[] { 0, 100, 300 };
        shop._characterStarsRequired = new[] { 0, 0, 6 };
        shop._characterCoinsRequired = new[] { 0, 0, 500 };
        shop._characterTheme = new[] { 0, 0, 1 };
        shop._tricksAnimationClips = Assets<AnimationClip>("Salto", "Twist", "Cartwheel");
        // Trick prices follow the clip order: Salto 0, Twist 150, Cartwheel 400.
        shop._tricksPrice = new[] { 0, 150, 400 };
        Add<SkinnedMeshRenderer>("ShopCharacter/CharacterMesh");
        shop._shopCharacterPrefab = Prefab("ShopCharacter");
        Add<Animator>("ShopTrick").runtimeAnimatorController = new RuntimeAnimatorController { name = "Trick" };
        shop._shopTricksPrefab = Prefab("ShopTrick");

        Obj("Characters").transform.position = new Vector3(-7.5f, 0, 0);
        Obj("Tricks").transform.position = new Vector3(0, 0, 8);
        // Only characters and tricks 0 and 1 are placed, 2.5 apart. Under Characters at x -7.5,
        // character 1 lands at world x -5 and height 2.25.
        for (int i = 0; i < 2; i++)
        {
            var mesh = Add<SkinnedMeshRenderer>("Characters/ShopCharacter " + i + "/CharacterMesh");
            mesh.sharedMesh = shop._charactersMeshes[i];
            mesh.sharedMaterial = shop._charactersMaterials[i];
            Obj("Characters/ShopCharacter " + i).transform.localPosition = new Vector3(2.5f * i, 2.25f, 0);
            Add<Animator>("Tricks/ShopTrick " + i).runtimeAnimatorController = new RuntimeAnimatorController { name = "Trick" };
            Obj("Tricks/ShopTrick " + i).transform.localPosition = new Vector3(2.5f * i, 2.25f, 0);
        }

        Texts("Canvas/BuyButton/btn/Text", "Canvas/ChangeShopButton/btn/Text", "Canvas/BackButton/Text", "Canvas/CharacterRestriction/Title",
            "Canvas/CharacterRestriction/OrText", "Canvas/CharacterRestriction/StarsRequired", "Canvas/CharacterRestriction/BuyButton/btn/Text",
            "Canvas/Stars/Insert/amount", "Canvas/Coins/Insert/amount");
        // The buy button gets a Button here but no listener.
        Buttons("Canvas/BuyButton/btn");
        Wire("Canvas/BuyButton/StoreButton", shop.PrepareToStore);
        Wire("Canvas/ChangeShopButton/btn", shop.ChangeShop);
        Wire("Canvas/BackButton", shop.PrepareToMenu);
        Wire("Canvas/CharacterRestriction/BuyButton/btn", shop.BuyTheme);
        Images("Canvas/RaycastBlockerCharacter");
        foreach (string cover in new[] { "LoadToStore", "LoadToMenu" })
            Obj("Canvas/" + cover).transform.localPosition = new Vector3(1500, 0, 0);
        Off("Canvas/BuyButton/StoreButton", "Canvas/CharacterRestriction", "Canvas/RaycastBlockerCharacter");
    }

    static void StoreMenu()
    {
        // Both scripts sit on the same Store object.
        var purchaser = Add<PurchaserManager>("Store");
        var store = Add<StoreManager>("Store");
        Texts("Canvas/Coins/Insert/amount");
        for (int i = 0; i < 5; i++)
        {
            // pack copies i so each button keeps its own index, from Pack 0 calling BuyItem(0) up
            // to Pack 4 calling BuyItem(4).
            int pack = i;
            Wire("Canvas/Packs/Pack " + i, () => purchaser.BuyItem(pack));
            // StoreManager.Start writes each pack's price into these texts.
            Texts("Canvas/Packs/Pack " + i + "/Price");
        }
        Wire("Canvas/BackButton", store.PrepareToBack);
        // The back cover waits at local x 1500, and StoreManager.PrepareToBack slides it to 0 over
        // one second before leaving.
        Obj("Canvas/LoadToBack").transform.localPosition = new Vector3(1500, 0, 0);
    }

    static void Level(string theme, int n)
    {
        var game = Add<GameManager>("GameManager");
        Add<AudioSource>("GameManager");
        game._tricks = new List<int>();
        game._clips = Assets<AudioClip>("coins", "star", "load", "pause", "complete", "star 1", "star 3", "count", "counted", "button");

        GameObject camera = Obj("Main Camera");
        // The MainCamera tag is what Unity's Camera.main looks for.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<Recorder>();
        camera.AddComponent<CameraControllerScript>();
        camera.transform.position = new Vector3(0, 3, -10);

        Images("Canvas/ClipBG", "Canvas/ClipBG/GIF", "Canvas/PausePlayButton", "Canvas/PausePlayButton/Pause", "Canvas/PausePlayButton/Play",
            "Canvas/LevelComplete/Header", "Canvas/LevelComplete/Frame/Coins/MoneyPlatform/Image", "Canvas/LoadBG", "Canvas/LoadBG/GameLogo",
            "Canvas/Coins/icon");
        Add<ClipPlayerUI>("Canvas/ClipBG/ClipPlayerUI");
        Add<RawImage>("Canvas/ClipBG/ClipPlayerUI");
        Buttons("Canvas/ClipBG/GIF", "Canvas/PausePlayButton");
        Wire("Canvas/ClipBG/Export", game.SaveGIF);
        Wire("Canvas/ClipBG/Giphy", game.SendToGiphy);
        Wire("Canvas/ClipBG/Exit", game.MoveClipToCorner);
        Wire("Canvas/LevelComplete/Frame/Coins/AdsButton", game.ShowAds);
        Wire("Canvas/LevelComplete/ExitButton", () => game.PrepareToLoad(0));
        Wire("Canvas/LevelComplete/RestartButton", () => game.PrepareToLoad(1));
        Wire("Canvas/LevelComplete/NextLevelButton", () => game.PrepareToLoad(2));
        Texts("Canvas/LevelComplete/Header/Text", "Canvas/LevelComplete/Frame/Coins/MoneyPlatform/Text", "Canvas/Stars/Text",
            "Canvas/Coins/Text", "Canvas/Combos/TrickCount", "Canvas/Combos/TrickName", "Canvas/ExportWindow/Title");
        // The counters start at zero coins and 0 of 3 stars.
        Obj("Canvas/LevelComplete/Frame/Coins/MoneyPlatform/Text").GetComponent<Text>().text = "0";
        Obj("Canvas/Coins/Text").GetComponent<Text>().text = "0";
        Obj("Canvas/Stars/Text").GetComponent<Text>().text = "0/3";
        for (int i = 1; i <= 3; i++)
        {
            Images("Canvas/Stars/StarsIcons/Star " + i);
            Obj("Canvas/LevelComplete/Frame/Stars/Star " + i);
            Off("Canvas/LevelComplete/Frame/Stars/Star " + i + "/StarFilled");
        }
        Obj("Canvas/PauseFrame");
        Obj("Canvas/Stars/stretch");
        Obj("Canvas/Coins/stretch");
        Add<Slider>("Canvas/ExportWindow/Frame/progressBar");
        // Each of these starts hidden. LevelComplete and ExportWindow are turned off after their
        // children, so the inner buttons and frames stay off when a panel is turned on again.
        Off("Canvas/ClipBG/Giphy", "Canvas/ClipBG/Export", "Canvas/ClipBG/Exit", "Canvas/LevelComplete/Frame/Coins/AdsButton",
            "Canvas/LevelComplete/ExitButton", "Canvas/LevelComplete/RestartButton", "Canvas/LevelComplete/NextLevelButton",
            "Canvas/LevelComplete/Frame", "Canvas/LevelComplete", "Canvas/ExportWindow/Header/Save", "Canvas/ExportWindow/Header/Giphy",
            "Canvas/ExportWindow");

        // Four jump places: 1 keeps no spawn point, 2 is a trampoline, 3 ends the level.
        BoxCollider firstLanding = null;
        // The places sit 6 apart along x, at 0, 6, 12 and 18, and each landing is a 2 by 0.2 by 2
        // box.
        for (int i = 0; i < 4; i++)
        {
            string place = "Level/JumpPlaces/" + i;
            Obj(place).transform.position = new Vector3(6 * i, 0, 0);
            var landing = Add<BoxCollider>(place + "/Landing");
            landing.size = new Vector3(2, 0.2f, 2);
            // Only place 0's landing is on layer 11 and the rest are on layer 9. The player's
            // ground mask below covers both.
            landing.gameObject.layer = i == 0 ? 11 : 9;
            // Every landing but the last is tagged DeathCollider.
            landing.gameObject.tag = i == 3 ? "LevelEnd" : "DeathCollider";
            // Keeps the first landing made, place 0's, for the opening collision at the end.
            firstLanding = firstLanding ?? landing;
            Add<ParticleSystem>(place + "/Zone");
            // Obj makes CameraPos with a child named 1, and it is the parent that gets positioned.
            // The child, at local zero, ends at (6i, 3, -10), which is the camera's own start for
            // place 0.
            Obj(place + "/CameraPos/1").transform.parent.position = new Vector3(6 * i, 3, -10);
            // Spawn points sit 0.1 above their place, the same height as CharacterRoot.
            if (i != 1)
                Obj(place + "/SpawnPoint").transform.localPosition = new Vector3(0, 0.1f, 0);
        }
        Obj("Level/JumpPlaces/2/JumpForce/12");
        Obj("Level/JumpPlaces/3/LevelEnd");

        Obj("CharacterRoot").transform.position = new Vector3(0, 0.1f, 0);
        // A yaw of 90 turns the character's forward from +z to +x, the direction in which the
        // places run.
        Obj("CharacterRoot").transform.eulerAngles = new Vector3(0, 90, 0);
        GameObject character = Obj("CharacterRoot/Character");
        var player = character.AddComponent<PlayerControllerScript>();
        character.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "Character" };
        character.AddComponent<AudioSource>();
        character.AddComponent<Rigidbody>();
        character.AddComponent<CapsuleCollider>();
        Add<SkinnedMeshRenderer>("CharacterRoot/Character/Mesh");
        Obj("CharacterRoot/Character/ThrowingPoints").transform.localPosition = new Vector3(0, 0.9f, 0);
        player._pointsSprite = new SpriteRenderer[3];
        for (int i = 0; i < 3; i++)
        {
            player._pointsSprite[i] = Add<SpriteRenderer>("CharacterRoot/Character/ThrowingPoints/Point " + i);
            // Three hidden points ahead of the character at local z 0.5, 1.0 and 1.5, raised 0.9
            // with ThrowingPoints.
            player._pointsSprite[i].transform.localPosition = new Vector3(0, 0, 0.5f * (i + 1));
            player._pointsSprite[i].color = new Color(1, 1, 1, 0);
        }
        player._throwingPointsTransform = Obj("CharacterRoot/Character/ThrowingPoints").transform;
        player._jumpFX = Add<ParticleSystem>("CharacterRoot/Character/JumpFX");
        player._landingFX = Add<ParticleSystem>("CharacterRoot/Character/LandingFX");
        player._puppetMaster = Add<PuppetMaster>("PuppetMaster");
        player._puppetMaster.transform.position = new Vector3(0, 0.1f, 0);
        player._hips = Add<Rigidbody>("PuppetMaster/Hips");
        Add<PlayMakerFSM>("PuppetMaster/Hips");
        player._hips.transform.localPosition = new Vector3(0, 0.9f, 0);
        player._hips.transform.localEulerAngles = new Vector3(0, 0, 270);
        player._puppetMaster.targetRoot = character.transform;
        // targetRoot is the Character object, and the only muscle uses the hips body.
        player._puppetMaster.muscles = new[] { new Muscle { rigidbody = player._hips } };
        player._clips = Assets<AudioClip>("jump", "landing", "trick", "hit 1", "hit 2", "hit 3", "hit 4", "fall");
        // Bits 9 and 11 give 512 + 2048 = 2560, the two landing layers set above.
        player._whatIsGround = (1 << 9) | (1 << 11);
        player._swipeLength = 300;
        player._rotationSmoothnes = 1000;
        player._maxThrowingForce = 12;
        player._torqueForce = 10;

        var npc = Add<NormalNPCScript>("NPC");
        Add<Animator>("NPC");
        npc._statesCount = 3;

        // Only Samurai_0 gets the tutorial objects.
        if (theme == "Samurai" && n == 0)
        {
            var tutorial = Add<TutorialController>("TutorialController");
            var clear = new Color(1, 1, 1, 0);
            Add<SpriteRenderer>("Tutorial/Finger").color = clear;
            for (int i = 0; i < 3; i++)
                Add<SpriteRenderer>("Tutorial/Points/Arrow " + i).color = clear;
            tutorial._finger = Obj("Tutorial/Finger").transform;
            tutorial._points = Obj("Tutorial/Points").transform;
            Images("Canvas/TutorialText");
            foreach (string tap in new[] { "Canvas/TapLeft", "Canvas/TapLeft/Finger", "Canvas/TapRight", "Canvas/TapRight/Finger" })
                Add<Image>(tap).color = clear;
            tutorial._tapLeft = Obj("Canvas/TapLeft").transform;
            tutorial._tapRight = Obj("Canvas/TapRight").transform;
            tutorial._tutorialText = Add<Text>("Canvas/TutorialText/Text");
            tutorial._playerController = player;
            Texts("Canvas/HelperWindow/Title", "Canvas/HelperWindow/Frame/Text", "Canvas/HelperWindow/NoButton/Text", "Canvas/HelperWindow/YesButton/Text");
            // The No button passes 0 to SetJumpHelper and the Yes button passes 1.
            Wire("Canvas/HelperWindow/NoButton", () => tutorial.SetJumpHelper(0));
            Wire("Canvas/HelperWindow/YesButton", () => tutorial.SetJumpHelper(1));
            Images("Canvas/HelperRaycastBlocker");
            Off("Canvas/HelperWindow", "Canvas/HelperRaycastBlocker");
        }

        // The character's first contact with the first landing, as physics would deliver it on its first step.
        EngineLoop.AfterStart(() => character.SendMessage("OnCollisionEnter", new Collision(firstLanding)));
    }
}
