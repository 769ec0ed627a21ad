// The game's scenes, built in code as the Unity editor held them: objects, components and inspector wiring.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using static MenuSystemEvent;

/// <summary>
/// Builds each scene's objects in code, through callbacks registered with Engine and run when a
/// scene is loaded. The helpers below record every object they make by its full path in s_made.
/// Later steps in the same build use that record to reuse parents and look up components.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The controller test's scene index, outside the 0 to 41 range of the menu and the levels.
    /// </summary>
    public const int ControllerTest = 42;

    static string s_device, s_build;
    /// <summary>
    /// Level data, read once in Register. It is null when the data file is missing; level names
    /// then fall back to LevelNN and the level-select textures to an empty list.
    /// </summary>
    static Levels s_levels;
    /// <summary>
    /// Objects made in the current build, keyed by full slash path. Make uses it to reuse a parent
    /// instead of making a second one. Build clears it at both ends, so paths from one scene never
    /// carry into the next.
    /// </summary>
    static readonly Dictionary<string, GameObject> s_made = new Dictionary<string, GameObject>();

    // Registers scene 0 (persistent objects and the menu), 1 (the menu alone), 2-41 (levels 1-40) and 42.
    // The console build (device "ouya") enables the store; a "demo" or "beta" build marks the levels' GameLogic so;
    // the scenes do not depend on the controller.
    public static void Register(string device, string joystick, string build = null)
    {
        s_device = device ?? "desktop";
        s_build = build;
        // Level data is read once here, not on every load. Each level's scene name comes from the
        // entry whose Level matches, or else LevelNN; for example, level 7 without data is named
        // Level07 and registered as scene 8.
        Levels levels = s_levels = ReadLevels();
        Engine.RegisterScene(0, "Main", () => Build(() => { Persistent(); Menu(); }));
        Engine.RegisterScene(1, "Menu", () => Build(Menu));
        for (int n = 1; n <= 40; n++)
        {
            // Each iteration gets its own copy, so each lambda builds its own level rather than
            // the loop variable's final value.
            int level = n;
            LevelElementSerializable e = levels == null ? null : levels.LevelElements.FirstOrDefault(l => l.Level == n);
            Engine.RegisterScene(n + 1, e != null ? e.Name : string.Format("Level{0:00}", n), () => Build(() => Level(level)));
        }
        Engine.RegisterScene(ControllerTest, "TestController", () => Build(ControllerTestScene));
    }

    /// <summary>
    /// Runs a scene's builder. Then every object it made gets a material, sprite name or texture
    /// named after the object wherever none was set. Code that later reads those fields then finds
    /// a value, and show prints a recognisable name.
    /// </summary>
    static void Build(Action build)
    {
        s_made.Clear();
        build();
        // Blank placeholders where the editor held assets: materials, sprites and textures.
        foreach (GameObject go in s_made.Values)
        {
            // Only renderers with no materials get one. Those given a material through Mesh, Quad
            // or a direct assignment keep theirs.
            foreach (Renderer r in go.GetComponents<Renderer>()) if (r.sharedMaterials.Length == 0) r.sharedMaterial = Mat(go.name);
            foreach (UISprite u in go.GetComponents<UISprite>()) if (u.spriteName == null) u.spriteName = go.name;
            foreach (UITexture u in go.GetComponents<UITexture>()) if (u.mainTexture == null) u.mainTexture = Tex(go.name);
        }
        s_made.Clear();
    }

    // ---- helpers: an object at a path (parents made as needed) with its components

    static GameObject Make(string path, params Type[] components)
    {
        int cut = path.LastIndexOf('/');
        GameObject go = new GameObject(path.Substring(cut + 1));
        // A path without a slash gives cut -1 and becomes a root object. Making the same path
        // twice replaces the earlier entry in s_made.
        if (cut > 0)
        {
            string parent = path.Substring(0, cut);
            go.transform.parent = (s_made.ContainsKey(parent) ? s_made[parent] : Make(parent)).transform;
            go.transform.localPosition = Vector3.zero;
        }
        s_made[path] = go;
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// Makes the object with the listed components first, then adds T last and returns it.
    /// </summary>
    static T Add<T>(string path, params Type[] components) where T : Component
    {
        return Make(path, components).AddComponent<T>();
    }

    /// <summary>
    /// Looks up the exact full path made in this build. It throws KeyNotFoundException for a path
    /// not made yet.
    /// </summary>
    static T C<T>(string path) where T : Component { return s_made[path].GetComponent<T>(); }

    /// <summary>
    /// Sets the world position with z at zero and returns the object, so calls chain after Make.
    /// </summary>
    static GameObject At(this GameObject go, float x, float y)
    {
        go.transform.position = new Vector3(x, y, 0f);
        return go;
    }

    static GameObject Layer(this GameObject go, string layer)
    {
        go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    /// <summary>
    /// Deactivates and returns the object, for chaining like At and Layer.
    /// </summary>
    static GameObject Off(this GameObject go)
    {
        go.active = false;
        return go;
    }

    // A trigger zone of a layer, as the levels' volumes are.
    static GameObject Zone(string path, string layer, float x, float y, params Type[] components)
    {
        GameObject go = Make(path, components).Layer(layer).At(x, y);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(10f, 10f, 10f);
        box.isTrigger = true;
        return go;
    }

    /// <summary>
    /// The same box as Zone, but solid, for walls and obstacles that blobs collide with.
    /// </summary>
    static GameObject Solid(string path, string layer, float x, float y, params Type[] components)
    {
        GameObject go = Zone(path, layer, x, y, components);
        go.GetComponent<BoxCollider>().isTrigger = false;
        return go;
    }

    static SphereCollider Sphere(GameObject go, float radius, bool trigger)
    {
        SphereCollider c = go.AddComponent<SphereCollider>();
        c.radius = radius;
        c.isTrigger = trigger;
        return c;
    }

    static UILabel Label(string path, string text = "")
    {
        UILabel l = Add<UILabel>(path);
        l.text = text;
        return l;
    }

    /// <summary>
    /// The button switches its Background child among three sprite names and holds its text in a
    /// Label child. It returns the button's object, so the caller can chain Message on it.
    /// </summary>
    static GameObject Button(string path, string text)
    {
        UIImageButton b = Add<UIImageButton>(path);
        b.target = Add<UISprite>(path + "/Background");
        b.normalSprite = b.target.spriteName = "Button";
        b.hoverSprite = "ButtonHover";
        b.pressedSprite = "ButtonPressed";
        Label(path + "/Label", text);
        return b.gameObject;
    }

    /// <summary>
    /// The click is routed to the named function on target. The level HUD passes a null target
    /// here.
    /// </summary>
    static GameObject Message(GameObject button, GameObject target, string function)
    {
        UIButtonMessage m = button.AddComponent<UIButtonMessage>();
        m.target = target;
        m.functionName = function;
        return button;
    }

    static MeshRenderer Mesh(string path, string material)
    {
        MeshRenderer r = Add<MeshRenderer>(path);
        r.material = Mat(material);
        return r;
    }

    // Blank placeholders for the assets.
    static Material Mat(string name) { Material m = new Material(); m.name = name; return m; }
    static Texture Tex(string name) { Texture t = new Texture(); t.name = name; return t; }
    static AudioClip Sound(string name) { AudioClip c = new AudioClip(); c.name = name; return c; }

    /// <summary>
    /// The single clip is both the default and registered under its own name, so scripts can play
    /// it by name. Automatic play is off, so it waits for a script.
    /// </summary>
    static Animation Anim(GameObject go, string clip, float length)
    {
        Animation a = go.AddComponent<Animation>();
        a.clip = new AnimationClip();
        a.clip.name = clip;
        a.clip.length = length;
        a.AddClip(a.clip, clip);
        a.playAutomatically = false;
        return a;
    }

    /// <summary>
    /// Made in the scene like any object, then registered with Engine as a prefab.
    /// </summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        GameObject go = Make(name, components);
        Engine.Prefab(go);
        return go;
    }

    /// <summary>
    /// Reads Resources/name.bytes beside the program. A missing file throws during the build.
    /// </summary>
    static TextAsset Data(string name)
    {
        TextAsset t = new TextAsset();
        t.name = name;
        t.bytes = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", name + ".bytes"));
        return t;
    }

    /// <summary>
    /// Unlike Data, a missing Levels.bytes is tolerated and gives null. Otherwise the bytes are
    /// decrypted, read as ASCII and mapped from JSON into Levels.
    /// </summary>
    static Levels ReadLevels()
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Levels.bytes");
        byte[] json = File.Exists(file) ? CompressionManager.Decrypt(File.ReadAllBytes(file)) : null;
        return json == null ? null : LitJson.JsonMapper.ToObject<Levels>(System.Text.Encoding.ASCII.GetString(json));
    }

    // ---- scene 0: what persists across scenes

    static void Persistent()
    {
        // Its only purchasable is the unlock id that Host adds to the SDK catalogue. It is
        // registered as a prefab and then given to the Ouya component as its prefab reference.
        OuyaGameObject ogo = Add<OuyaGameObject>("OuyaGameObject");
        ogo.Purchasables = new List<string> { "Gravi_Unlock_Demo" };
        Engine.Prefab(ogo.gameObject);
        Add<Ouya>("Ouya").OuyaGameObjectPrefab = ogo.gameObject;

        AwardHandler awards = Add<AwardHandler>("AwardHandler");
        awards.AwardTextFile = Data("Awards");
        // The popup panel holds the header, text and icon, and carries the Animation. AwardIn is
        // its default clip and AwardOut is registered beside it by name.
        awards.AwardGameObject = Make("AwardHandler/Popup", typeof(UIPanel));
        awards.AwardHeader = Label("AwardHandler/Popup/Header");
        awards.AwardText = Label("AwardHandler/Popup/Text");
        awards.AwardImage = Add<UISprite>("AwardHandler/Popup/Icon");
        awards.Anim = Anim(awards.AwardGameObject, "AwardIn", 0.5f);
        awards.AnimateIn = awards.Anim.clip;
        awards.AnimateOut = new AnimationClip();
        awards.AnimateOut.name = "AwardOut";
        awards.AnimateOut.length = 0.5f;
        awards.Anim.AddClip(awards.AnimateOut, "AwardOut");

        FollowAudioListener music = Add<FollowAudioListener>("Music", typeof(AudioSource));
        music.MusicAudioSource = music.GetComponent<AudioSource>();
        music.PlayList = new List<ChapterAudio>();
        // Ten tracks, two per chapter from 1 to 5, in chapter order. The source starts on chapter
        // 1's first track at the component's MaxVolume.
        for (int chapter = 1; chapter <= 5; chapter++)
            for (int track = 1; track <= 2; track++)
                music.PlayList.Add(new ChapterAudio { chapter = chapter, clip = Sound(string.Format("Chapter{0}Track{1}", chapter, track)) });
        music.MusicAudioSource.clip = music.PlayList[0].clip;
        music.MusicAudioSource.volume = music.MaxVolume;

        // GarbageCollectionManager is internal to the game's assembly.
        Make("GarbageCollection", Type.GetType("GarbageCollectionManager, Game"));
    }

    // ---- scene 42: the controller test, with the console SDK's object it reads; loaded over scene 0 the
    // persistent one serves.
    static void ControllerTestScene()
    {
        // Loaded over scene 0, the persistent OuyaGameObject is found and reused. Loaded alone, a
        // new one is made so the test has one to read.
        if (GameObject.Find("OuyaGameObject") == null) Add<OuyaGameObject>("OuyaGameObject");
        Make("TestController", typeof(TestController));
    }

    // ---- scenes 0 and 1: the menu UI root with every panel (the handler shows them)

    static T Panel<T>(string name, MenuStates state) where T : Component
    {
        // Puts the panel under MenuRoot with a UIPanel and T. When T is a BasePanel, it also gets
        // its menu state and a Legend label child.
        T panel = Add<T>("MenuRoot/" + name, typeof(UIPanel));
        BasePanel b = panel as BasePanel;
        if (b != null)
        {
            b.MenuState = state;
            b.Legend = Make("MenuRoot/" + name + "/Legend", typeof(UILabel));
        }
        return panel;
    }

    static List<GameObject> Buttons(string parent, params string[] names)
    {
        // The digit prefixes 1 to 6 only order the names and are stripped from the shown text. For
        // example, "3Options" is labelled Options while its object keeps the full name in its
        // path.
        return names.Select(n => Button(parent + "/" + n, n.TrimStart('1', '2', '3', '4', '5', '6'))).ToList();
    }

    static void Menu()
    {
        Levels levels = s_levels;
        GameObject root = Make("MenuRoot", typeof(UIRoot), typeof(AudioSource), typeof(AudioAdjuster));
        MenuSystemHandler h = root.AddComponent<MenuSystemHandler>();
        // Only the ouya device enables the store. The StoreDisabled panel is built on every device
        // either way.
        h.StoreEnabled = s_device == "ouya";

        MainMenuPanel main = Panel<MainMenuPanel>("MainMenu", MenuStates.MAIN);
        main.MenuItems = Buttons("MenuRoot/MainMenu", "1Play", "2Levels", "3Options", "4Awards", "5Store", "6Exit");

        MainMenuPausePanel pause = Panel<MainMenuPausePanel>("PauseMenu", MenuStates.PAUSE);
        pause.MenuItems = Buttons("MenuRoot/PauseMenu", "1Resume", "2Restart", "3Levels", "4Awards", "5Options", "6Exit");

        LevelSelectPanel select = Panel<LevelSelectPanel>("LevelSelect", MenuStates.LEVELSELECT);
        select.LevelFile = Data("Levels");
        select.LevelElements = new List<LevelItem>();
        // Ten level buttons, each with a lock icon. LevelItem keeps only the button, looked up
        // again by path.
        for (int i = 1; i <= 10; i++)
        {
            string path = "MenuRoot/LevelSelect/Levels/Level" + i;
            Button(path, i.ToString());
            Add<UISprite>(path + "/LockIcon").spriteName = "Lock";
            select.LevelElements.Add(new LevelItem { Button = C<UIImageButton>(path) });
        }
        select.Chapters = Buttons("MenuRoot/LevelSelect/Chapters", "Chapter1", "Chapter2", "Chapter3", "Chapter4");
        select.LevelHeader = Label("MenuRoot/LevelSelect/Details/Header");
        select.LevelImage = Add<UITexture>("MenuRoot/LevelSelect/Details/Image");
        select.BestScore = Label("MenuRoot/LevelSelect/Details/BestScore");
        select.BestTime = Label("MenuRoot/LevelSelect/Details/BestTime");
        select.Collectable = Label("MenuRoot/LevelSelect/Details/Collectable");
        select.Deaths = Label("MenuRoot/LevelSelect/Details/Deaths");
        select.TotalDeaths = Label("MenuRoot/LevelSelect/Details/TotalDeaths");
        // One texture per level entry, named after its Default field. The list is empty when level
        // data is missing.
        select.LevelTextures = levels == null ? new List<Texture>() : levels.LevelElements.Select(l => Tex(l.Default)).ToList();

        AwardsPanel awards = Panel<AwardsPanel>("Awards", MenuStates.AWARDS);
        awards.AwardsFile = Data("Awards");
        awards.Grid = Add<UIGrid>("MenuRoot/Awards/Grid");
        awards.ScrollBar = Add<UIScrollBar>("MenuRoot/Awards/ScrollBar");
        awards.Awards = new List<GameObject>();
        // Twenty-six award slots, Award00 to Award25. Each slot has an icon, a black box, a title
        // and a description.
        for (int i = 0; i <= 25; i++)
        {
            string path = string.Format("MenuRoot/Awards/Grid/Award{0:00}", i);
            awards.Awards.Add(Make(path));
            Add<UISprite>(path + "/GraviIcon");
            Add<UISprite>(path + "/BlackBox").spriteName = "BlackBox";
            Label(path + "/Title");
            Label(path + "/Desc");
        }

        OptionsMenu(Panel<OptionsPanel>("Options", MenuStates.OPTIONS));

        StorePanel store = Panel<StorePanel>("Store", MenuStates.STORE);
        PurchaseProduct purchase = store.gameObject.AddComponent<PurchaseProduct>();
        // Buy sends OnPurchase to the store panel's own object, where PurchaseProduct also sits.
        // The thank-you screen starts inactive.
        store.BuyButton = Message(Button("MenuRoot/Store/Buy", "Buy"), store.gameObject, "OnPurchase");
        purchase.ButtonLabel = C<UILabel>("MenuRoot/Store/Buy/Label");
        purchase.PurchaseScreen = Make("MenuRoot/Store/Purchase", typeof(UILabel));
        purchase.ThankYouScreen = Make("MenuRoot/Store/ThankYou", typeof(UILabel)).Off();

        Panel<StoreDisabledPanel>("StoreDisabled", MenuStates.STORE);
        Label("MenuRoot/StoreDisabled/Message", "The store is not available on this device.");
        GameObject steam = Button("MenuRoot/StoreDisabled/Steam", "Steam");
        // The button sends OpenURL to itself, and the component added on the same object receives
        // it.
        Message(steam, steam, "OpenURL").AddComponent<ExitToSteam>();

        LevelCompletePanel complete = Panel<LevelCompletePanel>("LevelComplete", MenuStates.COMPLETE);
        complete.OptionButtons = Buttons("MenuRoot/LevelComplete", "Retry", "Levels", "Next");
        complete.LifeTimeDeathsAmount = Label("MenuRoot/LevelComplete/LifetimeDeathsAmount");
        complete.BestScoreAmount = Label("MenuRoot/LevelComplete/BestScoreAmount");
        complete.TimeAmount = Label("MenuRoot/LevelComplete/TimeAmount");
        complete.DeathsAmount = Label("MenuRoot/LevelComplete/DeathsAmount");
        complete.Collectible = Label("MenuRoot/LevelComplete/Collectible");
        complete.StarsOff = new List<GameObject>();
        complete.StarsOn = new List<GameObject>();
        // Four stars, each with a background and a lit sprite, kept at matching indexes in the two
        // lists.
        for (int i = 1; i <= 4; i++)
        {
            complete.StarsOff.Add(Make("MenuRoot/LevelComplete/Stars/Star" + i + "Background", typeof(UISprite)));
            complete.StarsOn.Add(Make("MenuRoot/LevelComplete/Stars/Star" + i, typeof(UISprite)));
        }
        complete.LegendJoystick = Make("MenuRoot/LevelComplete/LegendJoystick", typeof(UILabel));
        complete.LegendOther = Make("MenuRoot/LevelComplete/LegendOther", typeof(UILabel));

        JoystickPanel joystick = Panel<JoystickPanel>("JoystickPrompt", MenuStates.JOYSTICK);
        joystick.Buttons = Buttons("MenuRoot/JoystickPrompt", "No", "Yes");
        joystick.RememberCheckBox = Make("MenuRoot/JoystickPrompt/Remember", typeof(UICheckbox));
        Label("MenuRoot/JoystickPrompt/Remember/Label", "Remember my choice");

        GameOverPanel end = Panel<GameOverPanel>("EndGame", MenuStates.ENDGAME);
        end.Button = Button("MenuRoot/EndGame/Menu", "Menu");

        // The handler gets each panel's UIPanel. Options and StoreDisabled are looked up by path,
        // since their typed components are not kept in locals here.
        h.MainMenuPanel = main.GetComponent<UIPanel>();
        h.MainMenuPausePanel = pause.GetComponent<UIPanel>();
        h.LevelSelectPanel = select.GetComponent<UIPanel>();
        h.AwardsPanel = awards.GetComponent<UIPanel>();
        h.OptionsMenuPanel = C<UIPanel>("MenuRoot/Options");
        h.StorePanel = store.GetComponent<UIPanel>();
        h.StoreDisabledPanel = C<UIPanel>("MenuRoot/StoreDisabled");
        h.LevelCompletePanel = complete.GetComponent<UIPanel>();
        h.JoystickDetectedPanel = joystick.GetComponent<UIPanel>();
        h.EndGamePanel = end.GetComponent<UIPanel>();
        // The load screen is also a child of MenuRoot, so the loop below hides it with the panels.
        h.LoadPanel = Add<UIPanel>("MenuRoot/LoadScreen");
        h.LoadTexture = Add<UITexture>("MenuRoot/LoadScreen/Texture");
        h.LoadScreenTextures = new List<Texture> { Tex("Load1"), Tex("Load2"), Tex("Load3") };
        // Every panel waits hidden; the handler shows the one its state asks for.
        foreach (Transform panel in Enumerable.Range(0, root.transform.childCount).Select(i => root.transform.GetChild(i)))
            panel.gameObject.active = false;
    }

    // The options tabs, and their elements in the order OptionsPanel indexes them.
    static void OptionsMenu(OptionsPanel o)
    {
        const string P = "MenuRoot/Options/";
        o.TabButtons = Buttons(P + "Tabs", "Video", "Audio", "Input");
        o.VideoLabelPanel = Make(P + "VideoLabels", typeof(UILabel));
        o.VideoControlsPanel = Make(P + "VideoControls");
        o.VideoTabInputElements = new List<GameObject>();
        // Four quality boxes and Fullscreen, with QualityHigh and Fullscreen checked at start. The
        // resolution popup and Apply follow, giving seven video elements in that order.
        string[] quality = { "QualityLow", "QualityMedium", "QualityHigh", "QualityUltra", "Fullscreen" };
        foreach (string q in quality)
        {
            GameObject box = Make(P + "VideoControls/" + q, typeof(UICheckbox));
            box.GetComponent<UICheckbox>().isChecked = q == "QualityHigh" || q == "Fullscreen";
            Label(P + "VideoControls/" + q + "/Label", q);
            o.VideoTabInputElements.Add(box);
        }
        UIPopupList popup = Add<UIPopupList>(P + "VideoControls/ResolutionPopup");
        // Items list every Screen resolution as "W x H". The selection is the current size written
        // the same way, so it can match an item.
        popup.items = Screen.resolutions.Select(r => string.Format("{0} x {1}", r.width, r.height)).ToList();
        popup.selection = string.Format("{0} x {1}", Screen.width, Screen.height);
        Label(P + "VideoControls/ResolutionPopup/Label", popup.selection);
        o.VideoTabInputElements.Add(popup.gameObject);
        o.VideoTabInputElements.Add(Button(P + "VideoControls/Apply", "Apply"));

        o.AudioLabelPanel = Make(P + "AudioLabels", typeof(UILabel));
        o.AudioContolsPanel = Make(P + "AudioControls");
        o.AudioTabInputElements = new List<GameObject>();
        // Master, SFX and Music sliders, each calling On<Name>SliderChange on the options object,
        // for example OnSFXSliderChange. The three slider fields below read this list at indexes
        // 0, 1 and 2.
        foreach (string s in new[] { "Master", "SFX", "Music" })
        {
            UISlider slider = Add<UISlider>(P + "AudioControls/" + s);
            slider.thumb = Make(P + "AudioControls/" + s + "/Thumb", typeof(UIImageButton)).transform;
            slider.eventReceiver = o.gameObject;
            slider.functionName = "On" + s + "SliderChange";
            o.AudioTabInputElements.Add(slider.gameObject);
        }
        o.MasterSlider = o.AudioTabInputElements[0].GetComponent<UISlider>();
        o.SFXSlider = o.AudioTabInputElements[1].GetComponent<UISlider>();
        o.MusicSlider = o.AudioTabInputElements[2].GetComponent<UISlider>();
        Message(Button(P + "AudioControls/Apply", "Apply"), o.gameObject, "ApplyVolumeSettings");

        o.InputPanel = Make(P + "Input");
        o.Controller = Make(P + "Input/Controller", typeof(UILabel));
        o.Desktop = Make(P + "Input/Desktop", typeof(UILabel));
        o.Touch = Make(P + "Input/Touch", typeof(UILabel));
    }

    // ---- scenes 2-41: a level; 41 also holds the boss

    static List<GameObject> Fields(string name)
    {
        // Five particle prefabs named name0 to name4. The same list is shared by the player, its
        // pieces and the boss.
        return Enumerable.Range(0, 5).Select(i => Prefab(name + i, typeof(ParticleSystem))).ToList();
    }

    static List<DeathAnimation> Deaths(params string[] names)
    {
        // One death animation per name, each with a particle prefab of that name. The boss's list
        // has no AcidDeath.
        return names.Select(n => new DeathAnimation { name = n, prefab = Prefab(n, typeof(ParticleSystem)) }).ToList();
    }

    // A blob: body, collider, skin, and its influence collider (the field pieces pull with).
    static GameObject Blob(string path, string layer, float size)
    {
        // The body sphere has radius 0.5 and scales with size, so a size-8 blob has a world radius
        // of 4. The InfluenceCollider child is a radius-1.5 trigger on its own layer and scales
        // with its parent.
        GameObject go = Make(path, typeof(Rigidbody), typeof(MeshRenderer)).Layer(layer);
        Sphere(go, 0.5f, false);
        go.transform.localScale = new Vector3(size, size, size);
        Sphere(Make(path + "/InfluenceCollider").Layer("InfluenceCollider"), 1.5f, true);
        return go;
    }

    static PlayerMatter Matter(string path, string layer, float size, List<GameObject> fields)
    {
        // A player blob: Blob plus PlayerMatter wired to its influence child, three particle
        // effects and two sounds. Both field lists are the same shared list.
        PlayerMatter m = Blob(path, layer, size).AddComponent<PlayerMatter>();
        m.InfluenceCollider = s_made[path + "/InfluenceCollider"];
        m.ParticleEffect = Make(path + "/ParticleEffect", typeof(ParticleSystem));
        m.ProjectileEffect = Make(path + "/ProjectileEffect", typeof(ParticleSystem));
        m.PlayerEffect = Make(path + "/PlayerEffect", typeof(ParticleSystem));
        m.ImpactSound = Sound("Impact");
        m.BumpedSFX = Sound("Bumped");
        m.gravityFieldsIn = m.gravityFieldsPolarity = fields;
        return m;
    }

    static void Level(int n)
    {
        List<GameObject> fields = Fields("GravityField");

        // The camera rig follows the blob; zoom moves the camera within it.
        CameraFollow follow = Add<CameraFollow>("CameraRig");
        GameObject cam = Make("CameraRig/Main Camera", typeof(Camera), typeof(AudioSource), typeof(AudioListener));
        cam.tag = "MainCamera";
        triggerCameraSwitchLerp lerp = cam.AddComponent<triggerCameraSwitchLerp>();
        // The camera lerp moves between these two markers and is left disabled, so something else
        // must enable it.
        lerp.startMarker = Make("CameraMarkers/Start").At(0f, 20f).transform;
        lerp.endMarker = Make("CameraMarkers/End").At(40f, 30f).transform;
        lerp.target = cam.transform;
        lerp.enabled = false;

        // The HUD (before GameLogic, so it hears the level start).
        GameHUD hud = Add<GameHUD>("GameHUD", typeof(UIPanel));
        hud.LevelLabel = Label("GameHUD/LevelLabel");
        Label("GameHUD/LevelTime");
        Label("GameHUD/LevelScore");
        UILabel fps = Label("GameHUD/FPS");
        fps.material = Mat("HUDFont");
        fps.gameObject.AddComponent<HUDFPS>().NGUIText = fps;
        UIPanel touch = Add<UIPanel>("GameHUD/TouchUI");
        UIJoystick move = Add<UIJoystick>("GameHUD/TouchUI/MoveThumbStick");
        UIJoystick aim = Add<UIJoystick>("GameHUD/TouchUI/AimThumbStick");
        // The two touch buttons send their messages with no target set.
        Message(Button("GameHUD/TouchUI/Retract", "Retract"), null, "OnRetractClick");
        Message(Button("GameHUD/TouchUI/ShotToggle", "Shot"), null, "SetShotToggle");

        // The player: entity, main blob, core (aim, influence, meter, eye, text) and the pieces' parent.
        Make("SpawnPoint").At(0f, 5f);
        PlayerEntity pe = Add<PlayerEntity>("Player/Entity");
        // The main blob is built at MaxSize (8), and the core's trigger sphere also gets radius
        // MaxSize.
        pe.MaxSize = 8f; pe.MinSize = 2f; pe.SizeIncrement = 1f;
        pe.MaxSpeed = 20f; pe.Acceleration = 1f; pe.Deceleration = 3.5f;
        pe.AimSpeed = 1f; pe.AimRangeMin = 0.4f; pe.AimRangeMax = 1f;
        pe.MainBlob = Matter("Player/MainBlob", "Player", pe.MaxSize, fields);
        pe.MainBlob.gameObject.At(0f, 5f);
        // The main blob's influence collider starts off; pieces keep theirs on.
        pe.MainBlob.InfluenceCollider.Off();
        pe.Core = Add<PlayerCore>("Player/Core", typeof(Rigidbody), typeof(AudioSource), typeof(AudioAdjuster)); // a body, so its trigger meets the pieces' fields
        pe.Core.gameObject.Layer("Core").At(0f, 5f);
        Sphere(pe.Core.gameObject, pe.MaxSize, true);
        pe.CoreAudioSource = pe.Core.GetComponent<AudioSource>();
        pe.CoreAudioSource.volume = 0.1f;
        pe.ShootSound = Sound("Shoot");
        pe.Core.AimPivot = Make("Player/Core/AimPivot");
        pe.AimObject = Make("Player/Core/AimPivot/Aim", typeof(MeshRenderer)).transform;
        pe.Influence = Add<PlayerInfluence>("Player/Core/Influence");
        pe.Core.Influence = pe.Influence.gameObject;
        pe.InfluenceObjectDisplay = Make("Player/Core/Influence/Display");
        pe.Core.ProgressBar = Make("Player/Core/ProgressBar");
        pe.GUIHud = Add<UISlider>("Player/Core/ProgressBar/Meter");
        pe.Core.EyeTexture = Add<UITexture>("Player/Core/Eye");
        pe.EntityText = pe.Core.NGUILabel = Label("Player/Core/Text");
        pe.Core.MainCamera = cam;
        pe.Pieces = Make("Player/Pieces").transform;
        // The template for split pieces: a size-1 blob on the Matter layer, registered as a
        // prefab. It is made at the root path SubMatter, not under Player.
        pe.PrefabPlayerMatter = Matter("SubMatter", "Matter", 1f, fields);
        Engine.Prefab(pe.PrefabPlayerMatter.gameObject);
        pe.gravityFieldsIn = pe.gravityFieldsOut = fields;
        pe.SpawnEffect = Prefab("SpawnEffect", typeof(ParticleSystem));
        follow.Player = pe.MainBlob.transform;
        follow.Height = 5f;

        // Shared materials, checkpoints (Id 0 is the spawn point), the collectable and the finish.
        MultiSwitchMetaRef meta = Add<MultiSwitchMetaRef>("MetaRef");
        // Fills every public field of MultiSwitchMetaRef by reflection. Material fields get a
        // material and the rest a particle prefab, each named after the field without its first
        // two characters; for example, m_switchPanelDefault gives switchPanelDefault.
        foreach (System.Reflection.FieldInfo f in typeof(MultiSwitchMetaRef).GetFields())
            f.SetValue(meta, f.FieldType == typeof(Material) ? (object)Mat(f.Name.Substring(2)) : Prefab(f.Name.Substring(2), typeof(ParticleSystem)));
        // Checkpoint Id 0 is the spawn point. Ids 1 and 2 are the checkpoint triggers at x 100 and
        // 200, each raising its own flag.
        pe.CheckPoints = new List<PlayerCheckpoint> { new PlayerCheckpoint { Id = 0, checkpoint = s_made["SpawnPoint"] } };
        for (int i = 1; i <= 2; i++)
        {
            string cp = "Checkpoint" + i;
            Make(cp).At(100f * i, 5f);
            Mesh(cp + "/Mesh", "checkpoint_off");
            AnimateOnTarget a = Zone(cp + "/CheckpointTrigger", "Checkpoint", 100f * i, 5f, typeof(AnimateOnTarget)).GetComponent<AnimateOnTarget>();
            a.MetaRef = meta;
            a.Animations = new List<Animation> { Anim(Make(cp + "/Flag"), "CheckpointFlagRaise", 1f) };
            a.TargetTrails = new List<GameObject>();
            pe.CheckPoints.Add(new PlayerCheckpoint { Id = i, checkpoint = a.gameObject });
        }
        // The collectable is tied to Checkpoint1. Its pickup is a radius-1 trigger on the
        // ScoreItem layer at x 50.
        Add<Collectable>("Collectable").Checkpoint = s_made["Checkpoint1"];
        s_made["Collectable"].At(50f, 5f);
        Sphere(Make("Collectable/Pickup", typeof(MeshRenderer)).Layer("ScoreItem").At(50f, 5f), 1f, true);
        // The Win zone lies at x 300, beyond both checkpoints, on the same Checkpoint layer.
        Zone("Win", "Checkpoint", 300f, 5f);

        // A hazard of every kind: the death type comes from the collider's parent or grandparent name.
        string[] hazards = { "Spikes", "Acid", "Base", "Grinder", "Burner", "Tesla" };
        // Hazard parents stand 20 units apart, from x 20 to 120. The Grinder and Burner colliders
        // are grandchildren of the named parent; the others are direct children.
        for (int i = 0; i < hazards.Length; i++) Make(hazards[i]).At(20f * (i + 1), 0f);
        Zone("Spikes/Collider", "InstantDeath", 20f, 0f);
        Zone("Acid/Collider", "InstantDeath", 40f, 0f);
        Zone("Base/Collider", "InstantDeath", 60f, 0f);
        RotateObject grinder = s_made["Grinder"].AddComponent<RotateObject>();
        grinder.Target = Make("Grinder/Blades", typeof(MeshRenderer)).transform;
        grinder.speed = 180f;
        Zone("Grinder/Blades/Collider", "InstantDeath", 80f, 0f);
        OnOffEmitter burner = Add<OnOffEmitter>("Burner/FireEmitter");
        burner.ColliderObj = Zone("Burner/FireEmitter/Flame", "InstantDeath", 100f, 0f).GetComponent<Collider>();
        burner.OnParticlePrefabs = new List<ParticleSystem> { Add<ParticleSystem>("Burner/FireEmitter/Fire") };
        OnOffEmitter tesla = s_made["Tesla"].AddComponent<OnOffEmitter>();
        tesla.ColliderObj = Zone("Tesla/Arc", "InstantDeath", 120f, 0f).GetComponent<Collider>();
        Add<ParticleSystem>("Tesla/Spark");
        // Tesla's particle list is empty; its Spark is only a child object.
        tesla.OnParticlePrefabs = new List<ParticleSystem>();
        tesla.BatteryLight = Add<UISlider>("Tesla/Battery");
        tesla.PanelColor = OnOffEmitter.PanelColors.BLUE;
        foreach (string e in new[] { "Burner/FireEmitter", "Tesla" })
        {
            C<OnOffEmitter>(e).MetaRef = meta;
            // Both switch panels get the same two MetaRef materials, which were filled above.
            Mesh(e + "/mesh_panel", "switchPanelDefault").materials = new[] { meta.m_switchPanelDefault, meta.m_switchMatDefault };
        }

        // The objects that are put back on respawn.
        GameObject bounds = Make("Bounds").At(150f, 20f);
        bounds.transform.localScale = new Vector3(400f, 100f, 10f);
        bounds.AddComponent<MeshRenderer>();
        GameObject crate = Solid("_Interactives/Crate", "Moveable", 30f, 5f, typeof(Rigidbody), typeof(MeshRenderer), typeof(KeepInBounds));
        // The crate is kept inside the Bounds renderer, a 400 by 100 box centred at (150, 20).
        crate.GetComponent<KeepInBounds>().m_boundsTarget = bounds.GetComponent<MeshRenderer>();
        GameObject platform = Solid("_Interactives/Platform", "Default", 160f, 10f, typeof(Rigidbody));
        platform.tag = "Platform";
        // Its clip's curves moved it; the stand-in's clips have none, so its body's velocity does.
        platform.GetComponent<Rigidbody>().velocity = new Vector3(2f, 0f, 0f);
        Animation ride = Anim(platform, "PlatformMove", 4f);
        // Plays and loops from the start.
        ride.playAutomatically = true;
        ride.wrapMode = WrapMode.Loop;
        Animation door = Anim(Make("_Interactives/Door", typeof(MeshRenderer)), "DoorOpen", 1f);
        List<Animation> lifts = new List<Animation> { Anim(Make("_Interactives/Lift1"), "LiftUp", 1f), Anim(Make("_Interactives/Lift2"), "LiftUp", 1f) };

        // Environment.
        Zone("GravityUp", "Gravity", 170f, 5f, typeof(Gravity), typeof(ShowCollider));
        // The second gravity zone is set to the Negative layer; the first keeps its default.
        Zone("GravityDown", "Gravity", 175f, 5f, typeof(Gravity), typeof(ShowCollider)).GetComponent<Gravity>().Layer = Gravity.GravityLayer.Negative;
        Zone("Slippery", "SurfaceTension", 180f, 0f, typeof(SurfaceTension));
        Zone("Ramp", "Ramp", 185f, 0f);
        Solid("NonStick", "SurfaceTension", 190f, 10f, typeof(SurfaceTension)).GetComponent<SurfaceTension>().Layer = SurfaceTension.SurfaceLayer.NonStick;
        Solid("Wall", "Default", 195f, 10f);
        Solid("BounceWall", "Bounce", 200f, 10f);
        Solid("Grate", "Default", 205f, 5f, typeof(SeparateMatter), typeof(ShowCollider));
        // The grate's target is 35 units above it.
        C<SeparateMatter>("Grate").grateTarget = Make("Grate/Target").At(205f, 40f).transform;
        Zone("ReversePolarity", "ReversePolarity", 210f, 20f, typeof(ReversePolarity));
        Zone("Inhibitor", "Inhibited", 215f, 20f);
        Zone("Unparent", "Default", 165f, 10f, typeof(Unparent));
        // The sign's forced scale is x 2 and y 3.
        Add<ForceScale>("Sign", typeof(MeshRenderer)).x = 2f;
        C<ForceScale>("Sign").y = 3f;

        // Switches and triggers.
        AnimateOnTarget sw = Zone("Switch", "Default", 220f, 0f, typeof(AnimateOnTarget)).GetComponent<AnimateOnTarget>();
        sw.Animations = new List<Animation> { door };
        sw.MetaRef = meta;
        sw.RevertOnReset = true;
        sw.CheckPoint = s_made["Checkpoint2"];
        sw.TargetTrails = new List<GameObject> { Make("Trail") };
        Mesh("Trail/Straight/Mesh", "switchTrimLighting");
        Mesh("Trail/Angle/Mesh", "switchTrimLightingAngle");
        TriggerDelayedAnimationList list = Zone("AnimationTrigger", "Default", 230f, 0f, typeof(TriggerDelayedAnimationList)).GetComponent<TriggerDelayedAnimationList>();
        list.Animations = lifts;
        // Both lifts are started from this trigger with a 0.5 delay.
        list.AnimationDelay = 0.5f;
        triggerMaterialSwap swap = Zone("MaterialSwap", "Default", 240f, 0f, typeof(triggerMaterialSwap)).GetComponent<triggerMaterialSwap>();
        swap.objectTransform = Mesh("Screen", "ScreenOff").transform;
        swap.NewMaterial = Mat("ScreenOn");
        Zone("CameraLerp", "Default", 250f, 0f, typeof(triggerLerp));
        Zone("AwardTrigger", "Default", 255f, 0f, typeof(AwardTriggerCustom)).GetComponent<AwardTriggerCustom>().aState = AwardTriggerCustom.Award22States.UP;

        // An enemy, sounds, and the look of things.
        DeleteOnCollision enemy = Add<DeleteOnCollision>("Enemy", typeof(Rigidbody), typeof(MeshRenderer));
        enemy.gameObject.At(15f, 10f); // within a shot's reach of the spawn point (matter kills it within 15 units)
        enemy.TargetGameObject = enemy.transform;
        enemy.TargetRigidBody = enemy.GetComponent<Rigidbody>();
        // A solid radius-2 sphere, set as the enemy's target collider.
        enemy.TargetCollider = Sphere(enemy.gameObject, 2f, false);
        AudioOnTrigger chime = Zone("AudioTrigger", "Default", 270f, 0f, typeof(AudioSource), typeof(AudioOnTrigger)).GetComponent<AudioOnTrigger>();
        chime.AudioSrc = chime.GetComponent<AudioSource>();
        chime.AudioSrc.clip = Sound("Chime");
        chime.AudioSrc.volume = 0.5f;
        // The chime plays at half volume, once.
        chime.PlayOnce = true;
        Solid("Bumper", "Default", 275f, 0f, typeof(SoundEffectOnCollision)).GetComponent<SoundEffectOnCollision>().Clips = new[] { Sound("Bump1"), Sound("Bump2") };
        Add<FacePlayer>("Spectator", typeof(MeshRenderer)).gameObject.At(280f, 20f);
        SpriteSheet sheet = Add<SpriteSheet>("Torch", typeof(MeshRenderer));
        // A 4 by 2 sheet of frames at 10 frames per second.
        sheet._uvTieX = 4; sheet._uvTieY = 2; sheet._fps = 10;
        Add<ScrollingUVs>("Conveyor", typeof(MeshRenderer)).uvAnimationRate = new Vector2(0.5f, 0f);
        C<MeshRenderer>("Conveyor").material = Mat("Conveyor");
        Quad("Poster").AddComponent<UVManipulate>().Rotation = 90f;
        MeshMerger merger = Add<MeshMerger>("Machine");
        // The filter list is empty, while the two quads are children of the machine.
        merger.meshFilters = new MeshFilter[0];
        Quad("Machine/PartA");
        Quad("Machine/PartB");
        RenderQueue queue = Add<RenderQueue>("Glass", typeof(MeshRenderer));
        // Glass's renderer gets the same material instance that is listed at order 3000.
        queue.Materials = new List<RenderQueueMap> { new RenderQueueMap { Order = 3000, Material = Mat("Glass") } };
        C<MeshRenderer>("Glass").material = queue.Materials[0].Material;

        // Only level 40 (scene 41) gets the boss, built before GameLogic like the rest of the
        // level.
        if (n == 40) Boss(fields);

        // GameLogic last, as the scene's director.
        GameLogic gl = Add<GameLogic>("GameLogic");
        gl.player = s_made["Player"].transform;
        gl.playerEntity = pe;
        // Only the exact strings "demo" and "beta" set these flags. A null build, the full game,
        // leaves both false.
        gl.IsDemo = s_build == "demo";
        gl.IsBeta = s_build == "beta";
        gl.SpawnPoint = s_made["SpawnPoint"].transform;
        // Six player death animations, in this order.
        gl.DeathAnimations = Deaths("SpikeDeath", "FireDeath", "TeslaDeath", "GrindDeath", "AcidDeath", "BaseDeath");
        gl.TouchUI = touch;
        gl.touchJoysticks = new[] { move, aim };
        gl.CoinScore = Label("GameHUD/CoinScore");
        gl.DeathCount = Label("GameHUD/DeathCount");
    }

    /// <summary>
    /// A unit quad from (0, 0) to (1, 1) facing negative z, as two triangles, with UVs matching its
    /// corners and a material named after the object.
    /// </summary>
    static GameObject Quad(string path)
    {
        MeshFilter f = Add<MeshFilter>(path);
        Mesh m = new Mesh();
        m.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0) };
        m.normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
        m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        m.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        f.mesh = m;
        f.gameObject.AddComponent<MeshRenderer>().material = Mat(f.name);
        return f.gameObject;
    }

    // The boss (level 40): entity, main blob with its state graph, core with eye, pieces; its spawn and goal
    // points and the door its death opens.
    static void Boss(List<GameObject> fields)
    {
        BossEntity boss = Add<BossEntity>("Boss/Entity", typeof(AudioSource));
        // The boss moves with the player's settings but has MaxSize 10.
        boss.MaxSize = 10f; boss.MinSize = 2f; boss.SizeIncrement = 1f;
        boss.MaxSpeed = 20f; boss.Acceleration = 1f; boss.Deceleration = 3.5f; boss.AimSpeed = 1f;
        // The boss spawns at x 150, and its main blob and core are placed there too. BossPoint at
        // x 120 is only placed here.
        boss.SpawnPoint = Make("BossSpawn").At(150f, 5f).transform;
        Make("BossPoint").At(120f, 5f);
        boss.DoorToOpenOnWin = Make("BossDoor");
        // The door's animation sits on its child; the boss holds the parent.
        Anim(Make("BossDoor/Door"), "BossDoorOpen", 2f);
        boss.AudioSrc = boss.GetComponent<AudioSource>();
        boss.DeathClip = Sound("BossDeath");
        boss.DeathAnimations = Deaths("SpikeDeath", "FireDeath", "TeslaDeath", "GrindDeath", "BaseDeath");
        boss.gravityFieldsIn = fields;
        boss.MainBlob = BossBlob("Boss/MainBlob", boss.MaxSize, fields);
        // Only the main blob carries a PlayMakerFSM, whose last event the show command prints.
        boss.MainBlob.gameObject.AddComponent<PlayMakerFSM>();
        boss.MainBlob.gameObject.At(150f, 5f);
        boss.MainBlob.InfluenceCollider.Off();
        // The boss's piece template: a size-1 boss blob registered as a prefab.
        boss.PrefabPlayerMatter = BossBlob("BossMatter", 1f, fields);
        Engine.Prefab(boss.PrefabPlayerMatter.gameObject);
        boss.Core = Add<BossCore>("Boss/Core", typeof(Rigidbody)); // a body, as the player's core has
        // Tagged Boss like the boss's blobs.
        boss.Core.gameObject.tag = "Boss";
        boss.Core.gameObject.At(150f, 5f);
        Sphere(boss.Core.gameObject, boss.MaxSize, true);
        boss.Core.AimPivot = Make("Boss/Core/AimPivot");
        boss.AimObject = Make("Boss/Core/AimPivot/Aim", typeof(MeshRenderer)).transform;
        boss.Core.Influence = Make("Boss/Core/Influence");
        boss.InfluenceObjectDisplay = Make("Boss/Core/Influence/Display");
        boss.Core.EyeTexture = Add<UITexture>("Boss/Core/Eye");
        boss.Core.Eye = boss.Core.EyeTexture.gameObject;
        boss.Pieces = Make("Boss/Pieces").transform;
    }

    /// <summary>
    /// Like Matter, but with BossMatter, on the Player layer and tagged Boss, without effects or
    /// sounds.
    /// </summary>
    static BossMatter BossBlob(string path, float size, List<GameObject> fields)
    {
        BossMatter m = Blob(path, "Player", size).AddComponent<BossMatter>();
        m.gameObject.tag = "Boss";
        m.InfluenceCollider = s_made[path + "/InfluenceCollider"];
        m.gravityFieldsIn = m.gravityFieldsPolarity = fields;
        return m;
    }
}
