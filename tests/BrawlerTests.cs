// Jobs 27 to 31 and 33 to 38: the third-person brawler — movement, combos, bunny debuffs and
// cameras; fireballs, enemy and player health, the boss hands, pushing bodies and the face —
// played as a scene would run them.
using System;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Drives the brawler's scripts frame by frame through Host. Each test builds a small scene inside
/// Host.Play or Host.Build, feeds keys and mouse motion, advances time, then checks positions,
/// slider values, animator parameters and how often each animator trigger fired. BrawlerTests keeps
/// its scene in static fields, and Scene, Brawler and Walker reassign them on every build, so each
/// test reads the objects it just built. Walk distances are read over one second of held keys, so
/// each expected vector is a speed in units per second along the direction the live camera gives
/// that key. BrawlerCombatTests does the same for health, fireballs, the boss hands, pushing and
/// the face, using plain sliders and panel objects as the HUD.
/// </summary>
public class BrawlerTests
{
    /// <summary>
    /// The masks below use the bit 1 &lt;&lt; 8, which is 256, so ground checks only see this
    /// layer.
    /// </summary>
    const int GroundLayer = 8;

    /// <summary>
    /// Set by Scene on every build; tests read these instead of looking the objects up.
    /// </summary>
    static Camera cam;
    static Animator anim;
    static Transform feet, head, eyes;

    // Ground on layer 8, a main camera behind the origin looking along +Z (Eyes is a point just
    // before it), and a player standing at the origin: controller, animator model, feet and head.
    static GameObject Scene()
    {
        // The box is 1 high and centred at y -0.5, so its top is at y 0, where the player's feet
        // start.
        var ground = new GameObject("Ground") { layer = GroundLayer };
        ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        // Tagged MainCamera, which is the tag Unity's Camera.main looks for.
        cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 3f, -6f);
        // With the camera unrotated, local +Z 0.5 puts Eyes at world (0, 3, -5.5), just in front
        // of the lens.
        eyes = Child(cam.transform, "Eyes", new Vector3(0f, 0f, 0.5f));
        var player = new GameObject("Player");
        // With the controller's default height of 2, a centre at y 1 puts the capsule's bottom on
        // the player's origin, so the player stands on the ground top.
        player.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
        anim = new GameObject("Model").AddComponent<Animator>();
        anim.transform.SetParent(player.transform, false);
        // The ground check sits at the player's origin, at foot level.
        feet = Child(player.transform, "GroundCheck", Vector3.zero);
        head = Child(player.transform, "Head", new Vector3(0f, 2f, 0f));
        return player;
    }

    static Transform Child(Transform parent, string name, Vector3 at)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = at;
        return t;
    }

    /// <summary>
    /// Presses once, then steps the given number of frames (2 by default) so the script has read
    /// the key before the next check.
    /// </summary>
    static void Tap(KeyCode key, int frames = 2)
    {
        Host.Press(key);
        Host.Frames(frames);
    }

    // How far the player goes on the ground in one second of holding the keys.
    static Vector3 Walk(Transform player, params KeyCode[] keys)
    {
        Vector3 start = player.position;
        Host.Hold(keys);
        Host.Seconds(1f);
        Host.Release(keys);
        Host.Step();
        // Only ground travel counts. Holding the keys for one second at a walk speed of 3.5 gives
        // a vector 3.5 long.
        Vector3 d = player.position - start;
        return new Vector3(d.x, 0f, d.z);
    }

    /// <summary>
    /// Passes when the two points are closer than the tolerance. For example, (0,0,3.5) against
    /// (0,0,3.49) is off by 0.01.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.02f)
        => Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

    /// <summary>
    /// Running total of how often the named trigger was set on the shared animator, so later checks
    /// compare cumulative counts.
    /// </summary>
    static int Count(string trigger) => Host.TriggerCount(anim, trigger);

    // ---- Job 27: ThirdPersonControl with PlayerControls and the bunnies ----

    static ThirdPersonControl control;
    /// <summary>
    /// Second camera that the control switches to while a blue bunny is on the player.
    /// </summary>
    static Camera debuffCam;

    /// <summary>
    /// Builds Scene and wires a ThirdPersonControl to it: both cameras, the shaking controller on
    /// the debuff camera, the ground check and mask, and the head and eyes points that bunnies
    /// attach to.
    /// </summary>
    static void Brawler()
    {
        Host.Play(() =>
        {
            var player = Scene();
            debuffCam = new GameObject("DebuffCamera").AddComponent<Camera>();
            // Behind and above the origin, so while it is live its z is below the player's.
            debuffCam.transform.position = new Vector3(0f, 4f, -5f);
            control = player.AddComponent<ThirdPersonControl>();
            control.groundCheck = feet;
            control.groundMask = 1 << GroundLayer;
            control.normalCamera = cam;
            control.debuffCamera = debuffCam;
            control.debuffCameraController = debuffCam.gameObject.AddComponent<FreeLookShakeCamera>();
            control.headAttachPoint = head;
            control.cameraAttachPoint = eyes;
        });
        // One step after the build, so the control has run a frame before any input arrives.
        Host.Step();
    }

    // A bunny dropped onto the player: its trigger catches the player's controller.
    static BunnyDebuff Bunny(BunnyType type, float effectDuration = 10f)
    {
        BunnyDebuff bunny = null;
        Host.Build(() =>
        {
            var go = new GameObject(type.ToString());
            // One unit above the player's origin, so the 0.5-radius sphere overlaps the
            // controller's capsule, which spans y 0 to 2.
            go.transform.position = control.transform.position + Vector3.up;
            go.AddComponent<SphereCollider>().radius = 0.5f;
            bunny = go.AddComponent<BunnyDebuff>();
            bunny.type = type;
            bunny.effectDuration = effectDuration;
        });
        // Two frames for the trigger contact to reach the bunny before the caller checks it.
        Host.Frames(2);
        return bunny;
    }

    [Fact]
    public void BrawlerMovesJumpsChainsCombosAndShedsABunny()
    {
        Brawler();
        var t = control.transform;
        // The camera is turned to yaw 90 after the build, so W walks +X: movement follows the
        // camera's facing at runtime.
        cam.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Near(new Vector3(3.5f, 0f, 0f), Walk(t, KeyCode.W));

        // One Space press sets Jump once and lifts the player off y 0.
        Tap(KeyCode.Space);
        Assert.Equal(1, Count("Jump"));
        Assert.True(t.position.y > 0.1f);
        Host.Seconds(1.5f);
        // Within 1.5 s the player is back on the ground top, to two decimals.
        Assert.Equal(0f, t.position.y, 2);

        // The second J, pressed during Attack1, waits; Attack2 plays only once EndAttack ends
        // Attack1.
        Tap(KeyCode.J);
        Tap(KeyCode.J);
        Assert.Equal((1, 0), (Count("Attack1"), Count("Attack2")));
        control.EndAttack();
        Assert.Equal(1, Count("Attack2"));
        // Ending Attack2 with no press queued sends ToLocomotion instead of Attack3.
        control.EndAttack();
        Assert.Equal(1, Count("ToLocomotion"));
        // After the combo, K starts a super attack because the player is grounded and no attack
        // runs.
        Tap(KeyCode.K);
        Assert.Equal(1, Count("SuperAttack"));

        // Blue: the debuff camera (behind the player, looking along +Z) goes live, shakes and
        // leads the movement.
        var blue = Bunny(BunnyType.BlueCameraShake);
        // Blue attaches to the head point.
        Assert.Same(head, blue.transform.parent);
        Assert.True(debuffCam.enabled && !cam.enabled);
        Assert.True(debuffCam.transform.position.z < t.position.z);
        // W now walks +Z although the main camera still faces +X, because the live debuff camera
        // sets the direction.
        Near(new Vector3(0f, 0f, 3.5f), Walk(t, KeyCode.W));
        // With the player standing still, the camera's offset from the player changes over one
        // step; that change is the shake.
        Vector3 still = debuffCam.transform.position - t.position;
        Host.Step();
        Assert.NotEqual(still, debuffCam.transform.position - t.position);

        // Q five times throws it forward in an arc; the normal camera is back.
        for (int i = 0; i < 5; i++) Tap(KeyCode.Q);
        // After the fifth Q the bunny leaves the head, the control reports no bunny and the
        // cameras swap back.
        Assert.False(control.HasActiveBunny());
        Assert.True(cam.enabled && !debuffCam.enabled);
        Assert.Null(blue.transform.parent);
        Host.Seconds(0.25f);
        // A quarter second into the throw the bunny is more than 2.5 above the player and more
        // than 1 ahead of it on +Z.
        Assert.True(blue.transform.position.y > t.position.y + 2.5f && blue.transform.position.z > t.position.z + 1f);

        // Orange sits before the normal camera.
        var orange = Bunny(BunnyType.OrangeBlockView);
        // Unlike blue, orange parents to the eyes point and leaves the normal camera on.
        Assert.Same(eyes, orange.transform.parent);
        Assert.True(cam.enabled);
    }

    [Fact]
    public void SpeedsFollowWalkRunCrouchAndTheRedAndYellowBunnies()
    {
        Brawler();
        var t = control.transform;
        // The plain walk speed is 3.5; Shift raises it to 6.
        Near(new Vector3(0f, 0f, 3.5f), Walk(t, KeyCode.W));
        Near(new Vector3(0f, 0f, 6f), Walk(t, KeyCode.W, KeyCode.LeftShift));
        Tap(KeyCode.C);
        // C toggles the crouch on here; the second C below toggles it off.
        Assert.Equal(true, Host.Parameter(anim, "IsCrouching"));
        Near(new Vector3(0f, 0f, 2f), Walk(t, KeyCode.W, KeyCode.LeftShift)); // crouch beats run
        Tap(KeyCode.C);

        Bunny(BunnyType.RedSlow);
        // Red scales both speeds by 0.4: 3.5 × 0.4 = 1.4 and, with Shift, 6 × 0.4 = 2.4.
        Near(new Vector3(0f, 0f, 1.4f), Walk(t, KeyCode.W));
        Near(new Vector3(0f, 0f, 2.4f), Walk(t, KeyCode.W, KeyCode.LeftShift));
        // Five Qs throw red off, so yellow is tested alone.
        for (int i = 0; i < 5; i++) Tap(KeyCode.Q);

        Bunny(BunnyType.YellowInvertControls);
        // Yellow inverts input: W walks -Z at full walk speed and A walks +X.
        Near(new Vector3(0f, 0f, -3.5f), Walk(t, KeyCode.W));
        Near(new Vector3(3.5f, 0f, 0f), Walk(t, KeyCode.A));
    }

    [Fact]
    public void JumpNeedsGroundAndTheCooldown()
    {
        Brawler();
        // A 2 s cooldown is longer than the 1.5 s or so in the air, so a landed press can still be
        // refused by the cooldown alone.
        control.jumpCooldown = 2f;
        Tap(KeyCode.Space);
        Host.Seconds(0.3f);
        Tap(KeyCode.Space); // in the air
        Host.Seconds(1.2f);
        Assert.Equal(0f, control.transform.position.y, 2);
        Tap(KeyCode.Space); // landed, but 1.5 s after the jump
        Assert.Equal(1, Count("Jump"));
        Assert.Equal(0f, control.transform.position.y, 2);
        // 0.3 + 1.2 + 0.5 s, plus the frames of the taps, passes 2 s since the first jump, so this
        // press jumps.
        Host.Seconds(0.5f);
        Tap(KeyCode.Space);
        Assert.Equal(2, Count("Jump"));
        Assert.True(control.transform.position.y > 0.1f);

        // An unset ground mask: the player's own controller is no ground to jump from in the air.
        control.groundMask = 0;
        control.jumpCooldown = 0f;
        Host.Seconds(0.3f);
        // This press, 0.3 s into the second jump, finds no ground, so the count stays 2. After
        // landing, the next press jumps with no cooldown left.
        Tap(KeyCode.Space);
        Assert.Equal(2, Count("Jump"));
        Host.Seconds(1.2f);
        Tap(KeyCode.Space);
        Assert.Equal(3, Count("Jump"));
    }

    [Fact]
    public void CombosQueueFiveAirAttacksOnceAndSuperAttacksOnlyGroundedAndIdle()
    {
        Brawler();
        // A combo has five steps: one press during each attack chains up to Attack5, a press
        // during Attack5 is dropped.
        Tap(KeyCode.J);
        // Trace: each J in this loop lands during the running attack and each EndAttack plays it,
        // giving Attack2 to Attack5. The fifth J comes during Attack5, is dropped, and that
        // EndAttack sends ToLocomotion.
        for (int i = 0; i < 5; i++)
        {
            Tap(KeyCode.J);
            control.EndAttack();
        }
        // At once: the first press starts Attack1, four more wait, the sixth and seventh are dropped.
        for (int i = 0; i < 7; i++) Tap(KeyCode.J);
        // K is ignored while each attack runs. The EndAttacks play the four queued steps, Attack2
        // to Attack5, and the fifth returns to locomotion.
        for (int i = 0; i < 5; i++)
        {
            Tap(KeyCode.K); // ignored while attacking
            control.EndAttack();
        }
        // Both passes play Attack1 to Attack5 once each, so each count is 2 and nothing ever
        // reaches Attack6 or Attack7.
        Assert.Equal(new[] { 2, 2, 2, 2, 2, 0, 0 }, Array.ConvertAll(new[] { 1, 2, 3, 4, 5, 6, 7 }, n => Count("Attack" + n)));
        Assert.Equal((0, 2), (Count("SuperAttack"), Count("ToLocomotion")));

        // One air attack per airtime, re-armed on landing; no super attack in the air.
        for (int jump = 1; jump <= 2; jump++)
        {
            // Each round jumps, attacks in the air and ends that attack, then presses J and K in
            // the air again. Only the first J counts, so AirAttack rises by one per jump and
            // Attack1 stays at 2.
            Tap(KeyCode.Space);
            Host.Seconds(0.2f);
            Tap(KeyCode.J);
            control.EndAttack();
            Tap(KeyCode.J);
            Tap(KeyCode.K);
            Assert.Equal((jump, 0, 2), (Count("AirAttack"), Count("SuperAttack"), Count("Attack1")));
            // Landing within 1.5 s re-arms the air attack for the next jump.
            Host.Seconds(1.5f);
        }

        // Grounded and idle: K works; an unfinished attack resets after comboResetTime.
        Tap(KeyCode.K);
        // The second K is ignored because the first super attack is still running.
        Tap(KeyCode.K);
        Assert.Equal(1, Count("SuperAttack"));
        // No EndAttack is called here. Within 1.2 s the combo reset clears isAttacking by itself,
        // so the next K works.
        Host.Seconds(1.2f);
        Assert.Equal(false, Host.Parameter(anim, "isAttacking"));
        Tap(KeyCode.K);
        Assert.Equal(2, Count("SuperAttack"));
    }

    [Fact]
    public void OneBunnyAtATimeThrownAfterFiveQsOrGoneAfterItsDuration()
    {
        Brawler();
        var t = control.transform;
        for (int i = 0; i < 4; i++) Tap(KeyCode.Q); // no bunny: these count for nothing
        var red = Bunny(BunnyType.RedSlow);
        // A second bunny arriving while red is on stays loose and unattached.
        var yellow = Bunny(BunnyType.YellowInvertControls);
        Assert.Null(yellow.transform.parent);
        Assert.False(yellow.isAttached);
        Near(new Vector3(0f, 0f, 1.4f), Walk(t, KeyCode.W)); // red only

        // Four more Qs leave red attached, so the four pressed before it arrived did not count
        // toward the five.
        for (int i = 0; i < 4; i++) Tap(KeyCode.Q);
        Assert.True(red.isAttached);
        Tap(KeyCode.Q);
        Assert.True(red.IsThrown);
        Host.Seconds(0.5f);
        Assert.True(red != null);
        Host.Seconds(0.2f);
        Assert.True(red == null); // destroyed after its 0.6 s arc
        // Once red is gone, the walk is back to the full 3.5.
        Near(new Vector3(0f, 0f, 3.5f), Walk(t, KeyCode.W));

        // With a 1 s effect, blue is still active at 0.8 s. By 1.1 s it is destroyed and the
        // normal camera is back without any Q.
        var blue = Bunny(BunnyType.BlueCameraShake, effectDuration: 1f);
        Host.Seconds(0.8f);
        Assert.True(control.HasActiveBunny() && debuffCam.enabled);
        Host.Seconds(0.3f);
        Assert.False(control.HasActiveBunny());
        Assert.True(blue == null);
        Assert.True(cam.enabled && !debuffCam.enabled);
    }


    // ---- Job 28: BunnyDebuff, FreeLookShakeCamera, CameraDebuffEffects ----

    [Fact]
    public void DebuffCameraOrbitsShakesAndComposerOffsetsComeBack()
    {
        // One composer per FreeLook rig, three in all. Offsets at y 0, 1 and 2 let each rig's
        // restore be checked against its own start.
        var composers = new CinemachineComposer[3];
        FreeLookShakeCamera orbit = null;
        CameraDebuffEffects effects = null;
        BunnyDebuff bunny = null;
        Host.Play(() =>
        {
            var freeLook = new GameObject("FreeLook").AddComponent<CinemachineFreeLook>();
            for (int i = 0; i < 3; i++)
            {
                composers[i] = freeLook.GetRig(i).GetComponent<CinemachineComposer>();
                composers[i].m_TrackedObjectOffset = new Vector3(0f, i, 0f);
            }
            effects = new GameObject("Effects").AddComponent<CameraDebuffEffects>(); // finds the FreeLook
            var camera = new GameObject("DebuffCamera");
            // The camera starts 2 up and 5 behind the target at the origin, and the first orbit
            // step keeps that place.
            camera.transform.position = new Vector3(0f, 2f, -5f);
            orbit = camera.AddComponent<FreeLookShakeCamera>();
            orbit.target = new GameObject("Target").transform;
            var b = new GameObject("Bunny");
            b.transform.position = new Vector3(0f, 1f, 10f);
            b.AddComponent<SphereCollider>();
            bunny = b.AddComponent<BunnyDebuff>();
            // Kept after the throw so its landing spot and re-armed trigger can be checked.
            bunny.destroyAfterThrow = false;
        });
        var ct = orbit.transform;
        Host.Step();
        Near(new Vector3(0f, 2f, -5f), ct.position); // the orbit starts where the camera was

        // Mouse X 30 turns 90°; a big Mouse Y stops at the lowest pitch, -30°.
        Host.MoveMouse(300f, 0f);
        Host.Step();
        // At yaw 90 the camera sits 5 out on -X at the same height, facing +X.
        Near(new Vector3(-5f, 2f, 0f), ct.position);
        Near(Vector3.right, ct.forward);
        Host.MoveMouse(0f, 1000f);
        Host.Step();
        // Pitch -30° on a radius of 5 around a point 2 up: 5·cos30° ≈ 4.33 out and 2 − 5·sin30° =
        // −0.5 high.
        Near(new Vector3(-4.33f, -0.5f, 0f), ct.position);

        // Shaking adds an offset of at most about 0.3 in x and y on top of the orbit point.
        orbit.SetShake(true);
        Host.Frames(3);
        Vector3 shaken = ct.position - new Vector3(-4.33f, -0.5f, 0f);
        Assert.True(shaken.magnitude > 0.001f && Mathf.Abs(shaken.x) <= 0.31f && Mathf.Abs(shaken.y) <= 0.31f);
        // One step after stopping, the camera is back on the exact orbit point.
        orbit.SetShake(false);
        Host.Step();
        Near(new Vector3(-4.33f, -0.5f, 0f), ct.position);

        // The composers' tracked offsets wander within the amplitude and return on stop and on disable.
        foreach (Action stop in new Action[] { () => effects.SetShake(false), () => effects.enabled = false })
        {
            // This runs twice: the first pass is stopped by SetShake(false), the second by
            // disabling the component while it shakes.
            effects.SetShake(true);
            float moved = 0f;
            for (int f = 0; f < 5; f++)
            {
                Host.Step();
                for (int i = 0; i < 3; i++)
                {
                    Vector3 d = composers[i].m_TrackedObjectOffset - new Vector3(0f, i, 0f);
                    // The wander stays within 0.5 in x and y, and z is never touched.
                    Assert.True(Mathf.Abs(d.x) <= 0.5f && Mathf.Abs(d.y) <= 0.5f && d.z == 0f);
                    moved += d.magnitude;
                }
            }
            Assert.True(moved > 0.01f);
            stop();
            // Exact equality: each offset returns to its saved value, not just near it.
            for (int i = 0; i < 3; i++) Assert.Equal(new Vector3(0f, i, 0f), composers[i].m_TrackedObjectOffset);
        }

        // A bunny kept after its throw lands throwDistance away and can catch a player again.
        var trigger = bunny.GetComponent<Collider>();
        // Thrown along +X. The trigger goes off at once, so the bunny can't catch anyone in
        // flight.
        bunny.DetachAndThrow(Vector3.right);
        Assert.False(trigger.enabled);
        Host.Seconds(0.3f);
        // By 0.3 s the arc has risen more than 1.4 above the start height of 1.
        Assert.True(bunny.transform.position.y > 2.4f);
        Host.Seconds(0.35f);
        // After 0.65 s it has landed 5 along +X at its start height, 1.
        Near(new Vector3(5f, 1f, 10f), bunny.transform.position);
        // On landing the trigger is back on and still a trigger, and the bunny no longer counts as
        // thrown.
        Assert.True(trigger.enabled && trigger.isTrigger && !bunny.IsThrown);
    }

    // ---- Job 29: ThirdPersonControllersss ----

    [Fact]
    public void ControllersssMovesJumpsAndChainsCombos()
    {
        ThirdPersonControllersss c = null;
        Host.Play(() =>
        {
            // Scene plus a ThirdPersonControllersss that is handed the camera, animator and ground
            // check directly.
            c = Scene().AddComponent<ThirdPersonControllersss>();
            c.cameraTransform = cam.transform;
            c.animator = anim;
            c.groundCheck = feet;
            c.groundMask = 1 << GroundLayer;
        });
        var t = c.transform;
        // Camera at yaw 90, so W means +X for this controller too.
        cam.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Host.Step();
        Near(new Vector3(3.5f, 0f, 0f), Walk(t, KeyCode.W));
        // The run speed is 6 along +X.
        Near(new Vector3(6f, 0f, 0f), Walk(t, KeyCode.W, KeyCode.LeftShift));
        Tap(KeyCode.C);
        // Crouched, A with Shift walks +Z (camera-left at yaw 90) at the crouch speed of 2, not
        // the run speed.
        Near(new Vector3(0f, 0f, 2f), Walk(t, KeyCode.A, KeyCode.LeftShift));
        Tap(KeyCode.C);

        Tap(KeyCode.Space);
        Assert.True(t.position.y > 0.1f);
        Host.Seconds(0.3f);
        // The second Space comes in the air and does not jump. The first J gives AirAttack, and
        // the second gives neither another AirAttack nor Attack1.
        Tap(KeyCode.Space);
        Tap(KeyCode.J);
        Tap(KeyCode.J);
        Assert.Equal((1, 1, 0), (Count("Jump"), Count("AirAttack"), Count("Attack1")));
        c.EndAttack();
        Host.Seconds(1.2f);
        Assert.Equal(0f, t.position.y, 2);

        Tap(KeyCode.J);
        Tap(KeyCode.J);
        Assert.Equal((1, 0), (Count("Attack1"), Count("Attack2")));
        c.EndAttack();
        c.EndAttack();
        // ToLocomotion is 2 because ending the air attack sent it too.
        Assert.Equal((1, 2), (Count("Attack2"), Count("ToLocomotion")));
        // J during the super attack does not start Attack1, which stays at 1.
        Tap(KeyCode.K);
        Tap(KeyCode.J);
        Assert.Equal((1, 1), (Count("SuperAttack"), Count("Attack1")));

        // The keyboard is unplugged (gamepad or touch only): Update still runs and the jump lands.
        Tap(KeyCode.Space);
        Host.UnplugKeyboard();
        Host.Seconds(1.5f);
        Assert.Equal(0f, t.position.y, 2);
        // No exception is logged across the frames run without a keyboard device.
        Assert.DoesNotContain(Host.Logs, l => l.StartsWith("Exception"));
    }

    // ---- Job 30: ThirdPersonController and ThirdPersonControllessr ----

    // The highest the player gets after a Space press.
    static float JumpPeak(Transform t)
    {
        Tap(KeyCode.Space, 1);
        float peak = 0f;
        // Samples the height for 120 steps after the press and keeps the highest.
        for (int f = 0; f < 120; f++)
        {
            Host.Step();
            peak = Mathf.Max(peak, t.position.y);
        }
        return peak;
    }

    /// <summary>
    /// Builds Scene with a T, runs the walk, sprint and jump checks, then has setSpeeds apply walk
    /// 2, sprint 3 and jump 0.5 and checks the new values.
    /// </summary>
    static void Walker<T>(Action<T, float, float, float> setSpeeds) where T : Component
    {
        T c = null;
        Host.Play(() =>
        {
            c = Scene().AddComponent<T>();
            // Writes the component's field named animator.
            Host.Set(c, "animator", anim);
            cam.transform.rotation = Quaternion.Euler(0f, 90f, 0f); // the main camera, found in Awake
        });
        var t = c.transform;
        Host.Step();
        // The walk speed is 4 along +X.
        Near(new Vector3(4f, 0f, 0f), Walk(t, KeyCode.W));
        // S with Shift sprints backwards at 7, along -X.
        Near(new Vector3(-7f, 0f, 0f), Walk(t, KeyCode.S, KeyCode.LeftShift));
        // A walks camera-left at yaw 90, which is +Z, at 4.
        Near(new Vector3(0f, 0f, 4f), Walk(t, KeyCode.A));
        // Speed reads 0 once the keys are released.
        Assert.Equal(0f, Host.Parameter(anim, "Speed"));
        // A jump height of about 2 gives a peak between 1.85 and 2.
        Assert.InRange(JumpPeak(t), 1.85f, 2f);
        Assert.Equal(1, Count("Jump"));

        setSpeeds(c, 2f, 3f, 0.5f);
        Host.Hold(KeyCode.D);
        Host.Step();
        // While D is held, Speed reads the new walk speed, 2.
        Assert.Equal(2f, Host.Parameter(anim, "Speed"));
        Host.Release(KeyCode.D);
        // D with Shift walks camera-right at yaw 90, which is -Z, at the new sprint speed of 3.
        Near(new Vector3(0f, 0f, -3f), Walk(t, KeyCode.D, KeyCode.LeftShift));
        // The new jump height of 0.5 gives a peak between 0.4 and 0.5.
        Assert.InRange(JumpPeak(t), 0.4f, 0.5f);
    }

    [Fact]
    public void ThirdPersonControllersWalkSprintJumpAndTakeNewSpeeds()
    {
        // Both controller classes must pass the same checks through their own setters.
        Walker<ThirdPersonController>((c, walk, sprint, jump) => { c.SetWalkSpeed(walk); c.SetSprintSpeed(sprint); c.SetJumpHeight(jump); });
        Walker<ThirdPersonControllessr>((c, walk, sprint, jump) => { c.SetWalkSpeed(walk); c.SetSprintSpeed(sprint); c.SetJumpHeight(jump); });
    }

    // ---- Job 31: ThirdPersonCamera ----

    [Fact]
    public void ThirdPersonCameraFollowsAndLooksAtItsTarget()
    {
        Transform target = null, camera = null;
        Host.Play(() =>
        {
            target = new GameObject("Player").transform;
            // Yaw 90 makes the target face +X.
            target.SetPositionAndRotation(new Vector3(2f, 0f, 3f), Quaternion.Euler(0f, 90f, 0f));
            var follow = new GameObject("Camera").AddComponent<ThirdPersonCamera>();
            follow.target = target;
            camera = follow.transform;
        });
        Host.Step();
        Assert.True(camera.position.magnitude < 1f); // eases, no snap
        Host.Seconds(3f);
        // The rest point is 6 behind the target along its facing and 4 up: (2 − 6, 0 + 4, 3).
        Near(new Vector3(-4f, 4f, 3f), camera.position);
        // The camera looks at a point 1.5 above the target: (2, 1.5, 3) − (−4, 4, 3) = (6, −2.5,
        // 0).
        Near(new Vector3(6f, -2.5f, 0f).normalized, camera.forward);

        target.position += new Vector3(0f, 0f, 5f);
        Host.Seconds(3f);
        // Moving the target 5 on +Z moves the rest point by the same amount.
        Near(new Vector3(-4f, 4f, 8f), camera.position);
    }
}

/// <summary>
/// Builds arenas with enemies, a player carrying health or stats, and UI panels. Checks damage,
/// slider values, one-time death handling, win and lose panels, time scale and reload, then the
/// boss hands, the push and the face.
/// </summary>
public class BrawlerCombatTests
{
    static Slider NewSlider(string name) => new GameObject(name).AddComponent<Slider>();

    /// <summary>
    /// pause decides whether game over is allowed to set Time.timeScale to 0.
    /// </summary>
    static GameUIManager NewUI(bool pause = true)
    {
        var ui = new GameObject("GameUI").AddComponent<GameUIManager>();
        ui.winPanel = new GameObject("Win");
        ui.losePanel = new GameObject("Lose");
        ui.pauseOnGameOver = pause;
        return ui;
    }

    static void Ground()
    {
        // Top at y 0, on the default layer.
        var ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
    }

    // ---- Job 33: PlayerCombat + FireProjectile + EnemyStats + GameUIManager ----

    static PlayerCombat combat;
    static GameUIManager ui;

    /// <summary>
    /// An enemy tagged Enemy with 40 health and a slider in absolute units. It stays in the scene
    /// after death, and its fist trigger is listed to be disabled on death.
    /// </summary>
    static void Enemy(string name, Vector3 at)
    {
        var go = new GameObject(name) { tag = "Enemy" };
        go.transform.position = at;
        go.AddComponent<CapsuleCollider>();
        var stats = go.AddComponent<EnemyStats>();
        stats.maxHealth = 40;
        stats.healthSlider = NewSlider(name + "Health");
        stats.destroyOnDeath = false;
        var hitbox = new GameObject(name + "Fist");
        hitbox.transform.SetParent(go.transform);
        hitbox.AddComponent<BoxCollider>().isTrigger = true;
        stats.scriptsToDisableOnDeath = new MonoBehaviour[] { hitbox.AddComponent<EnemyDamageHitbox>() };
    }

    static void Arena()
    {
        // The fireball is a trigger sphere with a kinematic Rigidbody, since Unity needs a
        // Rigidbody on one side for trigger contacts and the enemies only have colliders.
        var fire = Host.Prefab(() =>
        {
            var go = new GameObject("Fireball");
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<FireProjectile>();
            return go;
        });
        Host.Play(() =>
        {
            ui = NewUI();
            var player = new GameObject("Player") { tag = "Player" };
            player.transform.position = new Vector3(0f, 1f, 0f);
            combat = player.AddComponent<PlayerCombat>();
            combat.firePrefab = fire;
            combat.fireSpawnPoint = new GameObject("Hand").transform;
            combat.fireSpawnPoint.SetParent(player.transform);
            combat.fireSpawnPoint.localPosition = new Vector3(0f, 0f, 0.8f);
            // Near is 6 away on +X and Far is 8 away on -X, so Near is the closer target.
            Enemy("Near", new Vector3(6f, 1f, 0f));
            Enemy("Far", new Vector3(-8f, 1f, 0f));
        });
    }

    [Fact]
    public void FireballHitsTheNearestEnemyUntilItDiesThenRRestarts()
    {
        Arena();
        var near = GameObject.Find("Near").GetComponent<EnemyStats>();
        Assert.Equal(40f, near.healthSlider.value);

        // One F turns the player toward the nearest enemy: yaw 90, toward +X.
        Host.Press(KeyCode.F);
        Host.Seconds(1f);
        Assert.Equal(90f, combat.transform.eulerAngles.y, 1);
        // Each fireball takes 20: 40 → 20. The slider shows absolute health.
        Assert.Equal(20, near.currentHealth);
        Assert.Equal(20f, near.healthSlider.value);
        Assert.Equal(40, GameObject.Find("Far").GetComponent<EnemyStats>().currentHealth);
        // The fireball is gone after the hit.
        Assert.Null(GameObject.Find("Fireball(Clone)"));
        // No win panel while Near lives.
        Assert.False(ui.winPanel.activeSelf);

        Host.Press(KeyCode.F);
        Host.Seconds(1f);
        // The second hit takes 20 → 0. Near is dead, its hitbox is disabled, its slider is hidden
        // and the win panel shows, with Far still at 40. Time stops because pause is on.
        Assert.True(near.IsDead);
        Assert.False(near.scriptsToDisableOnDeath[0].enabled);
        Assert.False(near.healthSlider.gameObject.activeSelf);
        Assert.True(ui.winPanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        // R restores time and reloads: a new Near at full health, and a hidden win panel on the
        // current GameUIManager.
        Host.Press(KeyCode.R);
        Host.Frames(2);
        Assert.Equal(1f, Time.timeScale);
        var reloaded = GameObject.Find("Near").GetComponent<EnemyStats>();
        Assert.NotSame(near, reloaded);
        Assert.Equal(40, reloaded.currentHealth);
        Assert.False(GameUIManager.Instance.winPanel.activeSelf);
    }

    [Fact]
    public void FireballWithNoTargetFliesStraightAndExpires()
    {
        Arena();
        // Placed 30 back, facing -Z. The enemies about 30 away are not taken as targets.
        combat.transform.position = new Vector3(0f, 1f, -30f);
        combat.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Host.Press(KeyCode.F);
        Host.Frames(2);
        var fireball = GameObject.Find("Fireball(Clone)");
        Vector3 start = fireball.transform.position;
        Host.Seconds(1f);
        // With no target the player is not turned.
        Assert.Equal(180f, combat.transform.eulerAngles.y, 1);
        // The fireball flies straight along -Z at 10 units per second.
        Assert.Equal(0f, fireball.transform.position.x - start.x, 3);
        Assert.Equal(-10f, fireball.transform.position.z - start.z, 1);
        Host.Seconds(4f);
        // It is destroyed within 5 s of the launch.
        Assert.True(fireball == null);
    }

    // ---- Job 34: PlayerHealth + EnemyDamageHitbox ----

    [Fact]
    public void HitboxDamagesAtMostEveryIntervalAndDeathShowsLose()
    {
        Host.Play(() =>
        {
            // No pause, so time keeps running after death for the walk check below.
            ui = NewUI(pause: false);
            Ground();
            var player = new GameObject("Player") { tag = "Player" };
            player.transform.position = new Vector3(0f, 1f, 0f);
            player.AddComponent<CharacterController>();
            var health = player.AddComponent<PlayerHealth>();
            health.healthSlider = NewSlider("PlayerHealth");
            // The movement script here is a ThirdPersonController, which death should disable.
            health.movementScriptToDisable = player.AddComponent<ThirdPersonController>();
            var fist = new GameObject("Fist");
            fist.transform.position = new Vector3(0f, 1f, 3f);
            fist.AddComponent<BoxCollider>().isTrigger = true;
            // The fist is 3 ahead on +Z and hits at most once every 0.5 s.
            fist.AddComponent<EnemyDamageHitbox>().damageInterval = 0.5f;
        });
        var health = Object.FindFirstObjectByType<PlayerHealth>();
        Assert.Equal(100f, health.healthSlider.value);

        Host.Hold(KeyCode.W);
        // Walk forward, for up to 120 frames, until the first hit lands, then stop.
        for (int i = 0; i < 120 && health.currentHealth == 100; i++) Host.Step();
        Host.Release(KeyCode.W);
        // 20 per hit: 100 → 80.
        Assert.Equal(80f, health.healthSlider.value);
        // No hit at 0.45 s; the second lands by 0.55 s.
        Host.Seconds(0.45f);
        Assert.Equal(80, health.currentHealth);
        Host.Seconds(0.1f);
        Assert.Equal(60, health.currentHealth);
        Host.Seconds(1.7f);
        // Hits at 1.0, 1.5 and 2.0 s after the first take 60 → 0 within the 2.25 s run.
        Assert.Equal(0, health.currentHealth);
        Assert.True(health.IsDead);
        Assert.True(ui.losePanel.activeSelf);
        Assert.False(health.movementScriptToDisable.enabled);

        // Dead, the player no longer walks.
        float z = health.transform.position.z;
        Host.Hold(KeyCode.W);
        Host.Seconds(0.5f);
        Assert.Equal(z, health.transform.position.z);
    }

    // ---- Job 35: PlayerStats + PlayerHealthUI ----

    static PlayerStats Stats(out PlayerHealthUI bars)
    {
        // The HUD is added before the stats it reads.
        PlayerHealthUI hud = null;
        Host.Play(() =>
        {
            var player = new GameObject("Player");
            player.AddComponent<CharacterController>();
            player.AddComponent<PlayerInput>();
            // Declares the TakeHit and Die triggers so setting them on this animator can be
            // counted.
            Host.DeclareParameters(player.AddComponent<Animator>(),
                ("TakeHit", AnimatorControllerParameterType.Trigger), ("Die", AnimatorControllerParameterType.Trigger));
            // The HUD starts first and still reads the filled values.
            hud = new GameObject("HUD").AddComponent<PlayerHealthUI>();
            hud.stats = player.AddComponent<PlayerStats>();
            hud.healthSlider = NewSlider("Health");
            hud.manaSlider = NewSlider("Mana");
        });
        // One step after the build, so the bars show the starting values before any check.
        Host.Step();
        bars = hud;
        return hud.stats;
    }

    [Fact]
    public void StatsMoveTheBarsAndDeathRemovesThePlayer()
    {
        var stats = Stats(out var bars);
        var animator = stats.GetComponent<Animator>();
        // The bars show fractions of 100, so full reads 1.
        Assert.Equal(1f, bars.healthSlider.value);
        Assert.Equal(1f, bars.manaSlider.value);

        // 30 damage gives 70/100 = 0.7 and one TakeHit.
        stats.TakeDamage(30);
        Assert.Equal(0.7f, bars.healthSlider.value, 4);
        Assert.Equal(1, Host.TriggerCount(animator, "TakeHit"));
        stats.Heal(10);
        Assert.Equal(0.8f, bars.healthSlider.value, 4);
        // 100 − 40 = 60 gives 0.6. Recovering 25 then gives 85, or 0.85.
        Assert.True(stats.UseMana(40));
        Assert.Equal(0.6f, bars.manaSlider.value, 4);
        stats.RecoverMana(25);
        Assert.Equal(0.85f, bars.manaSlider.value, 4);

        // 80 damage on the 80 left gives exactly 0, and the player dies.
        stats.TakeDamage(80);
        Assert.True(stats.IsDead);
        Assert.Equal(0f, bars.healthSlider.value);
        Assert.Equal(1, Host.TriggerCount(animator, "Die"));
        // Death disables both input and the controller.
        Assert.False(stats.GetComponent<PlayerInput>().enabled);
        Assert.False(stats.GetComponent<CharacterController>().enabled);
        // The player object is destroyed between 2.9 and 3.1 s after death.
        Host.Seconds(2.9f);
        Assert.False(stats == null);
        Host.Seconds(0.2f);
        Assert.True(stats == null);
    }

    [Fact]
    public void HealthAndManaClampAndShortManaFails()
    {
        var stats = Stats(out var bars);
        // Both values are clamped at 100.
        stats.Heal(50);
        stats.RecoverMana(50);
        Assert.Equal(100, stats.currentHealth);
        Assert.Equal(100, stats.currentMana);
        Assert.Equal(1f, bars.manaSlider.value);

        // 100 − 70 = 30. Asking for 31 fails and leaves 30; asking for exactly 30 succeeds and
        // leaves 0.
        Assert.True(stats.UseMana(70));
        Assert.False(stats.UseMana(31));
        Assert.Equal(30, stats.currentMana);
        Assert.Equal(0.3f, bars.manaSlider.value, 4);
        Assert.True(stats.UseMana(30));
        Assert.Equal(0, stats.currentMana);

        // 500 damage stops at 0 rather than going negative.
        stats.TakeDamage(500);
        Assert.Equal(0, stats.currentHealth);
        Assert.True(stats.IsDead);
    }

    [Fact]
    public void DeathIsHandledOnce()
    {
        var smoke = Host.Prefab(() => new GameObject("Smoke"));
        Arena();
        var near = GameObject.Find("Near").GetComponent<EnemyStats>();
        near.deathEffectPrefab = smoke;
        PlayerHealth health = null;
        Host.Build(() => health = new GameObject("Player").AddComponent<PlayerHealth>());

        // The second 50 and the heal after death change nothing: health stays at 0 and only one
        // smoke clone exists.
        near.TakeDamage(50);
        near.TakeDamage(50);
        near.Heal(30);
        Host.Step();
        Assert.Equal(0, near.currentHealth);
        Assert.Single(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Smoke(Clone)");
        Assert.True(ui.winPanel.activeSelf);

        // The game is already won: the player's death shows no Lose.
        health.TakeDamage(100);
        health.Heal(50);
        Assert.True(health.IsDead);
        Assert.Equal(0, health.currentHealth);
        Assert.False(ui.losePanel.activeSelf);

        var stats = Stats(out var bars);
        var animator = stats.GetComponent<Animator>();
        // A dead player ignores further damage, healing, mana recovery and spending. The lethal
        // hit and the later damage give one Die and one TakeHit in total, and the mana bar stays
        // full.
        stats.TakeDamage(100);
        stats.TakeDamage(10);
        stats.Heal(10);
        stats.RecoverMana(10);
        Assert.False(stats.UseMana(1));
        Assert.Equal(1, Host.TriggerCount(animator, "Die"));
        Assert.Equal(1, Host.TriggerCount(animator, "TakeHit"));
        Assert.Equal(0f, bars.healthSlider.value);
        Assert.Equal(1f, bars.manaSlider.value);
    }

    // ---- Job 36: HandTargetLastPosition2Hands ----

    static bool Near(Transform hand, Vector3 point) => (hand.position - point).magnitude < 0.02f;

    // Steps up to seconds until the hand is at the point; whether it got there.
    static bool Reaches(Transform hand, Vector3 point, float seconds = 2f)
    {
        // Checks before each step, then advances one frame time, until the seconds are used up.
        for (float t = 0f; t < seconds; t += Host.FrameTime)
        {
            if (Near(hand, point)) return true;
            Host.Step();
        }
        return false;
    }

    [Fact]
    public void BossHandsSmashTheLastPlayerPositionInTurn()
    {
        HandTargetLastPosition2Hands boss = null;
        Host.Play(() =>
        {
            boss = new GameObject("Boss").AddComponent<HandTargetLastPosition2Hands>();
            boss.rightIkTarget = new GameObject("RightTarget").transform;
            // Rest points: the right hand at (1, 2, 0) and the left at (-1, 2, 0).
            boss.rightIkTarget.position = new Vector3(1f, 2f, 0f);
            boss.leftIkTarget = new GameObject("LeftTarget").transform;
            boss.leftIkTarget.position = new Vector3(-1f, 2f, 0f);
            boss.player = new GameObject("Player").transform;
            boss.player.position = new Vector3(2f, 0f, 4f);
        });
        Transform right = boss.rightIkTarget, left = boss.leftIkTarget, player = boss.player;

        // The right hand first rises 3 to y 5 above its rest.
        Assert.True(Reaches(right, new Vector3(1f, 5f, 0f)));
        player.position = new Vector3(-3f, 0f, 3f); // the smash still goes where the player was
        // It moves over the saved point at y 5, smashes down onto it, then rises again.
        Assert.True(Reaches(right, new Vector3(2f, 5f, 4f)));
        Assert.True(Reaches(right, new Vector3(2f, 0f, 4f)));
        Assert.True(Reaches(right, new Vector3(2f, 5f, 4f)));
        // The left hand stays at rest while the right works.
        Assert.True(Near(left, new Vector3(-1f, 2f, 0f)));
        // The right hand ends its turn back at rest.
        Assert.True(Reaches(right, new Vector3(1f, 2f, 0f)));

        // Next the left hand smashes the player's current spot, (-3, 0, 3), and returns, while the
        // right rests.
        Assert.True(Reaches(left, new Vector3(-3f, 0f, 3f), 3f));
        Assert.True(Reaches(left, new Vector3(-1f, 2f, 0f), 3f));
        Assert.True(Near(right, new Vector3(1f, 2f, 0f)));

        // On this turn the right hand lands at x −2 while the left is at x −4: one unit to each
        // side of the player at x −3.
        Assert.True(Reaches(right, new Vector3(-2f, 0f, 3f), 3f));
        Assert.Equal(-4f, left.position.x, 3);

        // Out of the radius, the hands rest.
        player.position = new Vector3(0f, 0f, 10f);
        // Over 4 s both hands return to rest.
        Host.Seconds(4f);
        Assert.True(Near(right, new Vector3(1f, 2f, 0f)) && Near(left, new Vector3(-1f, 2f, 0f)));
    }

    // ---- Job 37: BasicRigidBodyPush ----

    [Fact]
    public void WalkingIntoAPushableBodyPushesIt()
    {
        Host.Play(() =>
        {
            Ground();
            var player = new GameObject("Player");
            player.transform.position = new Vector3(0f, 1f, 0f);
            player.AddComponent<CharacterController>();
            var push = player.AddComponent<BasicRigidBodyPush>();
            // Pushing is on, and only layer 8 is pushable.
            push.canPush = true;
            push.pushLayers = 1 << 8;
            // Crate on layer 8 straight ahead and Locker on the default layer 1.5 to the right,
            // both at z 2.
            foreach (var (name, x, layer) in new[] { ("Crate", 0f, 8), ("Locker", 1.5f, 0) })
            {
                var box = new GameObject(name) { layer = layer };
                box.transform.position = new Vector3(x, 0.5f, 2f);
                box.AddComponent<BoxCollider>();
                box.AddComponent<Rigidbody>();
            }
        });
        var controller = Object.FindFirstObjectByType<CharacterController>();
        Transform crate = GameObject.Find("Crate").transform, locker = GameObject.Find("Locker").transform;
        // Half a second for the bodies to settle before moving.
        Host.Seconds(0.5f);
        for (int i = 0; i < 60; i++)
        {
            // Move is called directly each frame at (0.75, 0, 3) per second, which steers the
            // capsule into both boxes.
            controller.Move(new Vector3(0.75f, 0f, 3f) * Host.FrameTime);
            Host.Step();
        }
        // Crate is pushed past z 3. Locker is not on a push layer and stays at 2.
        Assert.True(crate.position.z > 3f);
        Assert.Equal(2f, locker.position.z, 2);
    }

    // ---- Job 38: FaceExpressionController ----

    static FaceExpressionController Face(bool sequence)
    {
        FaceExpressionController face = null;
        Host.Play(() =>
        {
            var go = new GameObject("Face");
            face = go.AddComponent<FaceExpressionController>();
            // Each part is a bare transform that the controller moves, scales and rotates.
            Transform Part(string name) => new GameObject(name).transform;
            face.leftEye = Part("Eye_L");
            face.rightEye = Part("Eye_R");
            face.leftBrow = Part("Brow_L");
            face.rightBrow = Part("Brow_R");
            face.mouth = Part("Mouth");
            // Parented to the face, so the local values are relative to it.
            foreach (var t in new[] { face.leftEye, face.rightEye, face.leftBrow, face.rightBrow, face.mouth }) t.SetParent(go.transform);
            face.playOnStart = sequence;
            // No loop, so a played sequence stops on its last expression.
            face.loopSequence = false;
            face.sequence = new[] { FaceExpressionController.Expression.Laughing, FaceExpressionController.Expression.Sad };
        });
        Host.Step();
        return face;
    }

    [Fact]
    public void NumberKeysBlendTheFaceToAnExpression()
    {
        var face = Face(sequence: false);
        // Start puts the face in its neutral pose: eyes at x −0.3, brows at y 0.25, mouth at y
        // −0.2.
        Assert.Equal(-0.3f, face.leftEye.localPosition.x, 4);
        Assert.Equal(0.25f, face.leftBrow.localPosition.y, 4);
        Assert.Equal(-0.2f, face.mouth.localPosition.y, 4);

        // Alpha2 selects Happy at once, but the shape blends: three frames in, the eye scale is
        // between 1 and its target of 1.2.
        Host.Press(KeyCode.Alpha2);
        Host.Frames(3);
        Assert.Equal(FaceExpressionController.Expression.Happy, face.currentExpression);
        Assert.InRange(face.leftEye.localScale.y, 1.01f, 1.19f);
        Host.Seconds(1f);
        // After 1 s the face is fully Happy: eye scale 1.2, brow 0.3, mouth x 0.15.
        Assert.Equal(1.2f, face.rightEye.localScale.y, 3);
        Assert.Equal(0.3f, face.rightBrow.localPosition.y, 3);
        Assert.Equal(0.15f, face.mouth.localPosition.x, 3);

        Host.Press(KeyCode.Alpha4);
        Host.Seconds(1f);
        // Alpha4 gives eye scale 0.9, brows tilted +20° and −20° (read back as 340°), and mouth x
        // −0.15.
        Assert.Equal(0.9f, face.leftEye.localScale.y, 3);
        Assert.Equal(20f, face.leftBrow.localEulerAngles.z, 1);
        Assert.Equal(340f, face.rightBrow.localEulerAngles.z, 1);
        Assert.Equal(-0.15f, face.mouth.localPosition.x, 3);

        Host.Press(KeyCode.Alpha1);
        Host.Seconds(1.5f);
        // Alpha1 returns the face to scale 1 and a centred mouth within 1.5 s.
        Assert.Equal(1f, face.leftEye.localScale.y, 3);
        Assert.Equal(0f, face.mouth.localPosition.x, 3);
    }

    [Fact]
    public void SequencePlaysEachExpressionInTurnThenStops()
    {
        var face = Face(sequence: true);
        // After the single step of the build, Laughing is already applied with the mouth scale at
        // 1.6.
        Assert.Equal(FaceExpressionController.Expression.Laughing, face.currentExpression);
        Assert.Equal(1.6f, face.mouth.localScale.y, 4);
        // Laughing lasts past 1.1 s and gives way to Sad before 1.3 s.
        Host.Seconds(1.1f);
        Assert.Equal(FaceExpressionController.Expression.Laughing, face.currentExpression);
        Host.Seconds(0.2f);
        Assert.Equal(FaceExpressionController.Expression.Sad, face.currentExpression);
        Host.Seconds(1f);
        // Sad brings the eye scale to 1.1.
        Assert.Equal(1.1f, face.leftEye.localScale.y, 3);
        Host.Seconds(2f);
        Assert.Equal(FaceExpressionController.Expression.Sad, face.currentExpression);
        // Without looping, the sequence stays on Sad and playSequence clears.
        Assert.False(face.playSequence);
    }
}
