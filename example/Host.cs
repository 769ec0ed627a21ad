// The Unity player's part: the device and controller, the start, and the commands that play the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using static OuyaSDK;

/// <summary>
/// Holds one session at a time in static state. Start resets the engine and SDK and loads the first
/// scene. Each later Execute call then parses one command, drives Engine, input and UI calls, and
/// writes what it reports to the current output writer.
/// </summary>
public static class Host
{
    /// <summary>
    /// The current writer for command results and forwarded Debug log lines. Start and Execute
    /// replace it, so an Execute call with a null writer keeps writing to the one set before.
    /// </summary>
    static TextWriter s_out = Console.Out;
    /// <summary>
    /// The last URL seen in Application.OpenedURL. Execute compares against it after every command,
    /// so each newly opened URL is printed once.
    /// </summary>
    static string s_url;

    // device: "desktop", "ouya" or "android"; joystick: a connected controller's name, or null; prefs: the
    // PlayerPrefs file, or null; build: "demo" or "beta" for those builds, or null for the full game; scene: the
    // scene built and started first, as the editor plays one scene (0: the persistent objects and the menu).
    public static void Start(string device = "desktop", string joystick = null, string prefs = null, TextWriter output = null, string build = null, int scene = 0)
    {
        s_out = output ?? Console.Out;
        // Engine and SDK state is static, so clearing it here lets Start run again in the same
        // process for a new session without leftovers from the last one.
        Engine.Reset();
        OuyaSDK.Reset();
        MenuSystemHandler.OverrideJoystick = false;
        // Both award fields are static and survive scene loads, so one chained assignment sets
        // them both to NONE.
        AwardTriggerCustom.ChoosenPath = AwardTriggerCustom.awardState = AwardTriggerCustom.Award22States.NONE;
        // Removing before adding keeps exactly one Log handler attached even when Start is called
        // repeatedly. Removing a handler that is not attached does nothing.
        Debug.Logged -= Log;
        Debug.Logged += Log;

        // A null device falls back to desktop, and the name is compared in lower case. Any name
        // other than ouya or android gets the desktop model and OS strings, but only desktop
        // itself gets DeviceType.Desktop; for example "tv" becomes a handheld reporting PC.
        device = (device ?? "desktop").ToLowerInvariant();
        SystemInfo.deviceType = device == "desktop" ? DeviceType.Desktop : DeviceType.Handheld;
        SystemInfo.deviceModel = device == "ouya" ? "OUYA OUYA Console" : device == "android" ? "samsung GT-I9300" : "PC";
        SystemInfo.operatingSystem = device == "ouya" ? "Android OS 4.1.2 / API-16" : device == "android" ? "Android OS 4.3 / API-18" : "Windows 7 Service Pack 1 (6.1.7601) 64bit";
        // With a joystick name, the engine reports that one controller and the SDK gets a single
        // device bound to player 1. Without one, no controller is registered here.
        if (joystick != null)
        {
            Engine.JoystickNames = new[] { joystick };
            OuyaGameObject.devices.Add(new OuyaGameObject.Device { id = 0, name = joystick, player = OuyaPlayer.player1, playerNum = 1 });
        }
        // The same product id appears in Scenes as the OuyaGameObject's only purchasable.
        OuyaSDK.Catalogue.Add(new Product("Gravi_Unlock_Demo", "Full game unlock", 299));
        // The file path is set before the first scene loads, so scripts that read preferences in
        // their first frame already see this file.
        PlayerPrefs.FilePath = prefs;
        // The URL is taken before the scene loads. A URL opened during the opening frame is
        // therefore reported after the first command.
        s_url = Application.OpenedURL;

        // The first scene, and its first frame (e.g. the persistent objects' Start), before any input.
        Scenes.Register(device, joystick, build);
        // Scenes must be registered before Engine.Load can build one by index. Indexes follow
        // Register: 0 main, 1 menu, 2 to 41 the levels, 42 the controller test.
        Engine.Load(scene);
        Engine.Step();
    }

    /// <summary>
    /// The Debug.Logged handler. Each log line goes to whichever writer is current when it is
    /// raised, prefixed with "log:".
    /// </summary>
    static void Log(string message) { s_out.WriteLine("log: " + message); }

    // Runs one command line; false once the session is over (quit, or the game quit). As the Unity player does
    // at quit, PlayerPrefs are then written to their file.
    public static bool Execute(string line, TextWriter output)
    {
        // A null output keeps the previous writer rather than falling back to the console.
        s_out = output ?? s_out;
        List<string> a = Words(line);
        // A blank line, or one whose first word starts with #, does nothing, so scripts can hold
        // notes between commands.
        if (a.Count == 0 || a[0].StartsWith("#")) return true;
        // A failing command only prints its message and the session continues. Such failures
        // include a bad number, an unknown enum name, a missing object or too few words (an index
        // error). When the exception wraps another, the inner message is printed.
        try
        {
            // Run returns false only for the quit command. That saves preferences and ends the
            // session before the URL and quit checks below.
            if (!Run(a)) return Quit();
        }
        catch (Exception e)
        {
            s_out.WriteLine("error: " + (e.InnerException ?? e).Message);
        }
        // This is checked after every command, failed ones included, so a URL opened by a handler
        // is printed once and then remembered.
        if (Application.OpenedURL != s_url) s_out.WriteLine("opened URL: " + (s_url = Application.OpenedURL));
        // A script may ask the game to quit during any command. That ends the session the same way
        // the quit command does, with preferences saved.
        if (!Application.QuitRequested) return true;
        s_out.WriteLine("the game quit");
        return Quit();
    }

    /// <summary>
    /// Ends a session by writing PlayerPrefs to the file given at Start. It returns false so
    /// callers can return its result directly.
    /// </summary>
    static bool Quit()
    {
        PlayerPrefs.Save();
        return false;
    }

    /// <summary>
    /// Dispatches on the first word, ignoring case. Arguments are read by position and numbers use
    /// invariant culture, so "step 3" runs three frames and "step" alone runs one. A missing
    /// argument throws, and Execute reports it.
    /// </summary>
    static bool Run(List<string> a)
    {
        switch (a[0].ToLowerInvariant())
        {
            case "step": Engine.Step(a.Count > 1 ? (int)Num(a[1]) : 1); break;
            case "wait": Engine.Wait(Num(a[1])); break;
            // Key and mouse-button presses run one frame after the down event, so scripts that
            // poll input see the press within this command.
            case "key": Engine.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); Engine.Step(); break;
            case "axis": Engine.SetAxis(a[1], Num(a[2])); break;
            case "mouse": Engine.MousePosition = new Vector3(Num(a[1]), Num(a[2]), 0f); break;
            case "mousebutton": Engine.MouseButtonDown((int)Num(a[1])); Engine.Step(); break;
            case "pad":
                // The prefix BUTTON_ is added only when the word lacks it, in any case, so a word
                // W and BUTTON_W name the same key. Down is sent, one frame runs, then up, so the
                // press lasts exactly one frame.
                KeyEnum k = (KeyEnum)Enum.Parse(typeof(KeyEnum), a[1].ToUpperInvariant().StartsWith("BUTTON_") ? a[1] : "BUTTON_" + a[1], true);
                OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaPlayer.player1, k, InputAction.KeyDown);
                Engine.Step();
                OuyaInputManager.OuyaButtonEvent.buttonPressEvent(OuyaPlayer.player1, k, InputAction.KeyUp);
                break;
            // The axis name is upper-cased and no frame runs, so a following step or wait is what
            // lets scripts read the value.
            case "stick": OuyaInputManager.SetAxis(a[1].ToUpperInvariant(), OuyaPlayer.player1, Num(a[2])); break;
            case "click": UICamera.Click(Find(a[1])); break;
            // Any third word other than "off" turns hover on, and so does leaving it out.
            case "hover": UICamera.Hover(Find(a[1]), a.Count < 3 || a[2] != "off"); break;
            case "drag": UICamera.Drag(Find(a[1]), new Vector2(Num(a[2]), Num(a[3]))); break;
            case "release": UICamera.Release(Find(a[1])); break;
            // Each of these five commands takes two object paths, each of which must carry a
            // Collider. They are passed to the engine callback in that order: enter, stay and exit
            // raise trigger events, hit and part collision events.
            case "enter": Engine.TriggerEnter(Col(a[1]), Col(a[2])); break;
            case "stay": Engine.TriggerStay(Col(a[1]), Col(a[2])); break;
            case "exit": Engine.TriggerExit(Col(a[1]), Col(a[2])); break;
            case "hit": Engine.CollisionEnter(Col(a[1]), Col(a[2])); break;
            case "part": Engine.CollisionExit(Col(a[1]), Col(a[2])); break;
            case "pause": OuyaSDK.onPause(); break;
            case "resume": OuyaSDK.onResume(); break;
            case "load": Engine.Load((int)Num(a[1])); break;
            case "send": Send(a); break;
            case "show": Show(a[1]); break;
            case "gizmos":
                // Earlier gizmo output is cleared first, so only what this OnDrawGizmos pass draws
                // is printed. The gui command prints GUILayout's record without clearing it.
                Gizmos.Drawn.Clear();
                Engine.SendToAll("OnDrawGizmos");
                foreach (string g in Gizmos.Drawn) s_out.WriteLine(g);
                break;
            case "gui": foreach (string g in GUILayout.Drawn) s_out.WriteLine(g); break;
            case "prefs":
                // Keys are sorted ordinally, so the order depends neither on insertion nor on
                // culture. Float values go through F and print in the same rounded form as the
                // rest of the output.
                foreach (KeyValuePair<string, object> p in PlayerPrefs.All.OrderBy(p => p.Key, StringComparer.Ordinal))
                    s_out.WriteLine("{0} = {1}", p.Key, p.Value is float ? F((float)p.Value) : p.Value);
                break;
            case "state": State(); break;
            case "quit": return false;
            default: s_out.WriteLine("unknown command: " + a[0]); break;
        }
        return true;
    }

    // send PATH METHOD [ARG]: a message as the scene's state graphs (PlayMaker) send them; ARG is a number,
    // an object's path or a word.
    static void Send(List<string> a)
    {
        GameObject go = Find(a[1]);
        // With only a path and a method name, the message is sent without an argument.
        if (a.Count < 4) { go.SendMessage(a[2]); return; }
        float n;
        GameObject target = FindOrNull(a[3]);
        // The argument is tried first as an invariant float, then as an object path, then passed
        // as the raw word. So "5" is always the number 5, even when an object named 5 exists.
        go.SendMessage(a[2], float.TryParse(a[3], NumberStyles.Float, CultureInfo.InvariantCulture, out n) ? n : target != null ? (object)target : a[3]);
    }

    /// <summary>
    /// Prints a one-line summary of scene, frame, time scale and the menu, game and player states.
    /// A missing singleton or player entity prints "none"; Unity's object test also counts
    /// destroyed objects as missing.
    /// </summary>
    static void State()
    {
        MenuSystemHandler menu = MenuSystemHandler.Singleton;
        GameLogic game = GameLogic.Singleton;
        s_out.WriteLine("scene {0} {1}, frame {2}, time scale {3}, menu {4}, game {5}, player {6}",
            Application.loadedLevel, Application.loadedLevelName, Time.frameCount, F(Time.timeScale),
            menu ? menu.State.ToString() : "none", game ? game.GameState.ToString() : "none",
            game && game.playerEntity ? game.playerEntity.GetPlayerState().ToString() : "none");
    }

    /// <summary>
    /// Prints the object's active flag, world position, Euler rotation and local scale. Then comes
    /// one line per component other than Transform, and the names of its direct children, with
    /// inactive ones marked (off).
    /// </summary>
    static void Show(string path)
    {
        GameObject go = Find(path);
        Transform t = go.transform;
        s_out.WriteLine("{0}: active {1}, position {2}, rotation {3}, scale {4}", path, go.active, V(t.position), V(t.rotation.eulerAngles), V(t.localScale));
        foreach (Component c in go.GetComponents<Component>())
        {
            if (c is Transform) continue;
            string s = Shown(c);
            // Only Behaviours get the "disabled" prefix. Colliders and renderers are not
            // Behaviours, so Shown reports their enabled state itself.
            if (c is Behaviour && !((Behaviour)c).enabled) s = "disabled " + s;
            s_out.WriteLine("  {0}{1}", c.GetType().Name, s.Length > 0 ? ": " + s.TrimEnd() : "");
        }
        if (t.childCount > 0)
            s_out.WriteLine("  children: " + string.Join(", ", Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name + (t.GetChild(i).gameObject.active ? "" : " (off)"))));
    }

    /// <summary>
    /// Summarises the values scripts change on the known component types, and the first matching
    /// case wins. Any other component prints only its type name.
    /// </summary>
    static string Shown(Component c)
    {
        switch (c)
        {
            case UILabel l: return "\"" + l.text + "\"" + (l.material ? ", colour " + l.material.color : "");
            case UISprite s: return "sprite " + s.spriteName;
            case UITexture x: return "texture " + Name(x.mainTexture) + ", uv " + x.uvRect.x.ToString(CultureInfo.InvariantCulture) + " " + x.uvRect.y.ToString(CultureInfo.InvariantCulture);
            case UISlider s: return "value " + F(s.sliderValue);
            case UICheckbox k: return "checked " + k.isChecked;
            case UIPopupList p: return "selection " + p.selection + (p.isOpen ? ", open" : "") + ", items " + string.Join("; ", p.items);
            case UIScrollBar b: return "scroll " + F(b.scrollValue);
            case UIButtonMessage m: return "to " + Name(m.target) + "." + m.functionName;
            case UIJoystick j: return "position " + V(j.position);
            case Rigidbody r: return "velocity " + V(r.velocity);
            case SphereCollider s: return "radius " + F(s.radius) + (s.isTrigger ? ", trigger" : "") + (s.enabled ? "" : ", off");
            case BoxCollider b: return "size " + V(b.size) + (b.isTrigger ? ", trigger" : "") + (b.enabled ? "" : ", off");
            case AudioSource a: return "clip " + Name(a.clip) + (a.isPlaying ? ", playing" : "") + ", last played " + Name(a.LastPlayed) + ", volume " + F(a.volume) + (a.mute ? ", muted" : "");
            // Time and speed come from the state named after the default clip, and are shown only
            // when there is a clip with such a state.
            case Animation a: return "clip " + Name(a.clip) + (a.isPlaying ? ", playing" : "") + (a.clip && a[a.clip.name] != null ? ", time " + F(a[a.clip.name].time) + ", speed " + F(a[a.clip.name].speed) : "");
            // A SkinnedMeshRenderer, as a Renderer, also prints its shared mesh's vertex count and
            // the full triangle index list.
            case Renderer r: return (r.enabled ? "" : "hidden, ") + "materials " + string.Join(", ", r.sharedMaterials.Select(Mat))
                + (r is SkinnedMeshRenderer sk && sk.sharedMesh ? ", mesh " + sk.sharedMesh.vertices.Length + " vertices, triangles " + string.Join(" ", sk.sharedMesh.triangles) : "");
            // Every UV of the shared mesh is printed, so the output shows what UV-moving scripts
            // did to it.
            case MeshFilter f: return f.sharedMesh ? "uv " + string.Join(" ", f.sharedMesh.uv.Select(V)) : "";
            case ParticleSystem p: return p.enableEmission ? "emitting" : "";
            case PlayMakerFSM f: return "last event " + f.LastEvent;
            case PlayerEntity e: return "state " + e.GetPlayerState() + ", meter " + F(e.GetMatterMeter()) + ", pieces " + e.PieceList.Count + ", deceleration " + F(e.Deceleration);
            case PlayerMatter m: return "size " + F(m.GetSize());
            case BossMatter m: return "size " + F(m.GetSize());
            case PlayerCore p: return "radius " + F(p.GetRadius());
            case BossEntity b: return "state " + b.GetBossState() + ", pieces " + b.PieceList.Count + (b.IsMoving ? ", moving" : "");
            case GameLogic g: return "state " + g.GameState + ", collectable " + (g.CollectableFound ? "found" : "not found") + ", elapsed " + g.GetElapsed() + ", score " + g.GetScore();
            case MenuSystemHandler h: return "state " + h.State;
            default: return "";
        }
    }

    /// <summary>
    /// Resolves a slash path. The first part is a root name, or else the first object of that name
    /// anywhere. Each later part picks a child by name, and #N picks the Nth child of that name.
    /// For example, A/B#3 is null when A has only two children named B.
    /// </summary>
    static GameObject FindOrNull(string path)
    {
        string[] parts = path.Split('/');
        GameObject go = Engine.FindRoot(parts[0]) ?? Anywhere(parts[0]);
        for (int i = 1; go != null && i < parts.Length; i++)
        {
            // "Name#2" is the second child of that name.
            string[] p = parts[i].Split('#');
            // A non-numeric suffix throws FormatException. With #0 or a negative N the counter
            // never reaches zero, so nothing matches.
            int nth = p.Length > 1 ? int.Parse(p[1]) : 1;
            Transform t = go.transform;
            // Cleared before the search, so a missing child stops the outer loop and the method
            // returns null.
            go = null;
            for (int j = 0; j < t.childCount && go == null; j++)
                if (t.GetChild(j).name == p[0] && --nth == 0) go = t.GetChild(j).gameObject;
        }
        return go;
    }

    // A first part that names no root names the first object of that name anywhere (it may have moved,
    // as the blob does onto a platform).
    static GameObject Anywhere(string name)
    {
        // Breadth-first: children are appended to the list while it is walked. Shallower objects
        // are therefore found before deeper ones, and earlier roots before later ones at the same
        // depth.
        List<Transform> open = Engine.Roots.Select(r => r.transform).ToList();
        for (int i = 0; i < open.Count; i++)
        {
            if (open[i].name == name) return open[i].gameObject;
            for (int j = 0; j < open[i].childCount; j++) open.Add(open[i].GetChild(j));
        }
        return null;
    }

    /// <summary>
    /// Like FindOrNull, but throws. Commands then report a missing object as an error line instead
    /// of acting on null.
    /// </summary>
    static GameObject Find(string path)
    {
        GameObject go = FindOrNull(path);
        if (go == null) throw new ArgumentException("no object " + path);
        return go;
    }

    /// <summary>
    /// Takes the first Collider found on the object and throws when there is none.
    /// </summary>
    static Collider Col(string path)
    {
        Collider c = Find(path).GetComponent<Collider>();
        if (c == null) throw new ArgumentException("no collider on " + path);
        return c;
    }

    // Words split at spaces; a quoted word may hold spaces ("CameraRig/Main Camera").
    static List<string> Words(string line)
    {
        List<string> words = new List<string>();
        foreach (string part in (line ?? "").Trim().Split('"').Select((p, i) => i % 2 == 1 ? "\"" + p : p))
        {
            if (part.StartsWith("\"")) words.Add(part.Substring(1));
            else words.AddRange(part.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        }
        return words;
    }

    /// <summary>
    /// Invariant parsing, so 0.5 works under any system culture. Bad input throws FormatException,
    /// which Execute reports.
    /// </summary>
    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    /// <summary>
    /// At most two decimals, with trailing zeros dropped: 3.14159 prints 3.14 and 2.50 prints 2.5.
    /// A tiny negative such as -0.001 formats as -0 and is printed as 0.
    /// </summary>
    static string F(float f) { string s = f.ToString("0.##", CultureInfo.InvariantCulture); return s == "-0" ? "0" : s; }
    static string V(Vector3 v) { return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")"; }
    static string V(Vector2 v) { return "(" + F(v.x) + ", " + F(v.y) + ")"; }
    /// <summary>
    /// Unity's object test makes both null and destroyed objects print "none".
    /// </summary>
    static string Name(Object o) { return o ? o.name : "none"; }
    // A material with what the scripts change: texture offset and scale, render queue.
    static string Mat(Material m)
    {
        // Only values that differ from the defaults are printed: an offset other than zero, a
        // scale other than one, a queue other than 2000.
        if (!m) return "none";
        Vector2 o = m.GetTextureOffset("_MainTex"), s = m.GetTextureScale("_MainTex");
        return m.name + (o != Vector2.zero ? " offset " + V(o) : "") + (s != new Vector2(1, 1) ? " scale " + V(s) : "") + (m.renderQueue != 2000 ? " queue " + m.renderQueue : "");
    }
}
