// Jobs 10 to 14: the cube-sides platformer level (controller, side cameras, start/finish,
// obstacles with the screen fader, side switches), played as the level's scene runs them.
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class PlatformerTests
{
    /// <summary>
    /// Static fields are shared by the helpers and the tests; every call to Level overwrites them,
    /// so each test must call Level before using them.
    /// </summary>
    static CubeSides2DController player;
    static Animator anim;
    static Transform cam, anchor1;
    static LevelProgress level;
    static GameObject startPanel, winPanel;
    static Button startButton;
    static Image fade;

    static readonly Vector3 Spawn0 = new Vector3(0f, 1f, 0f), Spawn1 = new Vector3(20f, 1f, 5f);

    // The level: ground on layer 8, the player at spawn 0 on side 0 (X), side 1 runs along Z with
    // inverted input at twice the speed; camera anchors, spawns, panels and the fader per side.
    static void Level(System.Action zones = null)
    {
        Host.Play(() =>
        {
            // Ground centred at y = -0.5 and 1 unit high, so its top is at y = 0 across an 80 by
            // 80 area.
            var ground = new GameObject("Ground") { layer = 8 };
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(80f, 1f, 80f);

            var go = new GameObject("Player") { tag = "Player" };
            go.transform.position = Spawn0;
            anim = go.AddComponent<Animator>();
            // Declares the parameters the controller writes; Host.Parameter reads Speed and
            // IsGrounded, and Count tallies the triggers.
            Host.DeclareParameters(anim, ("Speed", AnimatorControllerParameterType.Float), ("IsGrounded", AnimatorControllerParameterType.Bool),
                ("Jump", AnimatorControllerParameterType.Trigger), ("Damage", AnimatorControllerParameterType.Trigger));
            player = go.AddComponent<CubeSides2DController>();
            var feet = new GameObject("GroundCheck").transform;
            feet.SetParent(go.transform);
            // The ground check sits one unit below the pivot, so a player at y = 1 stands on the
            // ground's top surface.
            feet.localPosition = new Vector3(0f, -1f, 0f);
            player.groundCheck = feet;
            // Only layer 8, the ground's layer, counts as ground.
            player.groundMask = 1 << 8;
            player.animator = anim;
            // Side 0 keeps the defaults and moves along X. Side 1 moves along Z, inverted, at
            // twice the speed, so D on side 1 moves toward -Z.
            player.sides = new[]
            {
                new CubeSides2DController.SideConfig(),
                new CubeSides2DController.SideConfig { horizontalAxis = CubeSides2DController.HorizontalAxis.Z, invertHorizontal = true, speedMultiplier = 2f },
            };

            var camGo = new GameObject("Main Camera") { tag = "MainCamera" };
            camGo.AddComponent<Camera>();
            cam = camGo.transform;
            var anchor0 = new GameObject("Anchor0").transform;
            anchor0.position = new Vector3(0f, 2f, -10f);
            anchor1 = new GameObject("Anchor1").transform;
            anchor1.position = new Vector3(30f, 2f, 5f);
            // A yaw of -90° is read back as 270° in eulerAngles, which the camera test checks.
            anchor1.rotation = Quaternion.Euler(0f, -90f, 0f);
            camGo.AddComponent<CameraSideManager>().sideConfigs = new[]
            {
                new CameraSideManager.SideCameraConfig { anchor = anchor0 }, new CameraSideManager.SideCameraConfig { anchor = anchor1 },
            };

            var spawn0 = new GameObject("Spawn0").transform;
            spawn0.position = Spawn0;
            var spawn1 = new GameObject("Spawn1").transform;
            spawn1.position = Spawn1;
            startPanel = new GameObject("StartPanel");
            winPanel = new GameObject("WinPanel");
            level = new GameObject("LevelProgress").AddComponent<LevelProgress>();
            level.startCanvas = startPanel;
            level.winCanvas = winPanel;
            level.playerController = player;
            level.sideSpawnPoints = new[] { spawn0, spawn1 };
            startButton = new GameObject("StartButton").AddComponent<Button>();
            startButton.transform.SetParent(startPanel.transform);
            // The click calls StartGameButton, the same start that Enter triggers in the other
            // tests.
            startButton.onClick.AddListener(level.StartGameButton);

            fade = new GameObject("Fade").AddComponent<Image>();
            // The fader image starts opaque; after Level's step the tests expect alpha 0, so the
            // fader clears it at start-up.
            fade.color = new Color(0f, 0f, 0f, 1f);
            new GameObject("Fader").AddComponent<ScreenFader>().fadeImage = fade;
            // Extra zones are built inside the same Play callback, so they exist from the first
            // frame.
            zones?.Invoke();
        });
        // One step runs every component's start-up before the test begins.
        Host.Step();
    }

    static GameObject Zone<T>(Vector3 at, System.Action<T> set = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = at;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // Trigger boxes are thin along X (1 unit) and 3 units high and deep.
        box.size = new Vector3(1f, 3f, 3f);
        var c = go.AddComponent<T>();
        set?.Invoke(c);
        return go;
    }

    /// <summary>
    /// forcedSide -1 is the default and means the obstacle forces no side.
    /// </summary>
    static GameObject Obstacle(Vector3 at, int forcedSide = -1) => Zone<ObstacleRespawnTrigger>(at, o => o.forcedSideIndex = forcedSide);

    static void Walk(KeyCode key, float seconds)
    {
        Host.Hold(key);
        Host.Seconds(seconds);
        Host.Release(key);
    }

    // Walks into the start trigger at x = 3 and presses Enter.
    static void Begin()
    {
        Walk(KeyCode.D, 0.5f);
        Host.Press(KeyCode.Return);
        Host.Frames(2);
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.02f)
        => Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");

    static int Count(string trigger) => Host.TriggerCount(anim, trigger);

    // ---- Job 10: CubeSides2DController ----

    [Fact]
    public void ControllerRunsJumpsAnimatesAndLocksOnDamage()
    {
        Level();
        Host.Hold(KeyCode.D);
        Host.Seconds(1f);
        // One second of D gives x ≈ 6 on side 0, a run speed of about 6 units per second, with the
        // player turned to face +X (yaw 90).
        Near(new Vector3(6f, 1f, 0f), player.transform.position, 0.05f);
        Assert.Equal(90f, player.transform.eulerAngles.y, 1);
        Assert.True((float)Host.Parameter(anim, "Speed") > 0.9f);
        Assert.Equal(true, Host.Parameter(anim, "IsGrounded"));

        Host.Release(KeyCode.D);
        Host.Press(KeyCode.Space);
        Host.Seconds(0.25f);
        Assert.Equal(1, Count("Jump"));
        Assert.True(player.transform.position.y > 1.6f);
        Assert.Equal(false, Host.Parameter(anim, "IsGrounded"));
        // The second Space comes while the player is in the air, so the Jump trigger count must
        // stay at 1.
        Host.Press(KeyCode.Space); // no second jump in the air
        Host.Seconds(1f);
        Assert.Equal(1, Count("Jump"));
        Assert.Equal(1f, player.transform.position.y, 2);
        Assert.Equal(true, Host.Parameter(anim, "IsGrounded"));
        Assert.True((float)Host.Parameter(anim, "Speed") < 0.05f);

        Host.Hold(KeyCode.A);
        // Damage locks movement: with A held, x must not change for 0.2 s, and by 0.5 s the player
        // must have moved more than a unit left.
        player.PlayDamageAnimation();
        float x = player.transform.position.x;
        Host.Seconds(0.2f);
        Assert.Equal(1, Count("Damage"));
        Assert.Equal(x, player.transform.position.x, 3);
        Host.Seconds(0.3f);
        Assert.True(player.transform.position.x < x - 1f);
    }

    [Fact]
    public void SidesSetAxisSpeedAndDirectionAndKeepTheOtherAxis()
    {
        // A wall at 45° in front of the player on the left: walking into it slides along Z.
        Level(() =>
        {
            var wall = new GameObject("Wall");
            // A wall centred at x = -3 and turned 45°; walking left into it must stop X between -2
            // and -1.4 while Z stays 0, so the side's fixed axis is kept.
            wall.transform.position = new Vector3(-3f, 1f, 0f);
            wall.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
            wall.AddComponent<BoxCollider>().size = new Vector3(1f, 4f, 10f);
        });
        Walk(KeyCode.A, 1f);
        Host.Step();
        Vector3 p = player.transform.position;
        Assert.InRange(p.x, -2f, -1.4f);
        Assert.Equal(0f, p.z, 3);

        // Side 1 at double speed, inverted: 0.5 s of D moves 6·2·0.5 = 6 toward -Z, and 0.25 s of
        // A moves 3 back to z = -3, with x unchanged.
        player.SetSide(1, false);
        Walk(KeyCode.D, 0.5f);
        Host.Step();
        Near(new Vector3(p.x, 1f, -6f), player.transform.position, 0.05f);
        Walk(KeyCode.A, 0.25f);
        Host.Step();
        Near(new Vector3(p.x, 1f, -3f), player.transform.position, 0.05f);
    }

    // ---- Job 11: CameraSideManager ----

    [Fact]
    public void CameraSnapsToTheStartSideAndMovesToANewSide()
    {
        Level();
        // On the first frame the camera is placed exactly at side 0's anchor.
        Near(new Vector3(0f, 2f, -10f), cam.position);

        player.SetSide(1, true);
        // Part way through, the camera is between anchor0 (x 0) and anchor1 (x 30), and its yaw is
        // between 360° and 270°.
        Host.Seconds(0.35f);
        Assert.InRange(cam.position.x, 12f, 18f);
        Assert.InRange(cam.eulerAngles.y, 300f, 330f);
        Host.Seconds(0.4f);
        Near(anchor1.position, cam.position);
        Assert.Equal(270f, cam.eulerAngles.y, 1);

        var sides = CameraSideManager.Instance;
        // Side 2 and side -1 do not exist with two configs, so neither call may move the camera
        // from anchor1.
        sides.SwitchToSide(2);
        sides.SnapToSide(-1);
        Host.Seconds(0.5f);
        Near(anchor1.position, cam.position);
        sides.SnapToSide(0);
        Near(new Vector3(0f, 2f, -10f), cam.position);
    }

    // ---- Job 12: LevelProgress with StartFinishTrigger ----

    [Fact]
    public void StartPanelStartsTheRunAndFinishMovesThePlayerBeforeTheCamera()
    {
        Level(() =>
        {
            Zone<StartFinishTrigger>(new Vector3(3f, 1f, 0f));
            Zone<StartFinishTrigger>(new Vector3(8f, 1f, 0f), t => t.triggerType = StartFinishTrigger.TriggerType.Finish);
        });
        // The start panel is hidden until the player reaches the start trigger at x = 3, where the
        // run halts with x near 2.
        Assert.False(startPanel.activeSelf);
        Host.Hold(KeyCode.D);
        Host.Seconds(1f);
        Assert.True(startPanel.activeSelf);
        Near(Vector3.one, startPanel.transform.localScale);
        Assert.False(player.enabled);
        Assert.InRange(player.transform.position.x, 1.9f, 2.1f);

        // Enter enables the player and sends it back to Spawn0; the panel is gone within 0.4 s.
        Host.Press(KeyCode.Return);
        Host.Step();
        Assert.True(player.enabled);
        Near(Spawn0, player.transform.position, 0.15f);
        Host.Seconds(0.4f);
        Assert.False(startPanel.activeSelf);

        // Past the start trigger (ignored now) into the finish at x = 8.
        Host.Seconds(1f);
        Assert.True(winPanel.activeSelf);
        Assert.False(player.enabled);
        Assert.True(player.transform.position.x < 7.1f);
        Host.Seconds(1.6f);
        Host.Release(KeyCode.D);
        // After the win the player stands at (0, 2, -7), three units in front of anchor0, turned
        // to yaw 180.
        Near(new Vector3(0f, 2f, -7f), player.transform.position);
        Assert.Equal(180f, player.transform.eulerAngles.y, 1);
        Near(Vector3.one, winPanel.transform.localScale);
    }

    // ---- Job 13: ObstacleRespawnTrigger with ScreenFader ----

    [Fact]
    public void ObstacleFadesToBlackAndRespawnsOnTheSidesSpawn()
    {
        Level(() =>
        {
            Zone<StartFinishTrigger>(new Vector3(3f, 1f, 0f));
            Obstacle(new Vector3(-4f, 1f, 0f));
            Obstacle(new Vector3(6f, 1f, 0f), forcedSide: 1);
        });
        // The fader is already clear after Level's start-up step.
        Assert.Equal(0f, fade.color.a);
        Begin();

        Host.Hold(KeyCode.A);
        // Walking left for 0.6 s meets the obstacle at x = -4, stopping near -3 with one Damage;
        // the player is disabled and the fade is part way to black.
        Host.Seconds(0.6f);
        Host.Release(KeyCode.A);
        Assert.Equal(1, Count("Damage"));
        Assert.False(player.enabled);
        Assert.InRange(fade.color.a, 0.01f, 0.99f);
        Assert.InRange(player.transform.position.x, -3.1f, -2.9f);
        // The teleport happens behind the black screen.
        for (int i = 0; i < 60 && player.transform.position.x < -1f; i++) Host.Step();
        Near(Spawn0, player.transform.position);
        Assert.True(fade.color.a > 0.9f);
        Host.Seconds(0.4f);
        Assert.Equal(0f, fade.color.a);
        Assert.True(player.enabled);

        // The forced side's spawn: side 1, its camera, and the player stays there once it runs again.
        Walk(KeyCode.D, 1f);
        Host.Seconds(1f);
        Assert.Equal(2, Count("Damage"));
        Assert.Equal(1, player.currentSideIndex);
        Near(anchor1.position, cam.position);
        Near(Spawn1, player.transform.position);
        Walk(KeyCode.D, 0.25f);
        Host.Step();
        // On side 1, 0.25 s of D at 12 units per second moves 3 toward -Z from Spawn1.
        Near(Spawn1 - new Vector3(0f, 0f, 3f), player.transform.position, 0.05f);
    }

    // ---- Job 14: SideSwitchTrigger ----

    [Fact]
    public void SideSwitchTriggerTurnsThePlayerAndTheCameraToItsSide()
    {
        // Touching the switch at x = 3 turns the player to side 1, so continued D drives it toward
        // -Z while x stays near 2.
        Level(() => Zone<SideSwitchTrigger>(new Vector3(3f, 1f, 0f), t => t.targetSideIndex = 1));
        Walk(KeyCode.D, 0.5f);
        Host.Step();
        Assert.Equal(1, player.currentSideIndex);
        Assert.InRange(player.transform.position.x, 1.9f, 2.1f);
        Assert.True(player.transform.position.z < -1f);
        Host.Seconds(0.8f);
        Near(anchor1.position, cam.position);
    }

    // ---- The rules the level rests on ----

    [Fact]
    public void RespawnsOnlyDuringPlayOneAtATimeAndOutOfRangeSidesFallBack()
    {
        // Zones are parked 50 units up, out of reach, and brought to the player only when a case
        // needs them.
        var far = new Vector3(0f, 50f, 0f);
        GameObject a = null, b = null, outOfRange = null, finish = null;
        Level(() =>
        {
            // Freeze and move-to-camera on win are off, so the player can still walk after the
            // finish in this test.
            level.freezePlayerOnWin = false;
            level.movePlayerToCameraOnWin = false;
            Zone<StartFinishTrigger>(new Vector3(3f, 1f, 0f));
            a = Obstacle(far);
            b = Obstacle(far + Vector3.right * 10f);
            outOfRange = Obstacle(far + Vector3.right * 20f, forcedSide: 5);
            finish = Zone<StartFinishTrigger>(far + Vector3.right * 30f, t => t.triggerType = StartFinishTrigger.TriggerType.Finish);
        });
        // Slides zones onto the player for a few frames, then away again.
        void MoveOnto(params GameObject[] zones)
        {
            // Sets the zones onto the player for three frames, enough for the triggers to
            // register, then parks them again.
            foreach (var z in zones) z.transform.position = player.transform.position;
            Host.Frames(3);
            foreach (var z in zones) z.transform.position = far;
        }

        // Before Start: an obstacle does nothing.
        MoveOnto(a);
        Assert.Equal(0, Count("Damage"));
        Assert.True(player.enabled);
        Near(Spawn0, player.transform.position);

        Walk(KeyCode.D, 0.5f);
        Host.Click(startButton);
        Walk(KeyCode.A, 0.5f);
        // Both obstacles overlap the player in the same frames, but only one Damage and one
        // respawn may follow.
        MoveOnto(a, b); // two obstacles at once: one respawn
        Host.Seconds(1f);
        Assert.Equal(1, Count("Damage"));
        Near(Spawn0, player.transform.position);

        // An out-of-range side falls back to the default side, whatever side the player is on.
        player.SetSide(1, false);
        // forcedSide 5 is out of range with two sides, so the respawn falls back to side 0 even
        // though the player is on side 1.
        MoveOnto(outOfRange);
        Host.Seconds(1f);
        Assert.Equal(2, Count("Damage"));
        Assert.Equal(0, player.currentSideIndex);
        Near(Spawn0, player.transform.position);

        // After the finish: no respawn.
        MoveOnto(finish);
        Assert.True(winPanel.activeSelf);
        Walk(KeyCode.A, 0.5f);
        MoveOnto(a);
        Host.Seconds(0.5f);
        Assert.Equal(2, Count("Damage"));
        Assert.Equal(0f, fade.color.a);
        Assert.True(player.transform.position.x < -2f);
    }

    [Fact]
    public void AfterTheFinishTheStartTriggerNoLongerStopsThePlayer()
    {
        Level(() =>
        {
            level.freezePlayerOnWin = false;
            level.movePlayerToCameraOnWin = false;
            // Finish at x = 3 comes before the start trigger at 6. Walking 1.5 s at 6 units per
            // second reaches about x = 9, so after the win the start trigger must not stop the
            // player.
            Zone<StartFinishTrigger>(new Vector3(3f, 1f, 0f), t => t.triggerType = StartFinishTrigger.TriggerType.Finish);
            Zone<StartFinishTrigger>(new Vector3(6f, 1f, 0f));
        });
        Walk(KeyCode.D, 1.5f);
        Assert.True(winPanel.activeSelf);
        Assert.False(startPanel.activeSelf);
        Assert.True(player.enabled);
        Assert.True(player.transform.position.x > 8f);
    }
}
