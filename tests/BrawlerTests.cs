// Jobs 27 to 31: the third-person brawler's movement, combos, bunny debuffs and cameras.
using System;
using Unity.Cinemachine;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class BrawlerTests
{
    const int GroundLayer = 8;

    static Camera cam;
    static Animator anim;
    static Transform feet, head, eyes;

    // Ground on layer 8, a main camera behind the origin looking along +Z (Eyes is a point just
    // before it), and a player standing at the origin: controller, animator model, feet and head.
    static GameObject Scene()
    {
        var ground = new GameObject("Ground") { layer = GroundLayer };
        ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 3f, -6f);
        eyes = Child(cam.transform, "Eyes", new Vector3(0f, 0f, 0.5f));
        var player = new GameObject("Player");
        player.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
        anim = new GameObject("Model").AddComponent<Animator>();
        anim.transform.SetParent(player.transform, false);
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
        Vector3 d = player.position - start;
        return new Vector3(d.x, 0f, d.z);
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.02f)
        => Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

    static int Count(string trigger) => Host.TriggerCount(anim, trigger);

    // ---- Job 27: ThirdPersonControl with PlayerControls and the bunnies ----

    static ThirdPersonControl control;
    static Camera debuffCam;

    static void Brawler()
    {
        Host.Play(() =>
        {
            var player = Scene();
            debuffCam = new GameObject("DebuffCamera").AddComponent<Camera>();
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
        Host.Step();
    }

    // A bunny dropped onto the player: its trigger catches the player's controller.
    static BunnyDebuff Bunny(BunnyType type, float effectDuration = 10f)
    {
        BunnyDebuff bunny = null;
        Host.Build(() =>
        {
            var go = new GameObject(type.ToString());
            go.transform.position = control.transform.position + Vector3.up;
            go.AddComponent<SphereCollider>().radius = 0.5f;
            bunny = go.AddComponent<BunnyDebuff>();
            bunny.type = type;
            bunny.effectDuration = effectDuration;
        });
        Host.Frames(2);
        return bunny;
    }

    [Fact]
    public void BrawlerMovesJumpsChainsCombosAndShedsABunny()
    {
        Brawler();
        var t = control.transform;
        cam.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Near(new Vector3(3.5f, 0f, 0f), Walk(t, KeyCode.W));

        Tap(KeyCode.Space);
        Assert.Equal(1, Count("Jump"));
        Assert.True(t.position.y > 0.1f);
        Host.Seconds(1.5f);
        Assert.Equal(0f, t.position.y, 2);

        Tap(KeyCode.J);
        Tap(KeyCode.J);
        Assert.Equal((1, 0), (Count("Attack1"), Count("Attack2")));
        control.EndAttack();
        Assert.Equal(1, Count("Attack2"));
        control.EndAttack();
        Assert.Equal(1, Count("ToLocomotion"));
        Tap(KeyCode.K);
        Assert.Equal(1, Count("SuperAttack"));

        // Blue: the debuff camera (behind the player, looking along +Z) goes live, shakes and
        // leads the movement.
        var blue = Bunny(BunnyType.BlueCameraShake);
        Assert.Same(head, blue.transform.parent);
        Assert.True(debuffCam.enabled && !cam.enabled);
        Assert.True(debuffCam.transform.position.z < t.position.z);
        Near(new Vector3(0f, 0f, 3.5f), Walk(t, KeyCode.W));
        Vector3 still = debuffCam.transform.position - t.position;
        Host.Step();
        Assert.NotEqual(still, debuffCam.transform.position - t.position);

        // Q five times throws it forward in an arc; the normal camera is back.
        for (int i = 0; i < 5; i++) Tap(KeyCode.Q);
        Assert.False(control.HasActiveBunny());
        Assert.True(cam.enabled && !debuffCam.enabled);
        Assert.Null(blue.transform.parent);
        Host.Seconds(0.25f);
        Assert.True(blue.transform.position.y > t.position.y + 2.5f && blue.transform.position.z > t.position.z + 1f);

        // Orange sits before the normal camera.
        var orange = Bunny(BunnyType.OrangeBlockView);
        Assert.Same(eyes, orange.transform.parent);
        Assert.True(cam.enabled);
    }

    [Fact]
    public void SpeedsFollowWalkRunCrouchAndTheRedAndYellowBunnies()
    {
        Brawler();
        var t = control.transform;
        Near(new Vector3(0f, 0f, 3.5f), Walk(t, KeyCode.W));
        Near(new Vector3(0f, 0f, 6f), Walk(t, KeyCode.W, KeyCode.LeftShift));
        Tap(KeyCode.C);
        Assert.Equal(true, Host.Parameter(anim, "IsCrouching"));
        Near(new Vector3(0f, 0f, 2f), Walk(t, KeyCode.W, KeyCode.LeftShift)); // crouch beats run
        Tap(KeyCode.C);

        Bunny(BunnyType.RedSlow);
        Near(new Vector3(0f, 0f, 1.4f), Walk(t, KeyCode.W));
        Near(new Vector3(0f, 0f, 2.4f), Walk(t, KeyCode.W, KeyCode.LeftShift));
        for (int i = 0; i < 5; i++) Tap(KeyCode.Q);

        Bunny(BunnyType.YellowInvertControls);
        Near(new Vector3(0f, 0f, -3.5f), Walk(t, KeyCode.W));
        Near(new Vector3(3.5f, 0f, 0f), Walk(t, KeyCode.A));
    }

    [Fact]
    public void JumpNeedsGroundAndTheCooldown()
    {
        Brawler();
        control.jumpCooldown = 2f;
        Tap(KeyCode.Space);
        Host.Seconds(0.3f);
        Tap(KeyCode.Space); // in the air
        Host.Seconds(1.2f);
        Assert.Equal(0f, control.transform.position.y, 2);
        Tap(KeyCode.Space); // landed, but 1.5 s after the jump
        Assert.Equal(1, Count("Jump"));
        Assert.Equal(0f, control.transform.position.y, 2);
        Host.Seconds(0.5f);
        Tap(KeyCode.Space);
        Assert.Equal(2, Count("Jump"));
        Assert.True(control.transform.position.y > 0.1f);
    }

    [Fact]
    public void CombosQueueFiveAirAttacksOnceAndSuperAttacksOnlyGroundedAndIdle()
    {
        Brawler();
        // The first press starts Attack1, five more wait, the seventh is dropped.
        for (int i = 0; i < 7; i++) Tap(KeyCode.J);
        for (int i = 0; i < 6; i++)
        {
            Tap(KeyCode.K); // ignored while attacking
            control.EndAttack();
        }
        Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 0 }, Array.ConvertAll(new[] { 1, 2, 3, 4, 5, 6, 7 }, n => Count("Attack" + n)));
        Assert.Equal((0, 1), (Count("SuperAttack"), Count("ToLocomotion")));

        // One air attack per airtime, re-armed on landing; no super attack in the air.
        for (int jump = 1; jump <= 2; jump++)
        {
            Tap(KeyCode.Space);
            Host.Seconds(0.2f);
            Tap(KeyCode.J);
            control.EndAttack();
            Tap(KeyCode.J);
            Tap(KeyCode.K);
            Assert.Equal((jump, 0, 1), (Count("AirAttack"), Count("SuperAttack"), Count("Attack1")));
            Host.Seconds(1.5f);
        }

        // Grounded and idle: K works; an unfinished attack resets after comboResetTime.
        Tap(KeyCode.K);
        Tap(KeyCode.K);
        Assert.Equal(1, Count("SuperAttack"));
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
        var yellow = Bunny(BunnyType.YellowInvertControls);
        Assert.Null(yellow.transform.parent);
        Assert.False(yellow.isAttached);
        Near(new Vector3(0f, 0f, 1.4f), Walk(t, KeyCode.W)); // red only

        for (int i = 0; i < 4; i++) Tap(KeyCode.Q);
        Assert.True(red.isAttached);
        Tap(KeyCode.Q);
        Assert.True(red.IsThrown);
        Host.Seconds(0.5f);
        Assert.True(red != null);
        Host.Seconds(0.2f);
        Assert.True(red == null); // destroyed after its 0.6 s arc
        Near(new Vector3(0f, 0f, 3.5f), Walk(t, KeyCode.W));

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
            camera.transform.position = new Vector3(0f, 2f, -5f);
            orbit = camera.AddComponent<FreeLookShakeCamera>();
            orbit.target = new GameObject("Target").transform;
            var b = new GameObject("Bunny");
            b.transform.position = new Vector3(0f, 1f, 10f);
            b.AddComponent<SphereCollider>();
            bunny = b.AddComponent<BunnyDebuff>();
            bunny.destroyAfterThrow = false;
        });
        var ct = orbit.transform;
        Host.Step();
        Near(new Vector3(0f, 2f, -5f), ct.position); // the orbit starts where the camera was

        // Mouse X 30 turns 90°; a big Mouse Y stops at the lowest pitch, -30°.
        Host.MoveMouse(300f, 0f);
        Host.Step();
        Near(new Vector3(-5f, 2f, 0f), ct.position);
        Near(Vector3.right, ct.forward);
        Host.MoveMouse(0f, 1000f);
        Host.Step();
        Near(new Vector3(-4.33f, -0.5f, 0f), ct.position);

        orbit.SetShake(true);
        Host.Frames(3);
        Vector3 shaken = ct.position - new Vector3(-4.33f, -0.5f, 0f);
        Assert.True(shaken.magnitude > 0.001f && Mathf.Abs(shaken.x) <= 0.31f && Mathf.Abs(shaken.y) <= 0.31f);
        orbit.SetShake(false);
        Host.Step();
        Near(new Vector3(-4.33f, -0.5f, 0f), ct.position);

        // The composers' tracked offsets wander within the amplitude and return on stop and on disable.
        foreach (Action stop in new Action[] { () => effects.SetShake(false), () => effects.enabled = false })
        {
            effects.SetShake(true);
            float moved = 0f;
            for (int f = 0; f < 5; f++)
            {
                Host.Step();
                for (int i = 0; i < 3; i++)
                {
                    Vector3 d = composers[i].m_TrackedObjectOffset - new Vector3(0f, i, 0f);
                    Assert.True(Mathf.Abs(d.x) <= 0.5f && Mathf.Abs(d.y) <= 0.5f && d.z == 0f);
                    moved += d.magnitude;
                }
            }
            Assert.True(moved > 0.01f);
            stop();
            for (int i = 0; i < 3; i++) Assert.Equal(new Vector3(0f, i, 0f), composers[i].m_TrackedObjectOffset);
        }

        // A bunny kept after its throw lands throwDistance away and can catch a player again.
        var trigger = bunny.GetComponent<Collider>();
        bunny.DetachAndThrow(Vector3.right);
        Assert.False(trigger.enabled);
        Host.Seconds(0.3f);
        Assert.True(bunny.transform.position.y > 2.4f);
        Host.Seconds(0.35f);
        Near(new Vector3(5f, 1f, 10f), bunny.transform.position);
        Assert.True(trigger.enabled && trigger.isTrigger && !bunny.IsThrown);
    }

    // ---- Job 29: ThirdPersonControllersss ----

    [Fact]
    public void ControllersssMovesJumpsAndChainsCombos()
    {
        ThirdPersonControllersss c = null;
        Host.Play(() =>
        {
            c = Scene().AddComponent<ThirdPersonControllersss>();
            c.cameraTransform = cam.transform;
            c.animator = anim;
            c.groundCheck = feet;
            c.groundMask = 1 << GroundLayer;
        });
        var t = c.transform;
        cam.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Host.Step();
        Near(new Vector3(3.5f, 0f, 0f), Walk(t, KeyCode.W));
        Near(new Vector3(6f, 0f, 0f), Walk(t, KeyCode.W, KeyCode.LeftShift));
        Tap(KeyCode.C);
        Near(new Vector3(0f, 0f, 2f), Walk(t, KeyCode.A, KeyCode.LeftShift));
        Tap(KeyCode.C);

        Tap(KeyCode.Space);
        Assert.True(t.position.y > 0.1f);
        Host.Seconds(0.3f);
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
        Assert.Equal((1, 2), (Count("Attack2"), Count("ToLocomotion")));
        Tap(KeyCode.K);
        Tap(KeyCode.J);
        Assert.Equal((1, 1), (Count("SuperAttack"), Count("Attack1")));
    }

    // ---- Job 30: ThirdPersonController and ThirdPersonControllessr ----

    // The highest the player gets after a Space press.
    static float JumpPeak(Transform t)
    {
        Tap(KeyCode.Space, 1);
        float peak = 0f;
        for (int f = 0; f < 120; f++)
        {
            Host.Step();
            peak = Mathf.Max(peak, t.position.y);
        }
        return peak;
    }

    static void Walker<T>(Action<T, float, float, float> setSpeeds) where T : Component
    {
        T c = null;
        Host.Play(() =>
        {
            c = Scene().AddComponent<T>();
            Host.Set(c, "animator", anim);
            cam.transform.rotation = Quaternion.Euler(0f, 90f, 0f); // the main camera, found in Awake
        });
        var t = c.transform;
        Host.Step();
        Near(new Vector3(4f, 0f, 0f), Walk(t, KeyCode.W));
        Near(new Vector3(-7f, 0f, 0f), Walk(t, KeyCode.S, KeyCode.LeftShift));
        Near(new Vector3(0f, 0f, 4f), Walk(t, KeyCode.A));
        Assert.Equal(0f, Host.Parameter(anim, "Speed"));
        Assert.InRange(JumpPeak(t), 1.85f, 2f);
        Assert.Equal(1, Count("Jump"));

        setSpeeds(c, 2f, 3f, 0.5f);
        Host.Hold(KeyCode.D);
        Host.Step();
        Assert.Equal(2f, Host.Parameter(anim, "Speed"));
        Host.Release(KeyCode.D);
        Near(new Vector3(0f, 0f, -3f), Walk(t, KeyCode.D, KeyCode.LeftShift));
        Assert.InRange(JumpPeak(t), 0.4f, 0.5f);
    }

    [Fact]
    public void ThirdPersonControllersWalkSprintJumpAndTakeNewSpeeds()
    {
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
            target.SetPositionAndRotation(new Vector3(2f, 0f, 3f), Quaternion.Euler(0f, 90f, 0f));
            var follow = new GameObject("Camera").AddComponent<ThirdPersonCamera>();
            follow.target = target;
            camera = follow.transform;
        });
        Host.Step();
        Assert.True(camera.position.magnitude < 1f); // eases, no snap
        Host.Seconds(3f);
        Near(new Vector3(-4f, 4f, 3f), camera.position);
        Near(new Vector3(6f, -2.5f, 0f).normalized, camera.forward);

        target.position += new Vector3(0f, 0f, 5f);
        Host.Seconds(3f);
        Near(new Vector3(-4f, 4f, 8f), camera.position);
    }
}
