/*
 * Drives the menus through Host, mostly with text commands that Run passes to Host.Execute a line
 * at a time, and sometimes by setting components or raising events directly. It then reads the
 * outcome back from scene paths, PlayerPrefs, Time and audio sources. Each test first calls Start,
 * which restarts the host for a device, an optional joystick name, a prefs file and a build,
 * always writing to m_out. Finish is the shared way to end a level. Level N of the data is scene N
 * + 1 throughout: Level2 in level select loads scene 3, and Finish reports scene 3 as level 2.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static MenuSystemEvent;
using static OuyaSDK;

// Jobs 15-26 (menus, awards, store, end of game, music and sound) through the example's scenes and commands,
// then the rules they rest on.
public class MenuTests : EngineTest
{
    /// <summary>
    /// The digit in a button name such as 1Play matches its place in the menu; moving down from
    /// 2Levels reaches 3Options.
    /// </summary>
    const string Main = "MenuRoot/MainMenu/", Pause = "MenuRoot/PauseMenu/", Select = "MenuRoot/LevelSelect/";
    const string Complete = "MenuRoot/LevelComplete/", Options = "MenuRoot/Options/";
    /// <summary>
    /// One writer per test instance, kept across every Start in a test, so output from an earlier
    /// start stays in it.
    /// </summary>
    readonly StringWriter m_out = new StringWriter();

    void Start(string device = "desktop", string joystick = null, string build = null, string prefs = null)
    {
        Host.Start(device, joystick, prefs, m_out, build);
    }

    // Example commands, one a line.
    void Run(string commands)
    {
        // Every line runs whatever Execute returns, unlike the session replay in ExampleTests,
        // which stops at the first false; the joystick test calls Execute itself to check the
        // false that quit gives.
        foreach (string line in commands.Split('\n')) Host.Execute(line, m_out);
    }

    static string Text(string path) { return Get<UILabel>(path).text; }
    /// <summary>
    /// The Background child's sprite is Button or ButtonHover, which tells which item the cursor is
    /// on.
    /// </summary>
    static string Sprite(string button) { return Get<UISprite>(button + "/Background").spriteName; }
    static MenuStates State { get { return MenuSystemHandler.Singleton.State; } }

    /// <summary>
    /// Decrypts Awards.bytes again on each call; First throws when no award has the id.
    /// </summary>
    static string Header(int award)
    {
        byte[] json = CompressionManager.Decrypt(File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Awards.bytes")));
        return LitJson.JsonMapper.ToObject<AwardsJSON>(System.Text.Encoding.ASCII.GetString(json)).AwardElements.First(a => a.Id == award).Header;
    }

    // Loads a level's scene, lets it start and reaches its finish.
    void Finish(int scene, int shots = 0, bool collectable = false)
    {
        // The two steps let the scene start before the shots, the collectable flag and the win are
        // set.
        Run("load " + scene + "\nstep 2");
        // Each shot is a SHOOT event for the loaded level, numbered scene - 1; by the stars test's
        // comment, each costs 5 of a full 8000 score.
        for (int i = 0; i < shots; i++) LevelEvent.levelEvent(Application.loadedLevelName, scene - 1, LevelEvent.LevelState.SHOOT);
        // The default false shows Not Found on the complete panel; true adds the 1000 the stars
        // test counts on.
        GameLogic.Singleton.CollectableFound = collectable;
        // The win is Player/MainBlob entering an object named Win; the two steps let the finish
        // panel open.
        Run("enter Player/MainBlob Win\nstep 2");
    }

    // ---- one test a job

    [Fact]
    public void MainMenuCursorFollowsPadStickAndHoverAndOpensEachItem()
    {
        Start();
        Run("pad DPAD_UP\npad DPAD_DOWN");
        Assert.Equal("ButtonHover", Sprite(Main + "2Levels"));
        Assert.Equal("Button", Sprite(Main + "1Play"));
        // The stick held down for three steps moves the cursor by one item only, and centring it
        // for a step lets the next push count, as the handler test checks press by press.
        Run("stick LY -1\nstep 3\nstick LY 0\nstep");
        Assert.Equal("ButtonHover", Sprite(Main + "3Options"));
        Assert.Equal("Button", Sprite(Main + "4Awards"));
        // O confirms and A backs out throughout these tests.
        Run("pad O");
        Assert.Equal(MenuStates.OPTIONS, State);
        Run("pad A\nhover " + Main + "4Awards\npad O");
        Assert.Equal(MenuStates.AWARDS, State);
        Run("pad A\nclick " + Main + "5Store");
        Assert.True(Go("MenuRoot/StoreDisabled").active);
        Run("pad A\nclick " + Main + "2Levels");
        Assert.Equal(MenuStates.LEVELSELECT, State);
        Run("pad A\nclick " + Main + "6Exit");
        Assert.True(Application.QuitRequested);
        // Play loads the scene saved as CurrentLevel after one step; the loading test, starting
        // fresh, sees scene 2.
        PlayerPrefs.SetInt("CurrentLevel", 6);
        Run("click " + Main + "1Play\nstep");
        Assert.Equal(6, Application.loadedLevel);
    }

    [Fact]
    public void LevelCompleteShowsStatsAndStarsUnlocksNextAndItsButtonsAct()
    {
        Start();
        // Scene 3 is level 2, finished with no shots and no collectable.
        Finish(3);
        Assert.Equal(MenuStates.COMPLETE, State);
        Assert.Equal(new[] { "0", "8000", "0:00:00", "0", "Not Found" },
            new[] { "LifetimeDeathsAmount", "BestScoreAmount", "TimeAmount", "DeathsAmount", "Collectible" }.Select(l => Text(Complete + l)));
        // The full 8000 with no collectable earns three of the four stars, and the fourth slot
        // shows only its background.
        Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(1, 4).Select(i => Go(Complete + "Stars/Star" + i).active));
        Assert.True(Go(Complete + "Stars/Star4Background").active);
        // In Level_N_locked keys, 1 marks an open level, as the locks test shows: finishing level
        // 2 saves level 3 as open and saves CurrentLevel 4, which is level 3's scene.
        Assert.Equal(1, PlayerPrefs.GetInt("Level_3_locked"));
        Assert.Equal(4, PlayerPrefs.GetInt("CurrentLevel"));

        GameLogic before = GameLogic.Singleton;
        // Retry reloads scene 3 after a step, and NotSame proves that a new GameLogic replaced the
        // old one.
        Run("click " + Complete + "Retry\nstep");
        Assert.Equal(3, Application.loadedLevel);
        Assert.NotSame(before, GameLogic.Singleton);
        Finish(3);
        Run("pad Y");
        Assert.Equal(MenuStates.LEVELSELECT, State);
        Finish(3);
        Run("click " + Complete + "Next\nstep");
        Assert.Equal(4, Application.loadedLevel);
    }

    [Fact]
    public void PauseMenuStopsTimeAndEachItemActs()
    {
        Start();
        Run("load 2\nstep 2\npad Y");
        Assert.Equal(MenuStates.PAUSE, State);
        Assert.Equal(0f, Time.timeScale);
        // Two downs and O reach the pause item that opens level select.
        Run("pad DPAD_DOWN\npad DPAD_DOWN\npad O");
        Assert.Equal(MenuStates.LEVELSELECT, State);
        Run("pad A\nhover " + Pause + "4Awards\npad O");
        Assert.Equal(MenuStates.AWARDS, State);
        // Options reached from pause backs out to pause, not to the main menu.
        Run("pad A\nclick " + Pause + "5Options\npad A");
        Assert.Equal(MenuStates.PAUSE, State);
        // A on the pause menu itself resumes: no menu, time scale 1 and the game back in Play.
        Run("pad A");
        Assert.Equal(MenuStates.NONE, State);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(GameLogic.GameStates.Play, GameLogic.Singleton.GameState);
        Run("key Escape\nclick " + Pause + "1Resume");
        Assert.Equal(GameLogic.GameStates.Play, GameLogic.Singleton.GameState);
        GameLogic before = GameLogic.Singleton;
        // Restart reloads after a step with the time scale back at 1, though the pause had set it
        // to 0.
        Run("key Escape\nclick " + Pause + "2Restart\nstep");
        Assert.NotSame(before, GameLogic.Singleton);
        Assert.Equal(1f, Time.timeScale);
        Run("key Escape\nclick " + Pause + "6Exit");
        Assert.True(Application.QuitRequested);
    }

    [Fact]
    public void LevelSelectPagesChaptersShowsSavedStatsAndLoadsOnlyUnlockedLevels()
    {
        Start();
        // Saved stats for Level01: 125 seconds shows as 0:02:05, and the string "1" shows as
        // Found.
        PlayerPrefs.SetInt("GraviScores_Level01", 8123);
        PlayerPrefs.SetInt("GraviTimes_Level01", 125);
        PlayerPrefs.SetString("Collectable_Level01", "1");
        // Level2 is locked in the data, so its click loads nothing and the scene stays 0.
        Run("click " + Main + "2Levels\nclick " + Select + "Levels/Level2\nstep");
        Assert.Equal(0, Application.loadedLevel);
        Assert.False(Go(Select + "Levels/Level1/LockIcon").active);
        Run("pad RB");
        Assert.Equal("11", Text(Select + "Levels/Level1/Label"));
        // From Chapter4, RB shows 31 and LB then shows 21, so pages keep stepping by ten after a
        // chapter jump.
        Run("click " + Select + "Chapters/Chapter4\npad RB");
        Assert.Equal("31", Text(Select + "Levels/Level1/Label"));
        Run("pad LB");
        Assert.Equal("21", Text(Select + "Levels/Level1/Label"));
        Run("click " + Select + "Chapters/Chapter1\nhover " + Select + "Levels/Level1");
        Assert.Equal(new[] { "Level 1", "8123", "0:02:05", "Found" },
            new[] { "Header", "BestScore", "BestTime", "Collectable" }.Select(l => Text(Select + "Details/" + l)));
        Run("pad A");
        Assert.Equal(MenuStates.MAIN, State);
        // Only level 1 is open, so loading scene 2 shows that right, left, left ended on Level1.
        Run("click " + Main + "2Levels\npad DPAD_RIGHT\npad DPAD_LEFT\npad DPAD_LEFT\npad O\nstep");
        Assert.Equal(2, Application.loadedLevel);
    }

    [Fact]
    public void LoadingHidesTheMenusBehindTheLoadPanelUntilTheSceneIsIn()
    {
        Start();
        // Play puts up the load panel at once; the load itself, and hiding the panel, wait for the
        // next step.
        Run("click " + Main + "1Play");
        Assert.True(Go("MenuRoot/LoadScreen").active);
        Assert.StartsWith("Load", Get<UITexture>("MenuRoot/LoadScreen/Texture").mainTexture.name);
        Assert.False(Go("MenuRoot/MainMenu").active);
        Assert.Equal(MenuStates.NONE, State);
        Run("step");
        Assert.Equal(2, Application.loadedLevel);
        Assert.False(Go("MenuRoot/LoadScreen").active);
    }

    [Fact]
    public void VideoTabFillsResolutionsAndApplyStoresQualityFullscreenAndResolution()
    {
        Start();
        Run("click " + Main + "3Options");
        UIPopupList popup = Get<UIPopupList>(Options + "VideoControls/ResolutionPopup");
        // The items mirror Screen.resolutions as width x height, and the label starts on the
        // window's 1280 x 720.
        Assert.Equal(Screen.resolutions.Select(r => r.width + " x " + r.height), popup.items);
        Assert.Equal("1280 x 720", Text(Options + "VideoControls/ResolutionPopup/Label"));
        Run("pad DPAD_DOWN\npad DPAD_DOWN\npad DPAD_DOWN\npad DPAD_DOWN\npad DPAD_DOWN\npad O\npad DPAD_DOWN\npad O");
        Assert.False(popup.isOpen);
        Assert.Equal("1024 x 768", Text(Options + "VideoControls/ResolutionPopup/Label"));
        Run("click " + Options + "VideoControls/QualityMedium\nclick " + Options + "VideoControls/QualityHigh\nclick " + Options + "VideoControls/Fullscreen\nclick " + Options + "VideoControls/Apply");
        Assert.Equal(1, PlayerPrefs.GetInt("QualitySettings"));
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        Assert.Equal(0, PlayerPrefs.GetInt("Fullscreen"));
        // Apply passes the chosen resolution to SYRINIAScreen, and the UI root's manualHeight
        // follows its height.
        Assert.Equal((1024, 768), (SYRINIAScreen.Width, SYRINIAScreen.Height));
        Assert.Equal(768, Get<UIRoot>("MenuRoot").manualHeight);
        // A window size that is not listed leaves the label as it was.
        Screen.SetResolution(1000, 700, false);
        Run("pad A\nclick " + Main + "3Options");
        Assert.DoesNotContain("Exception", m_out.ToString());
        Assert.Equal("1024 x 768", Text(Options + "VideoControls/ResolutionPopup/Label"));
    }

    [Fact]
    public void AudioTabSlidersReachTheListenersAndSaveAndInputTabShowsTheDesktopLayout()
    {
        Start();
        Run("click " + Main + "3Options\npad RB\npad DPAD_LEFT\npad DPAD_LEFT\npad DPAD_LEFT");
        Assert.True(Go(Options + "AudioControls").active);
        Assert.False(Go(Options + "VideoControls").active);
        // Unset, all three sliders start at 0.7: the listener takes Master, MenuRoot's source
        // takes SFX as it is, and Music plays at a twentieth, so 0.7 gives 0.035.
        Assert.Equal(0.7f, AudioListener.volume, 3);
        Assert.Equal(0.7f, Get<UISlider>(Options + "AudioControls/Music").sliderValue, 3);
        Assert.Equal(0.035f, Get<AudioSource>("Music").volume, 3);
        Assert.Equal(0.7f, Get<AudioSource>("MenuRoot").volume, 3);
        // Five rights end Master at 1, the top of the slider.
        Run("pad DPAD_RIGHT\npad DPAD_RIGHT\npad DPAD_RIGHT\npad DPAD_RIGHT\npad DPAD_RIGHT");
        Assert.Equal(1f, Get<UISlider>(Options + "AudioControls/Master").sliderValue);
        // A drag moves a slider 0.005 a unit: -100 takes SFX from 0.7 to 0.2, and -60 takes Music
        // to 0.4, heard at 0.02; the value changes during the drag, before any release.
        Run("drag " + Options + "AudioControls/SFX -100 0\nrelease " + Options + "AudioControls/SFX");
        Assert.Equal(0.2f, Get<AudioSource>("MenuRoot").volume, 3);
        Run("drag " + Options + "AudioControls/Music -60 0");
        Assert.Equal(0.02f, Get<AudioSource>("Music").volume, 3);
        Assert.Equal(0.2f, Get<AudioSource>("MenuRoot").volume, 3);
        Run("click " + Options + "AudioControls/Apply");
        // Rounding to three places absorbs the float error the drags leave.
        Assert.Equal(new[] { 1f, 0.2f, 0.4f }, new[] { "Master", "SFX", "Music" }.Select(k => (float)System.Math.Round(PlayerPrefs.GetFloat("Audio_" + k), 3)));
        Run("pad RB");
        Assert.Equal(new[] { true, false, false }, new[] { "Desktop", "Controller", "Touch" }.Select(p => Go(Options + "Input/" + p).active));
    }

    [Fact]
    public void JoystickPromptOnANonConsoleDeviceRemembersTheChoice()
    {
        // Deleting the temp file leaves a path with no file yet, so the first start has no saved
        // choice to read.
        string prefs = Path.GetTempFileName();
        File.Delete(prefs);
        Start("desktop", "Gamepad F310", null, prefs);
        Assert.Equal(MenuStates.JOYSTICK, State);
        Assert.Equal("ButtonHover", Sprite("MenuRoot/JoystickPrompt/Yes"));
        // Right, left, left can end on No only if left from Yes wraps round; Y then ticks
        // Remember.
        Run("pad DPAD_RIGHT\npad DPAD_LEFT\npad DPAD_LEFT\npad Y");
        Assert.Equal("ButtonHover", Sprite("MenuRoot/JoystickPrompt/No"));
        Assert.True(Get<UICheckbox>("MenuRoot/JoystickPrompt/Remember").isChecked);
        // O on No with Remember ticked turns the override on and saves both prefs as 1.
        Run("pad O");
        Assert.Equal(MenuStates.MAIN, State);
        Assert.True(MenuSystemHandler.OverrideJoystick);
        Assert.Equal((1, 1), (PlayerPrefs.GetInt("OverrideJoystick"), PlayerPrefs.GetInt("RememberJoystickSettings")));
        // The quit writes the prefs, and the next start with them skips the prompt.
        Assert.False(Host.Execute("quit", m_out));
        Start("desktop", "Gamepad F310", null, prefs);
        // Deleted once the second start has read it, so no temp file is left.
        File.Delete(prefs);
        Assert.Equal(MenuStates.MAIN, State);

        // Without a prefs file, Yes closes the prompt with no override and no remember pref.
        Start("desktop", "Gamepad F310");
        Run("click MenuRoot/JoystickPrompt/Yes");
        Assert.Equal(MenuStates.MAIN, State);
        Assert.False(MenuSystemHandler.OverrideJoystick);
        Assert.False(PlayerPrefs.HasKey("RememberJoystickSettings"));

        Start("ouya", "OUYA Game Controller");
        Assert.Equal(MenuStates.MAIN, State);
    }

    [Fact]
    public void AwardPopupShowsOnceThenHidesAndThePanelUncoversIt()
    {
        Start();
        // A short hide delay lets wait 0.8 cover the whole popup.
        Get<AwardHandler>("AwardHandler").WaitBeforeHide = 0.1f;
        Finish(3);
        // Finishing level 2 earns award 9: the popup shows its header from the data and the
        // Award09 icon, and the award is saved as 1.
        Assert.True(Go("AwardHandler/Popup").active);
        Assert.Equal(Header(9), Text("AwardHandler/Popup/Header"));
        Assert.Equal("Award09", Get<UISprite>("AwardHandler/Popup/Icon").spriteName);
        Assert.Equal(1, PlayerPrefs.GetInt("Awards_9_Key"));
        Run("pad O\nwait 0.8");
        Assert.False(Go("AwardHandler/Popup").active);
        Finish(4);
        Assert.False(Go("AwardHandler/Popup").active);

        Run("pad Y\npad A\nclick " + Pause + "4Awards");
        // Earned awards lose their BlackBox cover; unearned ones such as 8 keep it.
        Assert.False(Go("MenuRoot/Awards/Grid/Award09/BlackBox").active);
        Assert.True(Go("MenuRoot/Awards/Grid/Award08/BlackBox").active);
        Assert.Equal(Header(9), Text("MenuRoot/Awards/Grid/Award09/Title"));
        // Each down scrolls by 0.1, so two give 0.2, and three ups stop at 0 rather than going
        // below.
        Run("pad DPAD_DOWN\npad DPAD_DOWN");
        Assert.Equal(0.2f, Get<UIScrollBar>("MenuRoot/Awards/ScrollBar").scrollValue, 3);
        Run("pad DPAD_UP\npad DPAD_UP\npad DPAD_UP");
        Assert.Equal(0f, Get<UIScrollBar>("MenuRoot/Awards/ScrollBar").scrollValue);
    }

    [Fact]
    public void StoreShowsThePriceAndEveryPurchaseIsUnpaidElsewhereDisabledOrDemoLevelsEndThere()
    {
        Start("ouya");
        // On ouya, Buy with a step right after the store opens must not throw, and the label then
        // shows the price.
        Run("click " + Main + "5Store\nclick MenuRoot/Store/Buy\nstep");
        Assert.DoesNotContain("Exception", m_out.ToString());
        Assert.Equal("Unlock for $2.99", Text("MenuRoot/Store/Buy/Label"));
        Run("click MenuRoot/Store/Buy\npad O");
        // Split gives one piece more than there are matches, hence the minus one: two purchases
        // are logged as unpaid.
        Assert.Equal(2, m_out.ToString().Split("Store: purchase of Gravi_Unlock_Demo not paid").Length - 1);

        Start();
        Run("click " + Main + "5Store");
        Assert.True(Go("MenuRoot/StoreDisabled").active);
        Assert.False(Go("MenuRoot/Store").active);

        // A demo build ends at level 2: its finish opens the store, and no score is saved for it.
        Start("desktop", null, "demo");
        Finish(3);
        Assert.Equal(MenuStates.STORE, State);
        Assert.False(PlayerPrefs.HasKey("GraviScores_Level02"));
    }

    [Fact]
    public void EndGamePanelReturnsToAWorkingMenuScene()
    {
        Start();
        // Scene 41 is level 40, the last of the data's 40 levels, so its finish opens the end-game
        // panel.
        Finish(41);
        Assert.Equal(MenuStates.ENDGAME, State);
        Assert.True(Go("MenuRoot/EndGame").active);
        // The Menu button hides the panel; after a step scene 1 is loaded with exactly one
        // MenuRoot, so going back does not double the menu.
        Run("click MenuRoot/EndGame/Menu");
        Assert.False(Go("MenuRoot/EndGame").active);
        Run("step");
        Assert.Equal(1, Application.loadedLevel);
        Assert.Single(Engine.Roots, r => r.name == "MenuRoot");
        Assert.Equal(MenuStates.MAIN, State);
        // Down and O from the first item open level select, so the cursor works again.
        Run("pad DPAD_DOWN\npad O");
        Assert.Equal(MenuStates.LEVELSELECT, State);
    }

    [Fact]
    public void ChapterMusicMovesOnFromLevelFiveAndSoundsPlayThroughThePlayer()
    {
        Start();
        // A saved SFX of 0.5 reaches the player's core source at a tenth, 0.05.
        PlayerPrefs.SetFloat("Audio_SFX", 0.5f);
        // Scene 5 is level 4, still on the first track; scene 6, level 5, moves on to the second
        // track within the 1.2 seconds waited.
        Run("load 5\nstep 2");
        Assert.Equal("Chapter1Track1", Get<AudioSource>("Music").clip.name);
        Run("load 6\nwait 1.2");
        Assert.Equal("Chapter1Track2", Get<AudioSource>("Music").clip.name);
        Assert.Equal(Camera.main.transform.position, Go("Music").transform.position);
        AudioSource core = Get<AudioSource>("Player/Core");
        Assert.Equal(0.05f, core.volume, 3);
        // The audio trigger plays Chime and a bumper hit plays a Bump sound; entering the trigger
        // again plays nothing new, so it sounds once.
        Run("enter Player/MainBlob AudioTrigger");
        Assert.Equal("Chime", core.LastPlayed.name);
        Run("hit Player/MainBlob Bumper");
        Assert.StartsWith("Bump", core.LastPlayed.name);
        Run("enter Player/MainBlob AudioTrigger");
        Assert.StartsWith("Bump", core.LastPlayed.name);
    }

    // ---- the rules

    [Fact]
    public void StarsFollowTheThresholdsOfTheLevelsGroup()
    {
        Start();
        // (scene, shots, collectable, stars): 8000 less 5 a shot, 1000 more with the collectable; each pair spans
        // its group's threshold: 7900 for levels 1-6..., 8750 for 7-11..., 8500 for 18, 20, 30 and 35.
        var cases = new[] { (2, 19, false, 3), (2, 21, false, 2), (8, 49, true, 4), (8, 51, true, 3), (19, 99, true, 4), (19, 101, true, 3) };
        foreach (var (scene, shots, coin, stars) in cases)
        {
            Finish(scene, shots, coin);
            Assert.Equal((scene, stars), (scene, Enumerable.Range(1, 4).Count(i => Go(Complete + "Stars/Star" + i).active)));
        }
    }

    [Fact]
    public void LocksComeFromSavedUnlocksThenSavedLocksThenTheData()
    {
        Start();
        // A saved 0 locks level 1, which the data leaves open, and a saved 1 opens level 2, which
        // the data locks; level 3 keeps the data's lock.
        PlayerPrefs.SetInt("Level_1_locked", 0);
        PlayerPrefs.SetInt("Level_2_locked", 1);
        Run("click " + Main + "2Levels");
        Assert.Equal(new[] { true, false, true }, Enumerable.Range(1, 3).Select(i => Go(Select + "Levels/Level" + i + "/LockIcon").active));
        // The locked Level1 loads nothing, while the opened Level2 loads scene 3.
        Run("click " + Select + "Levels/Level1\nstep");
        Assert.Equal(0, Application.loadedLevel);
        Run("click " + Select + "Levels/Level2\nstep");
        Assert.Equal(3, Application.loadedLevel);
    }

    [Fact]
    public void AwardQueueShowsNewestFirstOnceEverAndSkipsUnknownIds()
    {
        Start();
        Get<AwardHandler>("AwardHandler").WaitBeforeHide = 0.1f;
        List<string> shown = new List<string>();
        // Three awards arrive in one frame; 99 is not in the data and is dropped without a save or
        // an exception.
        AwardEvent.awardEvent(3);
        AwardEvent.awardEvent(99);
        AwardEvent.awardEvent(5);
        Engine.Step();
        shown.Add(Text("AwardHandler/Popup/Header"));
        // 7 arrives while 5 is up and goes ahead of 3, the oldest one waiting.
        AwardEvent.awardEvent(7);
        for (int i = 0; i < 2; i++)
        {
            // With WaitBeforeHide at 0.1, each 0.2 wait moves on to the next popup.
            Engine.Wait(0.2f);
            shown.Add(Text("AwardHandler/Popup/Header"));
        }
        Assert.Equal(new[] { Header(5), Header(7), Header(3) }, shown);
        Engine.Wait(0.8f);
        Assert.False(Go("AwardHandler/Popup").active);
        Assert.False(PlayerPrefs.HasKey("Awards_99_Key"));
        Assert.DoesNotContain("Exception", m_out.ToString());

        // Award 5 was already shown once, so raising it again brings no popup.
        AwardEvent.awardEvent(5);
        Engine.Step();
        Assert.False(Go("AwardHandler/Popup").active);
    }

    [Fact]
    public void MasterVolumeCapsSfxAndMusic()
    {
        Start();
        Run("click " + Main + "3Options\npad RB");
        OptionsPanel o = Get<OptionsPanel>("MenuRoot/Options");
        // Lowering Master to 0.5 pulls Music from 0.7 down to 0.5, heard at 0.025, but leaves SFX
        // at 0.3, which is already below it.
        o.SFXSlider.sliderValue = 0.3f;
        o.MasterSlider.sliderValue = 0.5f;
        Assert.Equal((0.5f, 0.3f), (o.MusicSlider.sliderValue, o.SFXSlider.sliderValue));
        Assert.Equal(0.025f, Get<AudioSource>("Music").volume, 3);
        // A slider set above Master is clamped to it, 0.9 to 0.5, and MenuRoot's source follows.
        o.SFXSlider.sliderValue = 0.9f;
        Assert.Equal(0.5f, o.SFXSlider.sliderValue);
        Assert.Equal(0.5f, Get<AudioSource>("MenuRoot").volume);
        // Raising Master again does not lift the others, so Apply saves 1, 0.5 and 0.5.
        o.MasterSlider.sliderValue = 1f;
        o.ApplyVolumeSettings();
        Assert.Equal(new[] { 1f, 0.5f, 0.5f }, new[] { "Master", "SFX", "Music" }.Select(k => PlayerPrefs.GetFloat("Audio_" + k)));
    }

    [Fact]
    public void HandlerNamesTheDeviceAndTurnsTheStickIntoOneDpadPressADirection()
    {
        Start();
        MenuSystemHandler h = MenuSystemHandler.Singleton;
        Assert.Equal("Desktop", h.GetDeviceType());
        // With a handheld device type, model and OS choose the name: this OUYA model gives Ouya, a
        // Nexus on Android gives Android, and iPhone OS gives iOS.
        SystemInfo.deviceType = DeviceType.Handheld;
        SystemInfo.deviceModel = "OUYA OUYA Console";
        SystemInfo.operatingSystem = "Android OS 4.1.2 / API-16";
        Assert.Equal("Ouya", h.GetDeviceType());
        SystemInfo.deviceModel = "asus Nexus 7";
        Assert.Equal("Android", h.GetDeviceType());
        SystemInfo.operatingSystem = "iPhone OS 6.1";
        Assert.Equal("iOS", h.GetDeviceType());

        List<KeyEnum> pressed = new List<KeyEnum>();
        OuyaInputManager.OuyaButtonEvent.addButtonEventListener((p, k, a) => { if (a == InputAction.KeyDown) pressed.Add(k); });
        // Sets both left stick axes for player 1 and steps once so the handler reads them.
        void Stick(float x, float y)
        {
            OuyaInputManager.SetAxis("LX", OuyaPlayer.player1, x);
            OuyaInputManager.SetAxis("LY", OuyaPlayer.player1, y);
            Engine.Step();
        }
        // Nine stick steps give only the four presses asserted below, so a direction held over
        // several steps presses once.
        Stick(0.8f, 0.3f); Stick(0.8f, 0.3f); Stick(0.1f, 0.2f);
        Stick(0.3f, -0.1f); Stick(0f, 0f);
        Stick(-0.26f, 0f); Stick(0f, 0f);
        Stick(0.1f, -0.9f); Stick(0f, 0f);
        Assert.Equal(new[] { KeyEnum.BUTTON_DPAD_UP, KeyEnum.BUTTON_DPAD_RIGHT, KeyEnum.BUTTON_DPAD_LEFT, KeyEnum.BUTTON_DPAD_DOWN }, pressed);
        // With the complete panel or no menu up, the stick presses nothing, so the count stays at
        // 4.
        MenuSystemEvent.menuEvent(MenuStates.COMPLETE);
        Stick(0f, 1f);
        MenuSystemEvent.menuEvent(MenuStates.NONE);
        Stick(0f, -1f);
        Assert.Equal(4, pressed.Count);
    }
}
