/*
 * Drives the game the way a player would, through scene loads, engine steps and text commands sent
 * to Host, then checks the player, GameLogic, the menus, PlayerPrefs and HUD labels. Each test
 * begins from the engine reset done in the base constructor. Level starts a host for a device and
 * an optional joystick, loads a scene and steps three frames so scene start-up has run before any
 * assertion. Run feeds commands to Host.Execute one by one, in order. Award ids are recorded by a
 * listener that the constructor adds and Dispose removes, and Finish clears them just before the
 * win trigger so that it returns only the awards the win sends. The score and time tests set
 * GameLogic's private timer by reflection and raise level events directly, without playing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using MS = MenuSystemEvent.MenuStates;

// Jobs 1-14 (play) through the example's scenes and host, then the rules they rest on.
public class PlayTests : EngineTest, IDisposable
{
    /// <summary>
    /// Filled by OnAward with every award id sent while this test runs; xUnit builds a new instance
    /// for each test, so each test starts with an empty list.
    /// </summary>
    readonly List<int> m_awards = new List<int>();
    /// <summary>
    /// Paired with the removal in Dispose, which xUnit calls after each test, so a finished test's
    /// instance stops collecting awards.
    /// </summary>
    public PlayTests() { AwardEvent.addEventListener(OnAward); }
    public void Dispose() { AwardEvent.removeEventListener(OnAward); }
    void OnAward(int id) { m_awards.Add(id); }

    /// <summary>
    /// These shortcuts read the singletons again on every use instead of caching them, because
    /// several tests load one scene after another and then read values from the new one.
    /// </summary>
    static GameLogic G { get { return GameLogic.Singleton; } }
    static PlayerEntity P { get { return GameLogic.Singleton.playerEntity; } }
    static MS Menu { get { return MenuSystemHandler.Singleton.State; } }
    /// <summary>
    /// GameObject.Find returns null for a missing path, so a missing label ends the test with a
    /// NullReferenceException rather than a failed assertion.
    /// </summary>
    static string Text(string path) { return GameObject.Find(path).GetComponent<UILabel>().text; }
    /// <summary>
    /// Rounds the z angle to whole degrees and then wraps it at 360, so 89.9996 compares as 90 and
    /// 359.6 rounds to 360 and wraps to 0.
    /// </summary>
    static float Z(Transform t) { return (float)Math.Round(t.rotation.eulerAngles.z) % 360f; }

    /// <summary>
    /// The defaults give a desktop host with no joystick on scene 2, which the first test shows is
    /// labelled "Level: 1".
    /// </summary>
    static GameLogic Level(string device = "desktop", string joystick = null, int scene = 2)
    {
        // TextWriter.Null discards whatever the host prints while it starts.
        Host.Start(device, joystick, null, TextWriter.Null);
        Engine.Load(scene);
        Engine.Step(3);
        return GameLogic.Singleton;
    }

    // Runs example commands; what they printed.
    static string Run(params string[] lines)
    {
        StringWriter output = new StringWriter();
        // Every command writes into the same writer, so the returned text is all of their output
        // in the order they ran.
        foreach (string line in lines) Host.Execute(line, output);
        return output.ToString();
    }

    // ---- one test a job

    [Fact]
    public void LevelStartPutsAFullBlobAtTheSpawnAndRunsTheHud()
    {
        // The death count is set before the load and expected back at 0 afterwards, so it is reset
        // at level start.
        Host.Start("desktop", null, null, TextWriter.Null);
        PlayerPrefs.SetInt("Level01DeathCount", 4);
        Engine.Load(2);
        // The spawn point is moved and the blob shrunk after Load but before the first Step.
        // Seeing the blob at the new spawn with size 8 after three steps shows that start-up runs
        // in those steps, not inside Load.
        G.SpawnPoint.position = new Vector3(7f, 9f, 0f);
        P.MainBlob.SetSize(3f);
        Engine.Step(3);
        Assert.Equal(new Vector3(7f, 9f, 0f), P.MainBlob.transform.position);
        Assert.Equal(8f, P.MainBlob.GetSize());
        // At size 8 the meter reads 6, and after a split shot takes all 6 spare the blob is left
        // at 2, so here the meter is the size minus 2.
        Assert.Equal(6f, P.GetMatterMeter());
        Assert.Equal(1f, P.GUIHud.sliderValue);
        Assert.Equal("Level: 1", Text("GameHUD/LevelLabel"));
        Assert.Equal(0, PlayerPrefs.GetInt("Level01DeathCount"));
        // The stored current level is the scene index, 2, not the label number 1.
        Assert.Equal(2, PlayerPrefs.GetInt("CurrentLevel"));
        Assert.Equal("Score: 3000", Text("GameHUD/LevelScore"));
        string time = Text("GameHUD/LevelTime");
        // The time label must change within 0.2 s, so the HUD timer is running.
        Engine.Wait(0.2f);
        Assert.NotEqual(time, Text("GameHUD/LevelTime"));

        Engine.Load(5);
        Engine.Step(2);
        Assert.Equal("Level: 4", Text("GameHUD/LevelLabel"));
        // Loading scene 5 changes the label to "Level: 4", yet the test expects CurrentLevel to
        // stay 2.
        Assert.Equal(2, PlayerPrefs.GetInt("CurrentLevel"));
        // The first level's HUD, now gone, no longer listens.
        Delegate listeners = (Delegate)typeof(LevelEvent).GetField("LevelEvents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        // Assert.Single with a predicate fails on zero matches as well as on two, so this catches
        // a HUD listener left behind by the old scene and a new HUD that never subscribed.
        Assert.Single(listeners.GetInvocationList(), d => d.Target is GameHUD);
    }

    [Fact]
    public void MoveByKeysOrStickIsCappedAndSlowsWithoutInput()
    {
        Level();
        Rigidbody body = P.MainBlob.rigidbody;
        // The axis stays at 1 until it is set again, so the steps that follow keep pushing.
        Run("axis Horizontal 1", "step 10");
        Assert.True(body.velocity.x > 0f && P.MainBlob.transform.position.x > 0f);
        Run("step 20");
        // After 30 pushed steps the speed equals MaxSpeed to three decimal places, so the push is
        // capped.
        Assert.Equal(P.MaxSpeed, body.velocity.magnitude, 3);
        Run("axis Horizontal 0", "step");
        float v = body.velocity.x;
        Run("step");
        // One step with no input scales velocity.x by 1 − 0.02 × Deceleration. For example, a
        // Deceleration of 3.5 keeps 0.93 of the previous velocity.
        Assert.Equal(v * (1f - 0.02f * P.Deceleration), body.velocity.x, 3);

        Level("desktop", "pad");
        body = P.MainBlob.rigidbody;
        Run("stick LX 0.26", "step 5"); // 0.26^1.1 falls in the dead zone
        // Exactly zero velocity: input inside the dead zone applies no force at all, not just a
        // small one.
        Assert.Equal(Vector3.zero, body.velocity);
        Run("stick LX -1", "step 5");
        Assert.True(body.velocity.x < 0f);
    }

    [Fact]
    public void AimFollowsMouseControllerAndTouchStick()
    {
        Level();
        Transform aim = P.AimObject;
        Vector3 at = Camera.main.WorldToScreenPoint(aim.position);
        // With the mouse 100 px above the aim's screen point the angle is 90, and 100 px to its
        // left it is 180. The angle is therefore counted counter-clockwise from screen right.
        Engine.MousePosition = at + new Vector3(0f, 100f, 0f);
        Run("step");
        Assert.Equal(90f, Z(aim));
        Engine.MousePosition = at - new Vector3(100f, 0f, 0f);
        Run("step");
        Assert.Equal(180f, Z(aim));

        Level("desktop", "pad");
        aim = P.AimObject;
        Run("stick RX 1", "step");
        Assert.Equal(0f, Z(aim));
        // A small right-stick deflection hides the aim object instead of turning it.
        Run("stick RX 0.3", "step");
        Assert.False(aim.gameObject.active);
        // RY of −1 aims at 90°, so a negative stick Y points up the screen.
        Run("stick RX 0", "stick RY -1", "step");
        Assert.True(aim.gameObject.active);
        Assert.Equal(90f, Z(aim));

        Level("android");
        // A touch drag of 100 px to the left turns the aim to 180°, the same as the mouse.
        Run("drag GameHUD/TouchUI/AimThumbStick -100 0", "step");
        Assert.Equal(180f, Z(P.AimObject));
    }

    [Fact]
    public void SplitShotSendsAllSpareMatterAlongTheAim()
    {
        Level();
        // The left button fires the split shot. From a blob of 8 it makes one piece of 6 and
        // leaves the blob at 2, with no spare matter left.
        Run("mouse 1000 360", "mousebutton 0");
        PlayerMatter piece = Assert.Single(P.PieceList);
        Assert.Equal(6f, piece.GetSize());
        Assert.Equal(2f, P.MainBlob.GetSize());
        Assert.Equal(0f, P.GetMatterMeter());
        // A dot product above 0.99 means the piece moves within about 8° of the aim direction.
        Assert.True(Vector3.Dot(piece.rigidbody.velocity.normalized, P.AimObject.rotation * Vector3.right) > 0.99f);
        // With no spare matter a second split shot makes no piece and shows a message instead,
        // which is cleared again within 1.6 s.
        Run("mousebutton 0");
        Assert.Single(P.PieceList);
        Assert.Equal("Hey, I can't do that yet!", P.EntityText.text);
        Run("wait 1.6");
        Assert.Equal("", P.EntityText.text);

        Level("desktop", "pad");
        // On a pad, RT with the aim hidden by a small stick deflection fires nothing.
        Run("stick RX 0.3", "step", "pad RT");
        Assert.Empty(P.PieceList);
    }

    [Fact]
    public void SmallShotsAreRateLimitedAndRunOutAtTheMinimum()
    {
        Level();
        // Two right clicks with no time between them make only one piece of 2, which leaves the
        // blob at 6. Shots 0.12 s apart all go through.
        Run("mouse 1000 360", "mousebutton 1", "mousebutton 1");
        Assert.Equal(2f, Assert.Single(P.PieceList).GetSize());
        Assert.Equal(6f, P.MainBlob.GetSize());
        // Three shots of 2 take the blob from 8 to 2, its minimum, and the next try reports no
        // ammo.
        Run("wait 0.12", "mousebutton 1", "wait 0.12", "mousebutton 1", "wait 0.12", "mousebutton 1");
        Assert.Equal(3, P.PieceList.Count);
        Assert.Equal(2f, P.MainBlob.GetSize());
        Assert.Equal("Out of ammo!", P.EntityText.text);
        // A shot bigger than the spare matter takes only the spare.
        P.MainBlob.SetSize(3f);
        Run("wait 0.12", "mousebutton 1");
        Assert.Equal(1f, P.PieceList.Last().GetSize());
        Assert.Equal(2f, P.MainBlob.GetSize());
    }

    [Fact]
    public void RecallBringsEveryPieceBackWithinASecond()
    {
        Level();
        // Pad A starts the recall, which sets reverseMitosis on the piece.
        Run("mouse 1000 360", "mousebutton 1", "step 10", "pad A");
        PlayerMatter piece = Assert.Single(P.PieceList);
        Assert.True(piece.GetMatterState(PlayerMatter.MatterState.reverseMitosis));
        float far = Vector3.Distance(piece.transform.position, P.MainBlob.transform.position);
        Run("wait 0.5");
        // The piece has to be closer after half a second, so it travels back rather than jumping.
        Assert.True(Vector3.Distance(piece.transform.position, P.MainBlob.transform.position) < far);
        Run("wait 0.6");
        // After 1.1 s in all, the piece has merged. The blob is 8 again, the meter 6, and the
        // core's radius follows the size.
        Assert.Empty(P.PieceList);
        Assert.Equal(8f, P.MainBlob.GetSize());
        Assert.Equal(6f, P.GetMatterMeter());
        Assert.Equal(8f, P.Core.GetRadius());

        // The Space key starts the same recall as pad A.
        Run("mousebutton 1", "key Space");
        Assert.True(P.PieceList[0].GetMatterState(PlayerMatter.MatterState.reverseMitosis));
    }

    [Fact]
    public void PiecesStickMergePullPushBounceAndRecallOnNonStick()
    {
        Level();
        // A piece that hits a wall sticks: its rigidbody is removed, its collider becomes a
        // trigger and its influence collider is switched on.
        Run("mouse 1000 360", "mousebutton 1", "hit Player/Pieces/SubMatter Wall", "step");
        PlayerMatter stuck = P.PieceList[0];
        Assert.Null(stuck.rigidbody);
        Assert.True(stuck.collider.isTrigger && stuck.InfluenceCollider.active);
        // The core staying inside a stuck piece's field merges the piece back within two steps.
        Run("stay Player/Pieces/SubMatter/InfluenceCollider Player/Core", "step 2");
        Assert.Empty(P.PieceList);
        Assert.Equal(8f, P.MainBlob.GetSize());

        // A piece that hits the crate is moved under it, which the next paths show.
        Run("wait 0.12", "mousebutton 1", "step 10", "hit Player/Pieces/SubMatter _Interactives/Crate", "step");
        Rigidbody crate = GameObject.Find("_Interactives/Crate").rigidbody;
        // The core staying in the crate piece's field must print no exception and must pull the
        // crate no faster than MaxSpeed, with 0.01 of slack.
        Assert.DoesNotContain("Exception", Run("stay _Interactives/Crate/SubMatter/InfluenceCollider Player/Core"));
        Assert.NotEqual(Vector3.zero, crate.velocity);
        Assert.True(crate.velocity.magnitude <= P.MaxSpeed + 0.01f);
        Run("exit _Interactives/Crate/SubMatter/InfluenceCollider Player/Core");
        // When the core leaves the field, the test expects a root-level object named SubMatter to
        // exist.
        Assert.NotNull(Engine.FindRoot("SubMatter"));

        // The wall shots come after the crate piece has taken 2, so each is 2 and the blob ends at
        // 2.
        Run("wait 0.12", "mousebutton 1", "step 25", "hit Player/Pieces/SubMatter Wall",
            "mousebutton 1", "step 25", "hit Player/Pieces/SubMatter#2 Wall", "step",
            "enter Player/Pieces/SubMatter Player/Pieces/SubMatter#2", "step");
        // The two wall pieces combine into one of 4, and the crate's piece of 2 stays in the list.
        Assert.Equal(new[] { 2f, 4f }, P.PieceList.Select(m => m.GetSize()).OrderBy(s => s));
        Run("stay Player/Pieces/SubMatter/InfluenceCollider Player/Core");
        // The core staying in the field of the piece up and to the right pulls the blob with
        // positive x and y velocity.
        Assert.True(P.MainBlob.rigidbody.velocity.x > 0f && P.MainBlob.rigidbody.velocity.y > 0f);

        // The blob touching the bounce piece's pin absorbs it: 2 + 4 gives 6.
        Run("hit Player/Pieces/SubMatter BounceWall", "enter Player/MainBlob Player/Pieces/SubMatter/BouncePin", "step");
        Assert.Equal(6f, P.MainBlob.GetSize());
        Run("hit SubMatter NonStick");
        // A piece that hits a non-stick surface starts its recall instead of sticking.
        Assert.True(P.PieceList.Single().GetMatterState(PlayerMatter.MatterState.reverseMitosis));
    }

    [Fact]
    public void HazardsKillCountAndRespawnAtTheLastCheckpoint()
    {
        // These two arrays go in step: hazard i must leave the death effect at index i under the
        // core.
        string[] hazards = { "Spikes/Collider", "Acid/Collider", "Base/Collider", "Grinder/Blades/Collider", "Tesla/Arc", "Burner/FireEmitter/Flame" };
        string[] deaths = { "SpikeDeath", "AcidDeath", "BaseDeath", "GrindDeath", "TeslaDeath", "FireDeath" };
        Level();
        // Set to 94 so that the six deaths bring it to exactly 100.
        PlayerPrefs.SetInt("Level01LifetimeDeathCount", 94);
        for (int i = 0; i < 6; i++)
        {
            // Each round reloads scene 2, which resets the per-level death count, so only the last
            // death counts toward that total.
            Engine.Load(2);
            Engine.Step(2);
            // In the last round the collectable is picked up after a checkpoint and then lost by
            // dying.
            if (i == 5) Run("enter Player/MainBlob Checkpoint1/CheckpointTrigger", "enter Player/MainBlob Collectable/Pickup");
            // GameObject.Find skips inactive objects, so this waits up to 200 steps for a cycling
            // hazard to switch on.
            for (int f = 0; f < 200 && GameObject.Find(hazards[i]) == null; f++) Engine.Step();
            // Award 17 must not appear before any of the six deaths and must appear after the
            // sixth.
            Assert.DoesNotContain(17, m_awards);
            Run("enter Player/MainBlob " + hazards[i], "step");
            Assert.Equal(PlayerEntity.PlayerState.dead, P.GetPlayerState());
            Assert.NotNull(P.Core.transform.Find(deaths[i] + "(Clone)"));
        }
        Assert.Contains(17, m_awards);
        Assert.Contains(8, m_awards);
        Assert.Equal(100, PlayerPrefs.GetInt("Level01LifetimeDeathCount"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level01DeathCount"));
        // A pickup made after the last checkpoint is not kept: the flag stays false and the
        // collectable shows again.
        Assert.False(G.CollectableFound);
        Assert.True(Engine.FindRoot("Collectable").active);
        Transform crate = GameObject.Find("_Interactives/Crate").transform;
        // The crate is moved away, and the respawn must put it back at 30.
        crate.position = new Vector3(45f, 5f, 0f);
        Run("wait 1.1");
        Assert.Equal(PlayerEntity.PlayerState.alive, P.GetPlayerState());
        Assert.Equal(new Vector3(100f, 5f, 0f), P.MainBlob.transform.position);
        Assert.Equal(new Vector3(30f, 5f, 0f), crate.position);
        Assert.Equal("Deaths: 1", Text("GameHUD/DeathCount"));
    }

    [Fact]
    public void ACheckpointFurtherOnSavesTheCollectable()
    {
        Level();
        // Going back to Checkpoint1 after taking the collectable does not save it; only reaching
        // Checkpoint2 again does.
        Run("enter Player/MainBlob Checkpoint2/CheckpointTrigger", "enter Player/MainBlob Collectable/Pickup",
            "enter Player/MainBlob Checkpoint1/CheckpointTrigger", "step");
        Assert.Equal(0, G.GetCoinScore());
        Run("enter Player/MainBlob Checkpoint2/CheckpointTrigger", "step");
        Assert.Equal(1, G.GetCoinScore());
        Assert.Equal(1, PlayerPrefs.GetInt("Collectable_Level01"));
        Assert.Equal("Collectables: 1", Text("GameHUD/CoinScore"));
        // Touching the same checkpoint again does not count the collectable twice.
        Run("enter Player/MainBlob Checkpoint2/CheckpointTrigger", "step");
        Assert.Equal(1, G.GetCoinScore());
        Run("enter Player/MainBlob Spikes/Collider", "wait 1.1");
        // Respawning at Checkpoint2 leaves the saved collectable hidden.
        Assert.Equal(new Vector3(200f, 5f, 0f), P.MainBlob.transform.position);
        Assert.False(Engine.FindRoot("Collectable").active);
    }

    [Fact]
    public void FinishSavesTheLevelAndOpensTheCompletePanelOrTheEnd()
    {
        Level();
        PlayerPrefs.SetInt("CoinScore", 1);
        Run("enter Player/MainBlob Win", "step");
        Assert.Equal(PlayerEntity.PlayerState.win, P.GetPlayerState());
        Assert.Equal(MS.COMPLETE, Menu);
        Assert.True(MenuSystemHandler.Singleton.LevelCompletePanel.gameObject.active);
        // Winning freezes time, and the timer label must not change afterwards.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(PlayerPrefs.HasKey("GraviTimes_Level01"));
        // The best score and time are stored under Level01 keys for scene 2.
        Assert.True(PlayerPrefs.GetInt("GraviScores_Level01") > 5000);
        string time = Text("GameHUD/LevelTime");
        Run("wait 0.2");
        Assert.Equal(time, Text("GameHUD/LevelTime"));
        // Award 0 is sent exactly once for this win.
        Assert.Equal(1, m_awards.Count(a => a == 0));

        // By the same offset as scene 2 and Level01, scene 41 would write Level40 keys. This win
        // opens the end screen instead and saves no score.
        Engine.Load(41);
        Engine.Step(2);
        Run("enter Player/MainBlob Win", "step");
        Assert.Equal(MS.ENDGAME, Menu);
        Assert.False(PlayerPrefs.HasKey("GraviScores_Level40"));
    }

    [Fact]
    public void PauseStopsTimeAndIgnoresKeysUntilResumed()
    {
        Level();
        Run("key Escape");
        Assert.Equal(MS.PAUSE, Menu);
        Assert.Equal(0f, Time.timeScale);
        // While paused, shots and the mute key are ignored.
        Run("mouse 1000 360", "mousebutton 0", "key X");
        Assert.Empty(P.PieceList);
        Assert.False(Camera.main.GetComponent<AudioSource>().mute);
        // Pad A resumes from the pause menu, and pad Y opens it again.
        Run("pad A", "step");
        Assert.Equal(MS.NONE, Menu);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(GameLogic.GameStates.Play, G.GameState);
        Run("pad Y");
        Assert.Equal(MS.PAUSE, Menu);
        Run("click MenuRoot/PauseMenu/1Resume", "step");
        Assert.Equal(GameLogic.GameStates.Play, G.GameState);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void MuteAndZoomAreSavedAndApplied()
    {
        Level();
        AudioSource audio = Camera.main.GetComponent<AudioSource>();
        Run("key X");
        Assert.True(audio.mute);
        // The pref reads 0 while the sound is muted and 1 when it is not.
        Assert.Equal(0, PlayerPrefs.GetInt("Mute"));
        Run("pad U");
        Assert.False(audio.mute);
        Assert.Equal(1, PlayerPrefs.GetInt("Mute"));
        // RB and LB surround the scroll input, and the zoom ends up saved as 0.6.
        Run("pad RB", "axis \"Mouse ScrollWheel\" 1", "step 5", "axis \"Mouse ScrollWheel\" 0", "pad LB");
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("GraviZoom"), 3);
        // Worked example: y = 8.1 + 0.6 × 19.3 = 19.68 and z = −35.06 + 0.6 × (−42.46) = −60.536.
        Vector3 expected = Vector3.Lerp(new Vector3(0f, 8.1f, -35.06f), new Vector3(0f, 27.4f, -77.52f), 0.6f);
        Assert.True(Vector3.Distance(expected, Camera.main.transform.localPosition) < 0.01f);

        // The mute state and the zoom carry over into the next scene.
        Run("key X", "load 3", "step");
        Assert.True(Camera.main.GetComponent<AudioSource>().mute);
        Assert.True(Vector3.Distance(expected, Camera.main.transform.localPosition) < 0.01f);
    }

    [Fact]
    public void TheDeviceChoosesTheInputModeAndTouchControlsReachTheGame()
    {
        Level();
        Assert.True(G.EnableMouseUI && !G.EnableJoyStick && !G.EnableTouchUI);
        Assert.False(G.TouchUI.gameObject.active);
        Level("desktop", "pad");
        Assert.True(G.EnableJoyStick && !G.EnableMouseUI);
        Host.Start("desktop", "pad", null, TextWriter.Null);
        // Answering No to the controller prompt puts a pad-equipped desktop host back on mouse
        // input.
        Run("click MenuRoot/JoystickPrompt/No", "load 2", "step 2");
        Assert.True(G.EnableMouseUI && !G.EnableJoyStick);

        Host.Start("android", null, null, TextWriter.Null);
        Engine.Load(2);
        // The 1 set after Load is replaced with 3.5 during the first steps on Android.
        P.Deceleration = 1f;
        Engine.Step(2);
        Assert.True(G.EnableTouchUI && !G.EnableMouseUI && G.TouchUI.gameObject.active);
        Assert.Equal(3.5f, P.Deceleration);
        Run("drag GameHUD/TouchUI/MoveThumbStick 100 0", "step 5");
        Assert.True(P.MainBlob.rigidbody.velocity.x > 0f);
        // A small shot on touch takes three steps: the toggle, then the aim drag, then releasing
        // the aim stick.
        Run("click GameHUD/TouchUI/ShotToggle", "drag GameHUD/TouchUI/AimThumbStick 0 100", "release GameHUD/TouchUI/AimThumbStick");
        Assert.Equal(2f, Assert.Single(P.PieceList).GetSize());
        Run("click GameHUD/TouchUI/Retract");
        Assert.True(P.PieceList[0].GetMatterState(PlayerMatter.MatterState.reverseMitosis));
    }

    [Fact]
    public void ConsolePauseStopsTimeAndSoundButKeepsAPlayersMute()
    {
        Level();
        AudioSource audio = Camera.main.GetComponent<AudioSource>();
        Run("pause");
        Assert.Equal(0f, Time.timeScale);
        // The console pause mutes the sound along with stopping time.
        Assert.True(audio.mute);
        Run("resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(audio.mute);
        Run("key X", "pause", "resume");
        // Resume does not unmute a sound the player had muted with X before the pause.
        Assert.True(audio.mute);
    }

    // ---- the rules

    static void SetElapsed(GameLogic g, double seconds)
    {
        // The timer start is placed seconds + 0.5 in the past. This keeps the reading between
        // whole seconds, so small delays do not cross into the next second: SetElapsed(g, 50) must
        // record as 50. A negative value puts the start in the future.
        typeof(GameLogic).GetField("m_timerElapsed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(g, DateTime.Now - TimeSpan.FromSeconds(seconds + 0.5));
    }

    static void Event(LevelEvent.LevelState state, int times = 1)
    {
        // Raises the static level event directly for Level01, without any gameplay.
        for (int i = 0; i < times; i++) LevelEvent.levelEvent("Level01", 1, state);
    }

    [Fact]
    public void ScoreClampsEachPartAndAddsTheBonuses()
    {
        GameLogic g = Level();
        // Each part removes at most 1000. Time costs 3 per second, so 100 s gives −300 and 1000 s
        // is capped at −1000. Deaths cost 200 each, so 6 is capped at −1000. Shots cost 5 each, so
        // 250 is capped at −1000. The collectable adds 1000, and two COMPLETE events add 5000.
        Assert.Equal(3000, g.GetScore());
        SetElapsed(g, 100);
        Assert.Equal(2700, g.GetScore());
        SetElapsed(g, 1000);
        Assert.Equal(2000, g.GetScore());
        SetElapsed(g, -100);
        Assert.Equal(3000, g.GetScore());
        Event(LevelEvent.LevelState.DEATH, 2);
        Assert.Equal(2600, g.GetScore());
        Event(LevelEvent.LevelState.DEATH, 4);
        Assert.Equal(2000, g.GetScore());
        Event(LevelEvent.LevelState.SHOOT, 100);
        Assert.Equal(1500, g.GetScore());
        Event(LevelEvent.LevelState.SHOOT, 150);
        Assert.Equal(1000, g.GetScore());
        g.CollectableFound = true;
        Assert.Equal(2000, g.GetScore());
        Event(LevelEvent.LevelState.COMPLETE, 2);
        Assert.Equal(7000, g.GetScore());
    }

    [Fact]
    public void TimeKeepsTheShortestAndScoreTheHighestAfterTheFirst()
    {
        GameLogic g = Level();
        SetElapsed(g, 50);
        Event(LevelEvent.LevelState.COMPLETE);
        // The first COMPLETE stores both the time and the score as they are.
        Assert.Equal(50, g.Times);
        Assert.Equal(g.GetScore(), g.Scores);
        int best = g.Scores;
        SetElapsed(g, 60);
        Event(LevelEvent.LevelState.COMPLETE);
        Assert.Equal(50, g.Times);
        Assert.Equal(best, g.Scores);
        SetElapsed(g, 40);
        Event(LevelEvent.LevelState.COMPLETE);
        Assert.Equal(40, g.Times);
        // Finishing 10 s faster saves 30 score points, at 3 per second.
        Assert.Equal(best + 30, g.Scores);
        // With both cleared to 0, the next finish counts as the first even though it is slower.
        g.Times = 0;
        g.Scores = 0;
        SetElapsed(g, 70);
        Event(LevelEvent.LevelState.COMPLETE);
        Assert.Equal(70, g.Times);
        Assert.Equal(g.GetScore(), g.Scores);
    }

    [Fact]
    public void CombineMatterCapsAtMaxAndKeepsTheMainBlob()
    {
        GameLogic g = Level();
        // Three small shots leave three pieces of 2 and the blob at 2.
        Run("mouse 1000 360", "mousebutton 1", "wait 0.12", "mousebutton 1", "wait 0.12", "mousebutton 1", "wait 0.12");
        PlayerMatter a = P.PieceList[0], b = P.PieceList[1], c = P.PieceList[2], main = P.MainBlob;
        g.CombineMatter(a, b);
        // The first argument is absorbed into the second and marked for deletion.
        Assert.True(g.IsMarkedForDeletion(a));
        Assert.Equal(4f, b.GetSize());
        Assert.Equal(0f, P.GetMatterMeter());
        // Combining with a piece already marked changes nothing.
        g.CombineMatter(a, c);
        Assert.Equal(2f, c.GetSize());
        // When the main blob is the second argument it still keeps its place and grows: 2 + 4 = 6.
        g.CombineMatter(b, main);
        Assert.True(g.IsMarkedForDeletion(b));
        Assert.Equal(6f, main.GetSize());
        Assert.Equal(4f, P.GetMatterMeter());
        c.SetSize(5f);
        // With the main blob as the first argument, the other piece is the one marked. The sum of
        // 6 + 5 = 11 is capped at 8.
        g.CombineMatter(main, c);
        Assert.True(g.IsMarkedForDeletion(c));
        Assert.Equal(8f, main.GetSize());
        Assert.Equal(6f, P.GetMatterMeter());
        g.CombineMatter(main, main);
        Assert.Equal(8f, main.GetSize());
        Assert.False(g.IsMarkedForDeletion(main));

        Run("mousebutton 1");
        PlayerMatter d = P.PieceList.Single();
        d.SetMatterState(PlayerMatter.MatterState.reverseMitosis, true);
        // A piece being recalled, or a null piece, is refused.
        g.CombineMatter(d, main);
        g.CombineMatter(null, main);
        Assert.False(g.IsMarkedForDeletion(d));
        Assert.Equal(6f, main.GetSize());
    }

    [Fact]
    public void DestroyMatterSafeRefusesNullAndTheMainBlobAndDefersTheRest()
    {
        GameLogic g = Level();
        Run("mouse 1000 360", "mousebutton 1");
        PlayerMatter piece = P.PieceList.Single(), main = P.MainBlob;
        Assert.False(g.DestroyMatterSafe(null));
        Assert.False(g.DestroyMatterSafe(main));
        P.MainBlob = null;
        // With no main blob set, even an ordinary piece is refused.
        Assert.False(g.DestroyMatterSafe(piece));
        P.MainBlob = main;
        Assert.True(main.gameObject.active && piece.gameObject.active);
        Assert.True(g.DestroyMatterSafe(piece));
        Assert.False(piece.gameObject.active);
        Assert.Empty(P.PieceList);
        // The piece is hidden and taken out of the list at once, but the object itself survives
        // until the next step destroys it and clears the mark.
        Assert.True(g.IsMarkedForDeletion(piece) && piece);
        Engine.Step();
        Assert.False(piece);
        Assert.False(g.IsMarkedForDeletion(piece));
    }

    [Fact]
    public void DeadZoneAndCanShoot()
    {
        GameLogic g = Level();
        PlayerEntity p = P;
        // Points checked: ±0.24 gives 0, ±0.575 gives ±0.5, and 0.95 is capped at 1.
        Assert.Equal(0f, p.InterpolateDeadZone(0.24f));
        Assert.Equal(0f, p.InterpolateDeadZone(-0.24f));
        Assert.Equal(0.5f, p.InterpolateDeadZone(0.575f), 4);
        Assert.Equal(-0.5f, p.InterpolateDeadZone(-0.575f), 4);
        Assert.Equal(1f, p.InterpolateDeadZone(0.95f));
        Assert.Equal(-1f, p.InterpolateDeadZone(-1f));

        Assert.True(g.CanShoot());
        Run("key Escape");
        Assert.False(g.CanShoot());
        // DebugOn lets shots through even while paused.
        g.DebugOn = true;
        Assert.True(g.CanShoot());
    }

    // Plays scene N to the finish after setup; the awards the win-state checks sent.
    List<int> Finish(int scene, Action setup = null, params string[] commands)
    {
        // This loads a scene on the running host without starting a new one.
        Engine.Load(scene);
        Engine.Step(2);
        if (setup != null) setup();
        Run(commands);
        // Awards sent during setup and the commands are dropped, so only the win's awards are
        // returned.
        m_awards.Clear();
        Run("enter Player/MainBlob Win", "step 2");
        return m_awards.ToList();
    }

    /// <summary>
    /// Counts a death through the level event without the blob dying.
    /// </summary>
    static readonly Action Died = () => LevelEvent.levelEvent("", 0, LevelEvent.LevelState.DEATH);

    [Fact]
    public void WinAwardsForCollectablesAndNoDeaths()
    {
        Level();
        Assert.DoesNotContain(9, Finish(2));
        // Scene 3 with no deaths gives award 9 and nothing else, and one death removes it.
        Assert.Equal(new[] { 9 }, Finish(3));
        Assert.DoesNotContain(9, Finish(3, Died));
        PlayerPrefs.SetInt("CoinScore", 1);
        // Saved coin counts of 1, 20 and 40 add awards 0, then 6, then 7.
        Assert.Equal(new[] { 0 }, Finish(3, Died));
        PlayerPrefs.SetInt("CoinScore", 20);
        Assert.Equal(new[] { 0, 6 }, Finish(3, Died));
        PlayerPrefs.SetInt("CoinScore", 40);
        Assert.Equal(new[] { 0, 6, 7 }, Finish(3, Died));
    }

    [Fact]
    public void WinAwardsForChaptersSpeedAndCollectables()
    {
        Level();
        // Scenes 11, 21, 31 and 41 each give their own award (1 to 4) plus 9 and 12 to 15. One
        // death leaves only the first of these.
        Assert.Equal(new[] { 1, 9, 12 }, Finish(11).OrderBy(a => a));
        Assert.Equal(new[] { 1 }, Finish(11, Died));
        Assert.Contains(19, Finish(11, null, "enter Player/MainBlob Collectable/Pickup"));
        Assert.DoesNotContain(20, Finish(12));
        Assert.Contains(20, Finish(12, null, "enter Player/MainBlob Collectable/Pickup"));
        PlayerPrefs.DeleteKey("CoinScore");
        Assert.Equal(new[] { 2, 9, 13 }, Finish(21).OrderBy(a => a));
        Assert.Equal(new[] { 2 }, Finish(21, Died));
        Assert.Equal(new[] { 3, 9, 14 }, Finish(31).OrderBy(a => a));
        Assert.Equal(new[] { 3 }, Finish(31, Died));
        Assert.Equal(new[] { 4, 9, 15 }, Finish(41).OrderBy(a => a));
        Assert.Equal(new[] { 4 }, Finish(41, Died));
        // Award 16 is given in scene 6 but not in scene 7.
        Assert.Contains(16, Finish(6));
        Assert.DoesNotContain(16, Finish(7));
    }

    [Fact]
    public void WinAwardsForPathsAndShots()
    {
        Level();
        Assert.Contains(18, Finish(5, null, "enter Player/MainBlob AwardTrigger"));
        Assert.DoesNotContain(18, Finish(5));
        Assert.Equal(new[] { 9, 21, 22, 23 }, Finish(19).OrderBy(a => a));
        // The trigger, the shots and the recall together leave only award 9 in scene 19.
        Assert.Equal(new[] { 9 }, Finish(19, null, "enter Player/MainBlob AwardTrigger", "mouse 1000 360",
            "mousebutton 1", "wait 0.12", "mousebutton 1", "wait 0.12", "mousebutton 1", "key Space"));
        // These two states are set first, so the trigger in scene 23 can complete award 24.
        PlayerPrefs.SetInt("Award23State_DOWN", 1);
        PlayerPrefs.SetInt("Award23State_MIDDLE", 1);
        Assert.DoesNotContain(24, Finish(23));
        Assert.Contains(24, Finish(23, null, "enter Player/MainBlob AwardTrigger"));
        // In scene 24 a small shot gives award 25, and a split shot does not.
        Assert.Contains(25, Finish(24, null, "mouse 1000 360", "mousebutton 1"));
        Assert.DoesNotContain(25, Finish(24, null, "mouse 1000 360", "mousebutton 0"));
    }
}
