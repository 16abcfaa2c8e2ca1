// Jobs 17-24 and 26: the Santa game, played as its scene would run it.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// Each test builds a fresh scene through Scene, which rebinds these static fields. The helpers
/// below drive Santa through Host input and time, and the assertions then read the same fields, so
/// a second Scene call in one test leaves the first scene's objects unreachable from here.
/// </summary>
public class SantaTests
{
    const SantaPartType Head = SantaPartType.Head, LHand = SantaPartType.LeftHand, RHand = SantaPartType.RightHand,
        LLeg = SantaPartType.LeftLeg, RLeg = SantaPartType.RightLeg;
    /// <summary>
    /// Lists each of the five parts once; it drives the bone loop in Scene, and the Assert.All
    /// checks use it to cover every bone.
    /// </summary>
    static readonly SantaPartType[] All = { Head, LHand, RHand, LLeg, RLeg };

    /// <summary>
    /// Two is the normal scale of every part bone and of the right hand at rest; a missing or
    /// hidden part shows as Vector3.zero scale instead, which is what the tests compare against.
    /// </summary>
    static readonly Vector3 Two = new Vector3(2f, 2f, 2f);
    static SantaPartsManager parts;
    static SantaController santa;
    static SantaHealth health;
    static RocketAttackAbility rocket;
    static Animator anim;
    static Rig rig;
    static Camera cam;
    static CinemachineCamera freeLook, aimCam, fpCam, topCam;
    /// <summary>
    /// Maps each part to its bone so a test can read that bone's localScale after pickups, aiming
    /// or rocket mode.
    /// </summary>
    static Dictionary<SantaPartType, Transform> bones;

    // Ground, main camera behind Santa looking along +Z, and Santa with the parts in have, its
    // cameras, fire point, aim rig, health, rocket ability and aim scaling.
    static void Scene(SantaPartType[] have, System.Action extra = null, float ground = 200f)
    {
        Host.Play(() =>
        {
            Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(ground, 1f, ground));
            cam = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.transform.position = new Vector3(0f, 2f, -5f);

            var go = new GameObject("Santa");
            // Parents a new object under Santa at a local offset, e.g. the fire point 1 m up and 1
            // m ahead.
            Transform Child(string name, Vector3 at)
            {
                var t = new GameObject(name).transform;
                t.SetParent(go.transform);
                t.localPosition = at;
                return t;
            }
            parts = go.AddComponent<SantaPartsManager>();
            bones = new Dictionary<SantaPartType, Transform>();
            foreach (var p in All)
            {
                bones[p] = Child(p.ToString(), Vector3.zero);
                parts.parts.Add(new SantaPartsManager.PartBone { part = p, bone = bones[p], defaultScale = Two });
            }
            parts.startMissingHead = !have.Contains(Head);
            parts.startMissingLeftHand = !have.Contains(LHand);
            parts.startMissingRightHand = !have.Contains(RHand);
            parts.startMissingLeftLeg = !have.Contains(LLeg);
            parts.startMissingRightLeg = !have.Contains(RLeg);

            anim = Child("Model", Vector3.zero).gameObject.AddComponent<Animator>();
            var B = AnimatorControllerParameterType.Bool;
            var T = AnimatorControllerParameterType.Trigger;
            // The parameters are declared up front so Host.Parameter and Host.TriggerCount can
            // read whatever the controller, health and rocket set on this Animator.
            Host.DeclareParameters(anim, ("isGrounded", B), ("isCrouching", B), ("isRunning", B), ("isAiming", B),
                ("Speed", AnimatorControllerParameterType.Float), ("Jump", T), ("Shoot", T), ("Hit", T),
                ("HitIndex", AnimatorControllerParameterType.Int), ("IsDead", B), ("Die", T),
                ("RocketAttack", T), ("RocketMode", B), ("RocketLaunched", B));
            rig = Child("AimRig", Vector3.zero).gameObject.AddComponent<Rig>();

            CinemachineCamera Cm(string name) => new GameObject(name).AddComponent<CinemachineCamera>();
            santa = go.AddComponent<SantaController>();
            santa.animator = anim;
            santa.freeLookCam = freeLook = Cm("FreeLook");
            santa.aimCam = aimCam = Cm("AimCam");
            santa.firstPersonCam = fpCam = Cm("FirstPerson");
            santa.aimRigs = new[] { rig };
            santa.firePoint = Child("FirePoint", new Vector3(0f, 1f, 1f));
            santa.aimPivot = Child("AimPivot", new Vector3(0f, 1f, 0f));
            santa.aimTarget = new GameObject("AimTarget").transform;
            health = go.AddComponent<SantaHealth>();

            rocket = go.AddComponent<RocketAttackAbility>();
            rocket.rocketTopDownCam = topCam = Cm("RocketCam");
            topCam.Priority = 5;
            rocket.rocketSpawn = Child("RocketSpawn", new Vector3(0f, 3f, 0f));
            rocket.targetMarker = new GameObject("Marker").transform;
            rocket.rocketLegObject = Child("RocketLeg", Vector3.zero).gameObject;

            var aim = go.AddComponent<AimScaleTargets>();
            aim.rightHandBone = bones[RHand];
            aim.rightHandNormalScale = Two;
            aim.rightHandAimScale = new Vector3(2.5f, 2.5f, 2.5f);
            extra?.Invoke();
        });
    }

    // Unity's == on vectors allows about 1e-5.
    static void Close(Vector3 want, Vector3 got, float tolerance = 1e-4f)
        => Assert.True(Vector3.Distance(want, got) <= tolerance, $"{want} != {got}");

    /// <summary>
    /// A box with only a collider and no Rigidbody stays put unless a test adds one.
    /// </summary>
    static GameObject Box(string name, Vector3 at, Vector3 size)
    {
        var box = new GameObject(name).AddComponent<BoxCollider>();
        box.size = size;
        box.transform.position = at;
        return box.gameObject;
    }

    static GameObject BulletPrefab(string tag = "Untagged") => Host.Prefab(() =>
    {
        var b = new GameObject("Bullet") { tag = tag };
        b.AddComponent<SphereCollider>().radius = 0.1f;
        b.AddComponent<BulletProjectile>();
        return b;
    });

    // Walks forward with W for the given seconds; returns the distance covered.
    static float Walk(float seconds, params KeyCode[] with)
    {
        // Distance is measured from where Santa stood before W went down.
        Vector3 start = santa.transform.position;
        // W is always appended, so Walk(1f, KeyCode.LeftShift) holds W and Shift together, and the
        // same pair is released.
        Host.Hold(with.Append(KeyCode.W).ToArray());
        Host.Seconds(seconds);
        Host.Release(with.Append(KeyCode.W).ToArray());
        // The extra step lets the release take effect before the position is read.
        Host.Step();
        Vector3 d = santa.transform.position - start;
        // Only x and z count, so a jump or a fall adds nothing to the distance.
        return new Vector2(d.x, d.z).magnitude;
    }

    static void Tap(KeyCode key, int frames = 1)
    {
        // One press, then the given number of frames. Shoot uses two frames before callers look up
        // the bullet.
        Host.Press(key);
        Host.Frames(frames);
    }

    static void Shoot() => Tap(KeyCode.Mouse0, 2);

    static void WalkUntil(System.Func<bool> done)
    {
        Host.Hold(KeyCode.W);
        // Capped at 900 steps so a pickup that is never reached ends the loop instead of hanging.
        // The assertion that follows then fails.
        for (int i = 0; i < 900 && !done(); i++) Host.Step();
        Host.Release(KeyCode.W);
        // The step after release lets Santa stop, so the next WalkUntil starts from a stand.
        Host.Step();
    }

    // ---- Jobs 17 and 18: parts picked up, the win ----

    [Fact]
    public void WalkingIntoTheFivePickupsRestoresSantaAndWins()
    {
        GameObject win = null, spare = null;
        Scene(new SantaPartType[0], () =>
        {
            win = new GameObject("WinPanel");
            new GameObject("GameManager").AddComponent<SantaGameManager>().winPanel = win;
            // Pickups lie on the +Z line at 2, 4, 6, 8 and 10 in this order. Walking forward
            // therefore collects legs first, then hands, then the head, and the flags are checked
            // after each.
            SantaPartType[] order = { LLeg, RLeg, RHand, LHand, Head };
            for (int i = 0; i < 5; i++)
                Pickup(order[i], 2f + i * 2f);
            // A second left leg that stays after pickup, on the way to the right leg.
            spare = Pickup(LLeg, 3f);
            spare.GetComponent<SantaPartPickup>().destroyOnPickup = false;
        });
        Host.Step();
        Assert.False(win.activeSelf);
        Assert.All(All, p => Assert.Equal(Vector3.zero, bones[p].localScale));
        // With no parts: no legs gives a 0.3 speed multiplier and no run; no hands gives no aim
        // and 0 damage.
        Assert.Equal((0, 0, false, false, 0.3f, 0f), (parts.LegsCount, parts.HandsCount, parts.CanRun, parts.CanAimAndShoot, parts.MoveSpeedMultiplier, parts.DamageMultiplier));

        WalkUntil(() => parts.LegsCount == 1);
        Assert.Equal((Two, Vector3.zero), (bones[LLeg].localScale, bones[RLeg].localScale));
        Assert.Equal((false, 0.65f), (parts.CanRun, parts.MoveSpeedMultiplier));
        // The first pickup was named from its part and z, "PickupLeftLeg2", and it is gone once
        // collected.
        Assert.Null(GameObject.Find("PickupLeftLeg2"));
        WalkUntil(() => parts.LegsCount == 2);
        Assert.True(spare.activeSelf); // walked through it: a part is collected once
        Assert.Equal((true, 1f), (parts.CanRun, parts.MoveSpeedMultiplier));
        WalkUntil(() => parts.HandsCount == 1);
        Assert.Equal((true, 0.6f), (parts.CanAimAndShoot, parts.DamageMultiplier));
        WalkUntil(() => parts.HandsCount == 2);
        Assert.Equal(1f, parts.DamageMultiplier);
        // Four parts are not a win; the head at z 10 is still missing.
        Assert.False(win.activeSelf);
        WalkUntil(() => parts.HasAllParts);
        Assert.All(All, p => Assert.Equal(Two, bones[p].localScale));
        // The win shows its panel, stops time and frees and shows the cursor.
        Assert.Equal((true, 0f, CursorLockMode.None, true), (win.activeSelf, Time.timeScale, Cursor.lockState, Cursor.visible));
    }

    static GameObject Pickup(SantaPartType part, float z)
    {
        var pickup = Box("Pickup" + part + z, new Vector3(0f, 1f, z), Vector3.one);
        pickup.GetComponent<BoxCollider>().isTrigger = true;
        pickup.AddComponent<SantaPartPickup>().partType = part;
        return pickup;
    }

    // ---- Job 19: SantaController (and SimpleHealth, job 26) ----

    [Fact]
    public void SantaMovesCrouchesJumpsAndSwitchesCameras()
    {
        Scene(All, () => (santa.bulletPrefab, santa.fpLookPivot) = (BulletPrefab(), santa.aimPivot));
        Host.Step();
        Assert.Equal((20, 10, 0), (freeLook.Priority, aimCam.Priority, fpCam.Priority));
        // Plain walking covers 3.05 m in a second and sprinting 6.05 m, each checked to two
        // decimals.
        Assert.Equal(3.05f, Walk(1f), 2);
        Assert.Equal(6.05f, Walk(1f, KeyCode.LeftShift), 2);

        Host.Press(KeyCode.C);
        Host.Seconds(1f);
        Assert.Equal(1.2f, santa.GetComponent<CharacterController>().height, 2);
        Assert.Equal(1.525f, Walk(1f), 2);
        Tap(KeyCode.C);

        // 0.3 s after Space, Santa is above 1.5 m with one Jump trigger; 1.5 s later it is back on
        // the ground at y 0.
        Host.Press(KeyCode.Space);
        Host.Seconds(0.3f);
        Assert.True(santa.transform.position.y > 1.5f);
        Assert.Equal(1, Host.TriggerCount(anim, "Jump"));
        Host.Seconds(1.5f);
        Assert.Equal(0f, santa.transform.position.y, 2);

        // W walks along the camera's view: turned to +X, Santa walks and turns to +X.
        cam.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Vector3 from = santa.transform.position;
        Walk(1f);
        Close(from + new Vector3(3.05f, 0f, 0f), santa.transform.position, 0.01f);
        Assert.Equal(90f, santa.transform.eulerAngles.y, 0);

        // Tab enters first person: priority 30 goes to that camera, the other two drop to 0, and
        // the cursor is locked and hidden.
        Tap(KeyCode.Tab);
        Assert.Equal((true, 0, 0, 30), (santa.IsFirstPerson, freeLook.Priority, aimCam.Priority, fpCam.Priority));
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        // Moving the mouse 100 px turns Santa's yaw from 90° to 130°.
        Host.MoveMouse(100f, 0f);
        Host.Step();
        Assert.Equal(130f, santa.transform.eulerAngles.y, 1);
        Shoot(); // along the look, not at the aim target left from third person
        // The expected velocity is 60 m/s along +Z turned by the 130° yaw.
        Close(Quaternion.Euler(0f, 130f, 0f) * new Vector3(0f, 0f, 60f), GameObject.Find("Bullet(Clone)").GetComponent<Rigidbody>().linearVelocity, 0.5f);
        Tap(KeyCode.Tab);
        // A second Tab restores 20/10/0 and unlocks the cursor.
        Assert.Equal((20, 10, 0, CursorLockMode.None), (freeLook.Priority, aimCam.Priority, fpCam.Priority, Cursor.lockState));
    }

    [Fact]
    public void AimingAndShootingSendsBulletsThatDamageAndDestroy()
    {
        SimpleHealth target = null;
        Scene(All, () =>
        {
            santa.bulletPrefab = BulletPrefab();
            target = Box("Target", new Vector3(0f, 1f, 10f), Two).AddComponent<SimpleHealth>();
            target.health = 25f;
        });
        Host.Step();
        Shoot();
        Assert.Null(GameObject.Find("Bullet(Clone)")); // no shot without aiming

        // Holding the right button aims: the aim camera takes priority 20 over free look's 10,
        // isAiming is set, and the rig weight rises to 1 within 0.5 s.
        Host.Hold(KeyCode.Mouse1);
        Host.Seconds(0.5f);
        Assert.Equal((true, 10, 20, true), (santa.IsAiming, freeLook.Priority, aimCam.Priority, (bool)Host.Parameter(anim, "isAiming")));
        Assert.True(rig.weight > 0.99f);
        Close(new Vector3(0f, 1f, 6f), santa.aimTarget.position);

        Shoot();
        var bullet = GameObject.Find("Bullet(Clone)");
        // The bullet flies at 60 m/s along +Z.
        Close(new Vector3(0f, 0f, 60f), bullet.GetComponent<Rigidbody>().linearVelocity, 0.5f);
        Assert.Equal(1, Host.TriggerCount(anim, "Shoot"));
        Host.Seconds(0.3f);
        // Unity's overloaded == is true for a destroyed object; the bullet hit the target within
        // 0.3 s.
        Assert.True(bullet == null);
        Assert.Equal(15f, target.health);
        Shoot();
        Host.Seconds(0.3f);
        Shoot();
        Host.Seconds(0.3f);
        Assert.True(target == null);

        // On release, the priorities return and the rig weight falls below 0.01 within 0.5 s.
        Host.Release(KeyCode.Mouse1);
        Host.Seconds(0.5f);
        Assert.Equal((20, 10), (freeLook.Priority, aimCam.Priority));
        Assert.True(rig.weight < 0.01f);
    }

    /// <summary>
    /// With no bullet prefab, a click while aiming hits at once. The target starts at 50 health and
    /// loses 10. The impact lands on the box's near face at z 9 (centre 10 minus half of size 2).
    /// </summary>
    [Fact]
    public void WithoutABulletPrefabTheShotIsARaycastThatPushes()
    {
        SimpleHealth target = null;
        Scene(All, () =>
        {
            santa.impactPrefab = Host.Prefab(() => new GameObject("Impact"));
            target = Box("Target", new Vector3(0f, 1f, 10f), Two).AddComponent<SimpleHealth>();
            // Gravity is off, so only the shot's push moves the target.
            target.gameObject.AddComponent<Rigidbody>().useGravity = false;
        });
        Host.Hold(KeyCode.Mouse1);
        Host.Step();
        Tap(KeyCode.Mouse0);
        Assert.Equal(40f, target.health);
        Close(new Vector3(0f, 1f, 9f), GameObject.Find("Impact(Clone)").transform.position);
        // The push shows in velocity only after a physics step: 8 m/s along +Z.
        Host.Step();
        Close(new Vector3(0f, 0f, 8f), target.GetComponent<Rigidbody>().linearVelocity);
    }

    [Fact]
    public void PartsSetSpeedSprintAimingAndDamage()
    {
        Scene(new[] { Head });
        Assert.Equal(1.22f, Walk(1f), 2);
        Assert.Equal(1.22f, Walk(1f, KeyCode.LeftShift), 2);
        Scene(new[] { LLeg });
        Assert.Equal(2.24f, Walk(1f), 2);
        Assert.Equal(2.24f, Walk(1f, KeyCode.LeftShift), 2);

        // A one-second stamina cap makes the sprint run out partway through the 1.5 s walk.
        Scene(All, () => santa.sprintMaxSeconds = 1f);
        // One second of sprint at 6, then walking at 3 with the stamina empty.
        Assert.Equal(7.5f, Walk(1.5f, KeyCode.LeftShift), 1);
        Assert.Equal(0f, santa.Sprint01, 1);
        Host.Seconds(0.2f);
        Assert.Equal(0f, santa.Sprint01, 1); // regen waits sprintRegenDelay
        Host.Seconds(1f);
        Assert.Equal(0.4f, santa.Sprint01, 2); // 0.4 a second from 0.75 s after the sprint
        Host.Seconds(2f);
        Assert.Equal(1f, santa.Sprint01);

        // Hands: none gives no aiming nor shot, one gives 0.6 of the damage.
        SimpleHealth target = null;
        // The right leg stands in for the no-hand case and the left hand for one hand. The target
        // starts at 50: no hand means no aim and no shot, so 50 remains; one hand deals 10 × 0.6 =
        // 6, leaving 44.
        foreach (var hand in new[] { RLeg, LHand })
        {
            Scene(new[] { hand }, () => target = Box("Target", new Vector3(0f, 1f, 10f), Two).AddComponent<SimpleHealth>());
            Host.Hold(KeyCode.Mouse1);
            Host.Step();
            Shoot();
            Assert.Equal(hand == LHand, santa.IsAiming);
            Assert.Equal(hand == LHand ? 44f : 50f, target.health);
        }
    }

    // ---- Job 20: SantaHealth ----

    [Fact]
    public void HitsStunAreIgnoredWhileInvincibleAndDeathRestarts()
    {
        Scene(All);
        Host.Step();
        // 10 damage takes 100 to 90, locks Santa, fires Hit once and sets HitIndex to a value from
        // 1 to 4.
        health.TakeDamage(10f);
        Assert.Equal((90f, true, 1), (health.currentHealth, santa.IsLocked, Host.TriggerCount(anim, "Hit")));
        Assert.InRange((int)Host.Parameter(anim, "HitIndex"), 1, 4);
        Host.Seconds(0.2f);
        Assert.False(santa.IsLocked);
        health.TakeDamage(10f);
        Assert.Equal(90f, health.currentHealth); // within invincibleTime
        Host.Seconds(0.2f);
        health.TakeDamage(-5f);
        Assert.Equal(90f, health.currentHealth);
        Host.Seconds(0.4f);

        // A hit during a stun neither extends it nor adds a second lock.
        health.invincibleTime = 0f;
        health.hitStunTime = 0.5f;
        Host.Step();
        health.TakeDamage(10f);
        Host.Seconds(0.3f);
        health.TakeDamage(10f);
        Assert.Equal(70f, health.currentHealth);
        Host.Seconds(0.25f);
        Assert.False(santa.IsLocked);

        var old = santa;
        // 100 damage from 70 kills Santa: IsDead, a lock, the IsDead parameter and exactly one Die
        // trigger. A walk moves it 0 m.
        health.TakeDamage(100f);
        Assert.True(health.IsDead && santa.IsLocked && (bool)Host.Parameter(anim, "IsDead"));
        Assert.Equal(1, Host.TriggerCount(anim, "Die"));
        Assert.Equal(0f, Walk(0.5f), 3);
        // After 1.4 s more, the same Santa is still there; 0.2 s later it is destroyed, and santa
        // and health refer to the reloaded objects at full health.
        Host.Seconds(1.4f);
        Assert.Same(old, santa);
        Host.Seconds(0.2f);
        Assert.True(old == null); // the scene was loaded anew
        Assert.Equal((100f, false), (health.currentHealth, santa.IsLocked));
    }

    // ---- Job 21: SantaHud ----

    [Fact]
    public void HudShowsHealthSprintRocketAndBullets()
    {
        Slider hp = null, sp = null, rk = null, bl = null;
        TMP_Text hpT = null, spT = null, rkT = null, blT = null;
        // The tuple assignments hand each new slider and text to the HUD and to the local
        // variables at once.
        void Hud(params SantaPartType[] have) => Scene(have, () =>
        {
            santa.bulletPrefab = BulletPrefab();
            var hud = new GameObject("Hud").AddComponent<SantaHud>();
            Slider S() => new GameObject("Slider").AddComponent<Slider>();
            TMP_Text T() => new GameObject("Text").AddComponent<TextMeshProUGUI>();
            (hud.healthSlider, hud.sprintSlider, hud.rocketSlider, hud.bulletCooldownSlider) = (hp, sp, rk, bl) = (S(), S(), S(), S());
            (hud.healthText, hud.sprintText, hud.rocketText, hud.bulletText) = (hpT, spT, rkT, blT) = (T(), T(), T(), T());
        });
        Hud(All);
        Host.Step();
        Assert.Equal(("100/100", "SPRINT READY", "ROCKET READY", "BULLET READY"), (hpT.text, spT.text, rkT.text, blT.text));
        Assert.Equal((1f, 1f, 1f, 1f), (hp.value, sp.value, rk.value, bl.value));

        // After 0.5 s of sprint the text shows 3.5 s left of a 4 s stamina. After release it shows
        // RECOVER, with the slider at 3.5 / 4 = 0.875, or 0.88 to two places.
        Host.Hold(KeyCode.W, KeyCode.LeftShift);
        Host.Seconds(0.5f);
        Assert.Equal("SPRINT 3.5s", spT.text);
        Host.Release(KeyCode.W, KeyCode.LeftShift);
        Host.Step();
        Assert.Equal("RECOVER 3.5s", spT.text);
        Assert.Equal(0.88f, sp.value, 2);

        // 34.2 damage leaves 65.8, shown rounded as "66/100" while the slider keeps 0.658.
        health.TakeDamage(34.2f);
        Host.Seconds(0.2f);
        Assert.Equal("66/100", hpT.text);
        Assert.Equal(0.658f, hp.value, 3);

        Host.Hold(KeyCode.Mouse1);
        Host.Step();
        // A shot starts a 0.12 s cooldown with the slider at 0. Three frames later 0.07 s remain,
        // so 0.05 s has passed: 0.05 / 0.12 ≈ 0.417. Five more frames make it ready.
        Tap(KeyCode.Mouse0);
        Assert.Equal(("BULLET 0.12s", 0f), (blT.text, bl.value));
        Host.Frames(3);
        Assert.Equal("BULLET 0.07s", blT.text);
        Assert.Equal(0.417f, bl.value, 2);
        Host.Frames(5);
        Assert.Equal("BULLET READY", blT.text);
        Host.Release(KeyCode.Mouse1);

        // Entering rocket mode starts a 2 s cooldown. It keeps running after Escape cancels the
        // mode: 0.5 s later 1.5 s remain, and the slider reads 0.5 / 2 = 0.25.
        Tap(KeyCode.R);
        Assert.Equal(("ROCKET 2.0s", 0f), (rkT.text, rk.value));
        Host.Press(KeyCode.Escape);
        Host.Seconds(0.5f);
        Assert.Equal("ROCKET 1.5s", rkT.text);
        Assert.Equal(0.25f, rk.value, 3);

        // A scene with legs but no hands shows "NO HAND" and an empty bullet slider.
        Hud(LLeg, RLeg);
        Host.Step();
        Assert.Equal(("NO HAND", 0f), (blT.text, bl.value));
    }

    // ---- Job 22: RocketAttackAbility and RocketProjectile ----

    static void TopDown()
    {
        // The camera is 30 m above (0, 0, 10) looking straight down. Pitched 90° about X, its
        // screen-up is world +Z, so a higher screen y means a larger z.
        var c = new GameObject("TopDown").AddComponent<Camera>();
        c.transform.position = new Vector3(0f, 30f, 10f);
        c.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        rocket.aimScreenCamera = c;
        rocket.rocketPrefab = Host.Prefab(() => new GameObject("Rocket").AddComponent<RocketProjectile>().gameObject);
    }

    // The screen point over ground point (x, 0, z) for the top-down camera 30 m up above (0, 0, 10).
    static void MouseOverGround(float x, float z)
    {
        // tan 30° = √(1/3) is half of Unity's default 60° vertical view. At 30 m that is 17.32 m
        // over the 540 px from the screen centre, about 0.0321 m per pixel. For (3, 12) the mouse
        // goes to about (1053.5, 602.4).
        float perPixel = 30f * Mathf.Sqrt(1f / 3f) / 540f;
        Host.MouseTo(960f + x / perPixel, 540f + (z - 10f) / perPixel);
    }

    [Fact]
    public void RocketModeAimsTheMarkerAndTheRocketExplodesAtIt()
    {
        SimpleHealth near = null, far = null;
        Scene(All, () =>
        {
            TopDown();
            near = Box("Near", new Vector3(4f, 1f, 12f), new Vector3(1f, 2f, 1f)).AddComponent<SimpleHealth>();
            far = Box("Far", new Vector3(-10f, 1f, 12f), new Vector3(1f, 2f, 1f)).AddComponent<SimpleHealth>();
            near.health = far.health = 100f;
            near.gameObject.AddComponent<Rigidbody>().useGravity = false;
        }, ground: 40f);
        var marker = rocket.targetMarker;
        // R enters rocket mode: Santa is locked, the rocket camera goes to 50, the leg object and
        // the marker appear, RocketMode is set and the left leg bone is hidden.
        Tap(KeyCode.R, 2);
        Assert.Equal((true, true, 50), (rocket.rocketModeActive, santa.IsLocked, topCam.Priority));
        Assert.True(rocket.rocketLegObject.activeSelf && marker.gameObject.activeSelf && (bool)Host.Parameter(anim, "RocketMode"));
        Assert.Equal(Vector3.zero, bones[LLeg].localScale);
        // Placed 8 m ahead of Santa; the mouse at the screen corner misses the ground, so it stays.
        Close(new Vector3(0f, 0.02f, 8f), marker.position);
        // While locked in rocket mode, W moves Santa 0 m.
        Assert.Equal(0f, Walk(0.5f));

        MouseOverGround(3f, 12f);
        Host.Step();
        Close(new Vector3(3f, 0.02f, 12f), marker.position, 0.01f);
        // The top edge maps to z ≈ 10 + 17.32 = 27.3, past the 40 m ground's far edge at z 20, so
        // nothing is hit and the marker keeps (3, 12).
        Host.MouseTo(960f, 1080f); // beyond the ground's far edge
        Host.Step();
        Close(new Vector3(3f, 0.02f, 12f), marker.position, 0.01f);

        // The click launches: the marker hides and RocketLaunched is set.
        Tap(KeyCode.Mouse0, 2);
        Assert.True(!marker.gameObject.activeSelf && (bool)Host.Parameter(anim, "RocketLaunched"));
        var flying = GameObject.Find("Rocket(Clone)").transform;
        Host.Seconds(0.15f);
        // 0.15 s into the flight the rocket is above 5 m, although its target is on the ground.
        Assert.True(flying.position.y > 5f); // the arc
        Host.Seconds(0.5f);
        Assert.True(flying == null);
        // Near, 1 m from the marker at (3, 12), takes 50 and is pushed toward +X, away from the
        // blast. Far, 13 m off at x -10, keeps 100.
        Assert.Equal((50f, 100f), (near.health, far.health));
        Assert.True(near.GetComponent<Rigidbody>().linearVelocity.x > 1f); // blown away
        Assert.Equal((false, false, 5), (rocket.rocketModeActive, santa.IsLocked, topCam.Priority));
        Assert.Equal(Two, bones[LLeg].localScale);
        Assert.False(rocket.rocketLegObject.activeSelf || (bool)Host.Parameter(anim, "RocketMode"));

        // A 3 s flight: the roll swings within rollWobbleDegrees (18) about the heading.
        Host.Seconds(1.5f);
        // Changing the prefab makes the next rocket fly for 3 s.
        rocket.rocketPrefab.GetComponent<RocketProjectile>().flightDuration = 3f;
        Tap(KeyCode.R, 2);
        Tap(KeyCode.Mouse0);
        flying = GameObject.Find("Rocket(Clone)").transform;
        float roll = 0f;
        // Over 150 steps this keeps the largest |right.y|, the tilt of the rocket's side axis. An
        // 18° roll gives sin 18° ≈ 0.309, under 0.32; the 0.1 floor shows the rocket does swing.
        for (int i = 0; i < 150; i++, Host.Step())
            roll = Mathf.Max(roll, Mathf.Abs(flying.right.y));
        Assert.InRange(roll, 0.1f, 0.32f);
    }

    [Fact]
    public void RocketNeedsTheLeftLegWaitsForTheCooldownAndExplodesOnAHit()
    {
        // Without the left leg, R neither enters rocket mode nor locks Santa.
        Scene(new[] { Head, LHand, RHand, RLeg }, TopDown, ground: 40f);
        Tap(KeyCode.R, 2);
        Assert.False(rocket.rocketModeActive || santa.IsLocked);

        SimpleHealth wall = null, beyond = null;
        Scene(All, () =>
        {
            TopDown();
            // The wall at z 5 reaches from y 0 to 20, between Santa and the marker 8 m ahead, so
            // the rocket meets it in flight. The wall takes 50, and Beyond at z 11 stays at 100.
            wall = Box("Wall", new Vector3(0f, 10f, 5f), new Vector3(10f, 20f, 1f)).AddComponent<SimpleHealth>();
            beyond = Box("Beyond", new Vector3(0f, 0.5f, 11f), Vector3.one).AddComponent<SimpleHealth>();
            wall.health = beyond.health = 100f;
        }, ground: 40f);
        Tap(KeyCode.R, 2);
        Host.Press(KeyCode.Mouse0);
        Host.Seconds(1f);
        Assert.Equal((50f, 100f), (wall.health, beyond.health));
        Assert.False(rocket.rocketModeActive);

        Tap(KeyCode.R, 2);
        Assert.False(rocket.rocketModeActive); // cooldown: 2 s from entering
        // Two seconds after entering, R works again; Escape then cancels and restores the lock,
        // camera and parameter.
        Host.Seconds(1f);
        Tap(KeyCode.R, 2);
        Assert.True(rocket.rocketModeActive);
        Tap(KeyCode.Escape, 2);
        Assert.Equal((false, false, 5, false), (rocket.rocketModeActive, santa.IsLocked, topCam.Priority, (bool)Host.Parameter(anim, "RocketMode")));
    }

    // ---- Job 23: AimScaleTargets ----

    [Fact]
    public void RightHandGrowsWhileAimingAndHidesWithoutIt()
    {
        // The right hand starts at 2, grows to 2.5 during a second of aiming, and returns to 2 a
        // second after release.
        Scene(All);
        Host.Step();
        Assert.Equal(Two, bones[RHand].localScale);
        Host.Hold(KeyCode.Mouse1);
        Host.Seconds(1f);
        Close(new Vector3(2.5f, 2.5f, 2.5f), bones[RHand].localScale, 0.01f);
        Host.Release(KeyCode.Mouse1);
        Host.Seconds(1f);
        Close(Two, bones[RHand].localScale, 0.01f);

        // With only the left hand, aiming still works but the missing right hand stays at zero
        // scale.
        Scene(new[] { LHand });
        Host.Hold(KeyCode.Mouse1);
        Host.Seconds(1f);
        Assert.True(santa.IsAiming);
        Assert.Equal(Vector3.zero, bones[RHand].localScale);
    }

    // ---- Job 24: GameInfoUI ----

    [Fact]
    public void EscapeTogglesTheInfoPanelAndRestartReloads()
    {
        GameObject panel = null;
        Button close = null, restart = null;
        Scene(new[] { LHand, RHand, LLeg, RLeg }, () =>
        {
            new GameObject("GameManager").AddComponent<SantaGameManager>().winPanel = new GameObject("Win");
            panel = new GameObject("InfoPanel");
            var ui = new GameObject("InfoUI").AddComponent<GameInfoUI>();
            ui.infoPanel = panel;
            ui.closeButton = close = new GameObject("Close").AddComponent<Button>();
            ui.restartButton = restart = new GameObject("Restart").AddComponent<Button>();
        });
        Host.Step();
        void IsOpen(bool open)
        {
            Assert.Equal(open, panel.activeSelf);
            Assert.Equal(open ? 0f : 1f, Time.timeScale);
            Assert.Equal(open, santa.IsLocked);
            Assert.Equal(open ? CursorLockMode.None : CursorLockMode.Locked, Cursor.lockState);
        }
        // The panel starts open: time is stopped, Santa is locked and the cursor is free. Closing
        // gives time 1 and a locked cursor.
        IsOpen(true);
        Tap(KeyCode.Escape);
        IsOpen(false);
        // 1.5 m in 0.5 s is the normal 3 m/s once the panel is closed.
        Assert.Equal(1.5f, Walk(0.5f), 1);
        Tap(KeyCode.Escape);
        IsOpen(true);
        Host.Click(close);
        IsOpen(false);

        var old = santa;
        Tap(KeyCode.Escape);
        // Restart destroys the current Santa at once. One step later the reloaded scene opens its
        // panel again.
        Host.Click(restart);
        Assert.True(old == null);
        Host.Step();
        IsOpen(true);

        // Opened and closed over the win screen, the game stays paused with a free cursor.
        Tap(KeyCode.Escape);
        // The head completes all five parts and wins, which stops time. Escape then opens the
        // panel and the next Escape closes it, leaving time at 0, the cursor free and Santa
        // unlocked.
        parts.Collect(Head);
        Tap(KeyCode.Escape);
        Tap(KeyCode.Escape);
        Assert.Equal((false, 0f, CursorLockMode.None, false), (panel.activeSelf, Time.timeScale, Cursor.lockState, santa.IsLocked));
    }

    // ---- Job 26: DestructibleOnBulletHit ----

    [Fact]
    public void BulletHitsRemoveOrDisableDestructibles()
    {
        DestructibleOnBulletHit screen = null, panel = null, pieces = null;
        GameObject[] bits = null;
        var crack = Host.Clip("crack", 1f);
        DestructibleOnBulletHit Target(string name, float z)
            => Box(name, new Vector3(0f, 1f, z), Two).AddComponent<DestructibleOnBulletHit>();
        Scene(All, () =>
        {
            santa.bulletPrefab = BulletPrefab();
            // The screen at z 6 is a trigger with destroyObject off, so a tagged bullet disables
            // it rather than destroying it.
            screen = Target("Screen", 6f);
            screen.GetComponent<BoxCollider>().isTrigger = true;
            screen.destroyObject = false;
            // The panel at z 10 is destroyed and leaves a spark and a sound.
            panel = Target("Panel", 10f);
            panel.hitVfxPrefab = Host.Prefab(() => new GameObject("Spark"));
            panel.hitSfx = crack;
            // The pieces at z 14 wait 0.5 s, then disable both bits and keep the object itself
            // active.
            pieces = Target("Pieces", 14f);
            pieces.destroyObject = false;
            pieces.delay = 0.5f;
            pieces.disableInstead = bits = new[] { new GameObject("BitA"), new GameObject("BitB") };
        });
        Host.Hold(KeyCode.Mouse1);
        Host.Step();
        Shoot();
        Host.Seconds(0.3f);
        Assert.True(screen.gameObject.activeSelf); // not a "Bullet"
        // Swapping in a "Bullet"-tagged prefab makes the next shot disable the screen.
        santa.bulletPrefab = BulletPrefab("Bullet");
        Shoot();
        Host.Seconds(0.3f);
        Assert.False(screen.gameObject.activeSelf);

        Shoot();
        Host.Seconds(0.3f);
        Assert.True(panel == null);
        Close(new Vector3(0f, 1f, 9f), GameObject.Find("Spark(Clone)").transform.position, 0.6f); // at the hit
        // The hit sound plays once through a HitSFX object whose spatialBlend is 1, fully 3D.
        var sfx = GameObject.Find("HitSFX").GetComponent<AudioSource>();
        Assert.Equal((crack, 1f), (Host.OneShots(sfx).Single(), sfx.spatialBlend));

        Shoot();
        Host.Seconds(0.3f);
        // 0.3 s after the hit the bits are still active, since the 0.5 s delay has not passed.
        // After 0.5 s more both are off while Pieces stays active.
        Assert.True(bits[0].activeSelf);
        Host.Seconds(0.5f);
        Assert.False(bits[0].activeSelf || bits[1].activeSelf);
        Assert.True(pieces.gameObject.activeSelf);
        Host.Seconds(1.2f);
        Assert.True(sfx == null); // gone the clip's length and 0.2 s after the hit
        // The spark is gone as well by then.
        Assert.Null(GameObject.Find("Spark(Clone)"));
    }
}
