/*
 * Checks level objects in scenes 2, 23, 41 and 42, such as environment volumes, switches, enemies,
 * the boss, camera and look scripts, and utilities, by driving a desktop host with commands. Level
 * puts a new StringWriter in the static s_out and gives it to the host, and Run writes every
 * command's output into that same writer. A test can then search the collected text for
 * exceptions, gizmo lines or logged button presses. A test must call Level, or set s_out itself,
 * before Run, and a second Level discards the earlier output. Objects are reached through the base
 * class's Go and Get, which look a path up under a named root.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 27-32: environment, switches and triggers, enemies, the boss, camera and look, utilities.
public class WorldTests : EngineTest
{
    /// <summary>
    /// Shared between tests; the assembly attribute turns off parallel runs, so two tests never
    /// write into it at once.
    /// </summary>
    static StringWriter s_out;

    static void Level(int scene)
    {
        s_out = new StringWriter();
        Host.Start("desktop", null, null, s_out);
        Run("load " + scene, "step 3");
    }

    static void Run(params string[] lines) { foreach (string l in lines) Host.Execute(l, s_out); }

    static PlayerEntity Player { get { return GameLogic.Singleton.playerEntity; } }
    /// <summary>
    /// Joins every material name with commas, for example "switchPanelDefault,switchMatDefault" for
    /// a two-material renderer.
    /// </summary>
    static string Mats(string path) { return string.Join(",", Get<Renderer>(path).sharedMaterials.Select(m => m.name)); }

    // ---- one test a job

    [Fact]
    public void EnvironmentPushesSlidesSplitsPullsAndCarriesTheBlob()
    {
        Level(2);
        Run("stay Player/MainBlob GravityUp", "step");
        Assert.True(Player.MainBlob.rigidbody.velocity.y > 0f);
        // The slippery area removes deceleration, and it returns to 3.5 within 0.6 s after
        // leaving.
        Run("enter Player/MainBlob Slippery");
        Assert.Equal(0f, Player.Deceleration);
        Run("exit Player/MainBlob Slippery", "wait 0.6");
        Assert.Equal(3.5f, Player.Deceleration);

        Run("mouse 1000 360", "mousebutton 0", "enter Player/Pieces/SubMatter ReversePolarity", "stay Player/Pieces/SubMatter ReversePolarity", "step 5");
        // Entering and staying together add exactly one effect under the piece's field, and it
        // moves the piece more than 10 units in x in five steps.
        Assert.Equal(1, Go("Player/Pieces/SubMatter/InfluenceCollider").transform.childCount);
        Vector3 piece = Go("Player/Pieces/SubMatter").transform.position;
        Run("step 5");
        Assert.True(Go("Player/Pieces/SubMatter").transform.position.x > piece.x + 10f);
        // Inside an inhibitor a recall does nothing, and after leaving it the recall works.
        Run("enter Player/Pieces/SubMatter Inhibitor", "key Space", "wait 1.1");
        Assert.Single(Player.PieceList);
        Run("exit Player/Pieces/SubMatter Inhibitor", "key Space", "wait 1.1");
        Assert.Empty(Player.PieceList);

        // The grate drops the blob to MinSize, splits off one piece and throws the blob upward
        // faster than 10.
        Run("hit Player/MainBlob Grate", "step");
        Assert.Equal(Player.MinSize, Player.MainBlob.GetSize());
        Assert.Single(Player.PieceList);
        Assert.True(Player.MainBlob.rigidbody.velocity.y > 10f);

        Run("hit Player/MainBlob _Interactives/Platform");
        float x = Player.MainBlob.transform.position.x;
        Run("step 10");
        // The platform carries the blob as a child, and the Unparent volume hands it back to
        // Player.
        Assert.Equal(Go("_Interactives/Platform").transform, Player.MainBlob.transform.parent);
        Assert.True(Player.MainBlob.transform.position.x > x + 0.3f);
        Run("enter MainBlob Unparent");
        Assert.Equal(Go("Player").transform, Player.MainBlob.transform.parent);

        Assert.True(Go("Grinder/Blades").transform.rotation.eulerAngles.y > 0f);
        Assert.Equal(new Vector3(2f, 3f, 1f), Go("Sign").transform.localScale);
        Go("Sign").transform.localScale = new Vector3(2f, 1f, 1f);
        Run("step");
        // The sign's scale is set back to (2, 3, 1) on each step, even after being changed.
        Assert.Equal(new Vector3(2f, 3f, 1f), Go("Sign").transform.localScale);
    }

    [Fact]
    public void SwitchesCheckpointsAndTriggersActOnTheBlob()
    {
        Level(2);
        Run("enter Player/MainBlob Switch", "step");
        Assert.True(Get<Animation>("_Interactives/Door").isPlaying);
        Assert.Equal("switchTrimLightingOn", Mats("Trail/Straight/Mesh"));
        Assert.Equal("switchTrimLightingAngleOn", Mats("Trail/Angle/Mesh"));
        Assert.Equal("checkpoint_off", Mats("Checkpoint1/Mesh"));
        Run("enter Player/MainBlob Collectable/Pickup", "enter Player/MainBlob Checkpoint1/CheckpointTrigger");
        Assert.Equal("checkpoint_on", Mats("Checkpoint1/Mesh"));
        Assert.True(Get<Animation>("Checkpoint1/Flag").isPlaying);

        // Respawn before Checkpoint2 (the switch's) reverses the door and darkens the trails;
        // the collectable saved at Checkpoint1 stays hidden.
        Run("enter Player/MainBlob Spikes/Collider", "wait 1.2");
        // The door animation playing at speed −1 means the door closes again after the respawn.
        Assert.Equal(-1f, Get<Animation>("_Interactives/Door")["DoorOpen"].speed);
        Assert.True(Get<Animation>("_Interactives/Door").isPlaying);
        Assert.Equal("switchTrimLighting", Mats("Trail/Straight/Mesh"));
        Assert.False(Go("Collectable").active);

        Run("enter Player/MainBlob AnimationTrigger", "step");
        Assert.True(Get<Animation>("_Interactives/Lift1").isPlaying);
        Assert.False(Get<Animation>("_Interactives/Lift2").isPlaying);
        // The second lift starts only after a delay of up to 1.6 s.
        Run("wait 1.6");
        Assert.True(Get<Animation>("_Interactives/Lift2").isPlaying);

        Run("enter Player/MainBlob MaterialSwap", "enter Player/MainBlob CameraLerp", "step 2");
        Assert.Equal("ScreenOn", Mats("Screen"));
        Camera cam = Camera.main;
        Assert.True(cam.GetComponent<triggerCameraSwitchLerp>().enabled);
        Assert.Equal("End", cam.transform.parent.name);

        Level(23); // the path taken in scene 23 is kept for award 24
        Run("enter Player/MainBlob AwardTrigger", "enter Player/MainBlob Win", "step 3");
        Assert.Equal(1, PlayerPrefs.GetInt("Award23State_UP"));
    }

    [Fact]
    public void EnemyKillsTheBlobAndShrinksAwayUnderMatter()
    {
        Level(2);
        // An enemy hit kills the blob, counts a death, and the blob respawns within 1.2 s.
        Run("hit Player/MainBlob Enemy", "step");
        Assert.Equal(PlayerEntity.PlayerState.dead, Player.GetPlayerState());
        Assert.Equal(1, GameLogic.Singleton.GetDeaths());
        Run("wait 1.2");
        Assert.Equal(PlayerEntity.PlayerState.alive, Player.GetPlayerState());

        Run("mouse 1000 360", "mousebutton 0", "hit Player/Pieces/SubMatter Enemy", "wait 0.5");
        // Half a second after a piece hits it, the enemy is shrinking and has no physics. It is
        // gone after 1.2 s in all.
        Assert.InRange(Go("Enemy").transform.localScale.x, 0.2f, 0.8f);
        Assert.Null(Go("Enemy").GetComponent<Rigidbody>());
        Assert.False(Go("Enemy").GetComponent<Collider>().enabled);
        Run("wait 0.7");
        Assert.Null(Go("Enemy"));
    }

    [Fact]
    public void BossMovesAimsSplitsRecallsAndDies()
    {
        Level(41);
        BossEntity boss = BossEntity.Singleton;
        // The boss starts at (150, 5). MoveTo sends it left toward the point.
        Assert.Equal(new Vector3(150f, 5f, 0f), boss.MainBlob.transform.position);
        Run("send Boss/MainBlob MoveTo BossPoint", "step 20");
        Assert.True(boss.IsMoving && boss.MainBlob.rigidbody.velocity.x < 0f);
        Run("send Boss/MainBlob AimAtObject Player/MainBlob", "step 15");
        Assert.True(Go("Boss/Core/AimPivot/Aim").active);
        // Aiming at the player switches on the aim and moves the eye texture.
        Assert.Equal(0.5f, boss.Core.EyeTexture.uvRect.x);
        Assert.True(boss.Core.EyeTexture.transform.localPosition.x < 0.5f);

        Run("send Boss/MainBlob Mitosis 4", "hit Boss/Pieces/SubMatter Wall", "step 2");
        Assert.Single(boss.PieceList);
        // A split of 4 from the boss's 10 leaves 6, and the piece sticks to the wall like a player
        // piece.
        Assert.Equal(6f, boss.MainBlob.GetSize());
        Assert.True(boss.PieceList[0].collider.isTrigger);
        Assert.Null(boss.PieceList[0].rigidbody);
        Run("send Boss/MainBlob ReverseMitosis", "wait 1.1");
        Assert.Empty(boss.PieceList);
        Assert.Equal(10f, boss.MainBlob.GetSize());

        // A piece on a platform leaves the main blob where it is; one staying in a reverse-polarity field gets one
        // field effect.
        Run("send Boss/MainBlob Mitosis 4", "step 2", "hit Boss/Pieces/SubMatter _Interactives/Platform");
        // A piece on a platform leaves the main blob parented under Boss.
        Assert.Equal(Go("Boss").transform, boss.MainBlob.transform.parent);
        int effects = Go("Boss/Pieces/SubMatter/InfluenceCollider").transform.childCount;
        Run("enter Boss/Pieces/SubMatter ReversePolarity", "stay Boss/Pieces/SubMatter ReversePolarity");
        Assert.Equal(effects + 1, Go("Boss/Pieces/SubMatter/InfluenceCollider").transform.childCount);
        Run("send Boss/MainBlob ReverseMitosis", "wait 1.1");

        // A piece stuck on a moveable object meets the boss's core, which has a body to cap.
        Run("send Boss/MainBlob Mitosis 4", "wait 0.3", "hit Boss/Pieces/SubMatter _Interactives/Crate", "step 10",
            "stay _Interactives/Crate/SubMatter/InfluenceCollider Boss/Core", "step 5");
        // Searches everything the host printed in this test for exceptions.
        Assert.DoesNotContain("Exception", s_out.ToString());

        // The player's death puts the boss back as it was at the level start, every piece gone.
        Run("send Boss/MainBlob ReverseMitosis", "wait 1.1", "send Boss/MainBlob Mitosis 4", "step 2", "send Boss/MainBlob Mitosis 2", "step 2");
        Assert.Equal(2, boss.PieceList.Count);
        // The player's death puts the boss back to 10 with no pieces.
        Run("enter Player/MainBlob Base/Collider", "wait 1.2");
        Assert.Empty(boss.PieceList);
        Assert.Equal(10f, boss.MainBlob.GetSize());

        Run("send Boss/MainBlob SetFSMState Attack");
        // The command passes the state name on to the PlayMaker FSM as its last event.
        Assert.Equal("Attack", boss.MainBlob.GetComponent<PlayMakerFSM>().LastEvent);
        AudioSource src = boss.AudioSrc;
        Run("send Boss/MainBlob Mitosis 4", "step 2", "send Boss/MainBlob Mitosis 2", "wait 0.3",
            "hit Boss/Pieces/SubMatter _Interactives/Crate", "hit Boss/Pieces/SubMatter _Interactives/Crate");
        // Both pieces hang under the crate until the boss dies, and the death clears them.
        Assert.Equal(2, Go("_Interactives/Crate").transform.childCount);
        Run("enter Boss/MainBlob Spikes/Collider", "step 2");
        Assert.Equal(0, Go("_Interactives/Crate").transform.childCount);
        Assert.Equal("BossDeath", src.LastPlayed.name);
        Assert.True(Get<Animation>("BossDoor/Door").isPlaying);
        Assert.Equal(1, PlayerPrefs.GetInt("Awards_5_Key"));
        Assert.Null(Go("Boss"));
    }

    [Fact]
    public void CameraFollowsAndTheLookScriptsRun()
    {
        Level(2);
        Run("axis Horizontal 1", "step 10", "wait 0.5");
        CameraFollow follow = Get<CameraFollow>("CameraRig");
        // The rig sits at the blob's position offset by Ahead, Height and minus Distance.
        Assert.Equal(Player.MainBlob.transform.position + new Vector3(follow.Ahead, follow.Height, -follow.Distance), follow.transform.position);
        Assert.NotEqual(0f, Go("Spectator").transform.rotation.eulerAngles.y);
        Assert.True(Get<Renderer>("Conveyor").material.GetTextureOffset("_MainTex").x > 0.2f);
        Assert.Equal(3000, Get<Renderer>("Glass").sharedMaterial.renderQueue);
        UILabel fps = Get<UILabel>("GameHUD/FPS");
        Assert.EndsWith(" FPS", fps.text);
        Assert.Equal(Color.green, fps.material.color);
        Run("gizmos");
        // The gizmos command prints the drawn shapes to s_out.
        Assert.Contains("WireCube (170.0, 5.0, 0.0) (10.0, 10.0, 10.0)", s_out.ToString());
        Assert.Contains("Line (205.0, 5.0, 0.0) (205.0, 65.0, 0.0)", s_out.ToString());
    }

    [Fact]
    public void UtilitiesOpenSteamTestTheControllerAndKeepOneOuyaObject()
    {
        // The controller test played on its own: each press logged, the stick read, the scene kept.
        s_out = new StringWriter();
        // The two extra arguments start the host straight in scene 42, which the loaded-level
        // check confirms.
        Host.Start("desktop", null, null, s_out, null, 42);
        Run("pad U", "stick LX 0.5", "step", "pad O");
        // Keeps only the log lines about buttons and takes the text after "BUTTON_", which is 7
        // characters long.
        Assert.Equal(new[] { "U ButtonState:KeyDown", "U ButtonState:KeyUp", "O ButtonState:KeyDown", "O ButtonState:KeyUp" },
            s_out.ToString().Split('\n').Where(l => l.Contains("Button:")).Select(l => l.Substring(l.IndexOf("BUTTON_") + 7).Trim()));
        Assert.Contains("LX:0.33333334,LY:0", GUILayout.Drawn);
        Assert.Equal(42, Application.loadedLevel);

        s_out = new StringWriter();
        Host.Start("desktop", null, null, s_out);
        GameObject ogo = Engine.FindRoot("OuyaGameObject");
        Run("click MenuRoot/MainMenu/5Store", "step 2", "click MenuRoot/StoreDisabled/Steam");
        Assert.Contains("opened URL: http://steamcommunity.com/", s_out.ToString());

        // After leaving scene 42 and coming back to the menu there is exactly one object of that
        // name, and it is a new instance.
        Run("load 42", "step", "load 0", "step");
        Assert.Single(Engine.Roots, r => r.name == "OuyaGameObject");
        Assert.NotSame(ogo, Engine.FindRoot("OuyaGameObject"));

        // The test expects at least one generation-2 collection during 30 steps.
        int collections = System.GC.CollectionCount(2);
        Run("step 30");
        Assert.True(System.GC.CollectionCount(2) > collections);
    }

    // ---- the rules the jobs rest on

    [Fact]
    public void EmitterCyclesOffAndOnWithColliderPanelAndBatteryTicks()
    {
        Level(2);
        GameObject arc = Go("Tesla/Arc"), flame = Go("Burner/FireEmitter/Flame");
        UISlider battery = Get<UISlider>("Tesla/Battery");
        // Off for RangeOff (2 s): the battery fills 0.1 each 0.2 s.
        Run("wait 0.9");
        Assert.False(arc.active);
        Assert.False(flame.active);
        Assert.InRange(battery.sliderValue, 0.35f, 0.65f);
        Assert.Equal("switchPanelDefault,switchMatDefault", Mats("Tesla/mesh_panel"));
        // On for RangeOn (1 s): full battery, collider and blue panel.
        Run("wait 1.2");
        Assert.True(arc.active);
        Assert.True(flame.active);
        Assert.Equal(1f, battery.sliderValue);
        Assert.Equal("switchPanelBlue,switchMatBlue", Mats("Tesla/mesh_panel"));
        Assert.True(Get<ParticleSystem>("Tesla/Spark").enableEmission);
        // After 3.2 s the emitter is off again and the battery has started over.
        Run("wait 1.1");
        Assert.False(arc.active);
        Assert.InRange(battery.sliderValue, 0f, 0.25f);
    }

    [Fact]
    public void KeepInBoundsCorrectsOneCornerAStep()
    {
        Level(2);
        // Bounds: centre (150, 20), size (400, 100, 10), so x -50..350, y -30..70.
        KeepInBounds crate = Get<KeepInBounds>("_Interactives/Crate");
        crate.transform.position = new Vector3(-100f, 100f, 0f);
        Assert.True(crate.IsOutOfBounds());
        // Each step corrects one axis only, putting it 0.5 inside the edge: first x to −49.5, then
        // y to 69.5.
        Run("step");
        Assert.Equal(new Vector3(-49.5f, 100f, 0f), crate.transform.position);
        Run("step");
        Assert.Equal(new Vector3(-49.5f, 69.5f, 0f), crate.transform.position);
        Assert.False(crate.IsOutOfBounds());
    }

    [Fact]
    public void UVsRotateThenOffsetThenScale_SheetFramesRunRowByRowFromTheTop()
    {
        Level(2);
        GameObject quad = new GameObject("Quad");
        Mesh mesh = new Mesh();
        mesh.uv = new[] { new Vector2(1f, 0f) };
        quad.AddComponent<MeshFilter>().sharedMesh = mesh;
        UVManipulate uv = quad.AddComponent<UVManipulate>();
        uv.Rotation = 90f;
        uv.UVOffset = new Vector2(0.5f, 0f);
        uv.UVScaleOffset = new Vector2(2f, 1f);
        Run("step");
        Vector2 got = quad.GetComponent<MeshFilter>().mesh.uv[0];
        // (1, 0) turned 90° counter-clockwise about the origin is (0, 1). Offset by 0.5 in x it
        // becomes (0.5, 1), and doubled in x it becomes (1, 1).
        Assert.Equal(1f, got.x, 4);
        Assert.Equal(1f, got.y, 4);

        // Torch: a 4x2 sheet at 10 frames a second.
        Material torch = Get<Renderer>("Torch").material;
        for (int i = 0; i < 6; i++)
        {
            Run("wait 0.1");
            // frame = floor(t × 10) mod 8. The column is frame % 4 × 0.25, and frames 0 to 3 sit
            // in the upper row at y 0.5. For example, t = 0.5 gives frame 5, so (0.25, 0).
            int frame = (int)(Time.timeSinceLevelLoad * 10) % 8;
            Assert.Equal(new Vector2(frame % 4 * 0.25f, frame < 4 ? 0.5f : 0f), torch.GetTextureOffset("_MainTex"));
            Assert.Equal(new Vector2(0.25f, 0.5f), torch.GetTextureScale("_MainTex"));
        }
    }

    [Fact]
    public void MergedMeshShiftsEachPartsIndicesByTheVerticesBeforeIt()
    {
        Level(2);
        Mesh merged = Get<SkinnedMeshRenderer>("Machine").sharedMesh;
        // Each part has 4 vertices, so the second part's 0, 2, 1 shifts to 4, 6, 5. Its vertices
        // take bone 1.
        Assert.Equal(new[] { 0, 2, 1, 2, 3, 1, 4, 6, 5, 6, 7, 5 }, merged.triangles);
        Assert.Equal(new[] { 0, 0, 0, 0, 1, 1, 1, 1 }, merged.boneWeights.Select(w => w.boneIndex0));
        Assert.False(Get<Renderer>("Machine/PartA").enabled);
        Assert.False(Get<Renderer>("Machine/PartB").enabled);

        GameObject box = new GameObject("Box");
        box.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[3], triangles = new[] { 0, 1, 2 } };
        box.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Steel" };
        // With no meshes listed, the merger uses the object's own mesh and material.
        box.AddComponent<MeshMerger>().meshFilters = new MeshFilter[0];
        Run("step");
        Assert.StartsWith("Steel", box.GetComponent<SkinnedMeshRenderer>().sharedMaterial.name);
    }

    [Fact]
    public void BossSplitsOnlyFromTwiceMinSizeAndMergesUpToMaxSize()
    {
        Level(41);
        BossEntity boss = BossEntity.Singleton; // MinSize 2, MaxSize 10
        // 3.9 is under twice MinSize (4), so no split happens. At exactly 4 the split leaves 3,
        // which is again too small to split.
        boss.MainBlob.SetSize(3.9f);
        boss.Mitosis(1f);
        Assert.Empty(boss.PieceList);
        boss.MainBlob.SetSize(4f);
        boss.Mitosis(1f);
        Assert.Single(boss.PieceList);
        Assert.Equal(3f, boss.MainBlob.GetSize());
        boss.Mitosis(1f);
        Assert.Single(boss.PieceList);

        BossMatter piece = boss.PieceList[0];
        piece.SetSize(4f);
        boss.MainBlob.SetSize(9f);
        // 9 + 4 = 13 is capped at MaxSize 10. The meter is then 10 − 2 = 8, and the core's radius
        // follows the size.
        boss.Recombine(piece);
        Assert.Equal(10f, boss.MainBlob.GetSize());
        Assert.Equal(8f, boss.GetMatterMeter());
        Assert.Equal(10f, boss.Core.GetRadius());
        Assert.Empty(boss.PieceList);
    }

    [Fact]
    public void DeathTypeComesFromTheHazardsParentOrGrandparent()
    {
        Level(2);
        Run("enter Player/MainBlob Spikes/Collider"); // parent Spikes
        Assert.True(PlayerPrefs.HasKey("SpikeDeath"));
        Assert.NotNull(Go("Player/Core/SpikeDeath(Clone)"));
        // The grinder collider sits two levels below Grinder, so the death type is taken from the
        // grandparent.
        Run("wait 1.2", "enter Player/MainBlob Grinder/Blades/Collider"); // grandparent Grinder
        Assert.True(PlayerPrefs.HasKey("GrindDeath"));
        Assert.False(PlayerPrefs.HasKey("BaseDeath"));
    }
}
