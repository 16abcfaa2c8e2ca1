// Jobs 33 to 38: fireballs, enemy and player health, the boss hands, pushing bodies and the face,
// played as a scene would run them.
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class BrawlerCombatTests
{
    static Slider NewSlider(string name) => new GameObject(name).AddComponent<Slider>();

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
        var ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
    }

    // ---- Job 33: PlayerCombat + FireProjectile + EnemyStats + GameUIManager ----

    static PlayerCombat combat;
    static GameUIManager ui;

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

        Host.Press(KeyCode.F);
        Host.Seconds(1f);
        Assert.Equal(90f, combat.transform.eulerAngles.y, 1);
        Assert.Equal(20, near.currentHealth);
        Assert.Equal(20f, near.healthSlider.value);
        Assert.Equal(40, GameObject.Find("Far").GetComponent<EnemyStats>().currentHealth);
        Assert.Null(GameObject.Find("Fireball(Clone)"));
        Assert.False(ui.winPanel.activeSelf);

        Host.Press(KeyCode.F);
        Host.Seconds(1f);
        Assert.True(near.IsDead);
        Assert.False(near.scriptsToDisableOnDeath[0].enabled);
        Assert.False(near.healthSlider.gameObject.activeSelf);
        Assert.True(ui.winPanel.activeSelf);
        Assert.Equal(0f, Time.timeScale);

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
        combat.transform.position = new Vector3(0f, 1f, -30f);
        combat.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Host.Press(KeyCode.F);
        Host.Frames(2);
        var fireball = GameObject.Find("Fireball(Clone)");
        Vector3 start = fireball.transform.position;
        Host.Seconds(1f);
        Assert.Equal(180f, combat.transform.eulerAngles.y, 1);
        Assert.Equal(0f, fireball.transform.position.x - start.x, 3);
        Assert.Equal(-10f, fireball.transform.position.z - start.z, 1);
        Host.Seconds(4f);
        Assert.True(fireball == null);
    }

    // ---- Job 34: PlayerHealth + EnemyDamageHitbox ----

    [Fact]
    public void HitboxDamagesAtMostEveryIntervalAndDeathShowsLose()
    {
        Host.Play(() =>
        {
            ui = NewUI(pause: false);
            Ground();
            var player = new GameObject("Player") { tag = "Player" };
            player.transform.position = new Vector3(0f, 1f, 0f);
            player.AddComponent<CharacterController>();
            var health = player.AddComponent<PlayerHealth>();
            health.healthSlider = NewSlider("PlayerHealth");
            health.movementScriptToDisable = player.AddComponent<ThirdPersonController>();
            var fist = new GameObject("Fist");
            fist.transform.position = new Vector3(0f, 1f, 3f);
            fist.AddComponent<BoxCollider>().isTrigger = true;
            fist.AddComponent<EnemyDamageHitbox>().damageInterval = 0.5f;
        });
        var health = Object.FindFirstObjectByType<PlayerHealth>();
        Assert.Equal(100f, health.healthSlider.value);

        Host.Hold(KeyCode.W);
        for (int i = 0; i < 120 && health.currentHealth == 100; i++) Host.Step();
        Host.Release(KeyCode.W);
        Assert.Equal(80f, health.healthSlider.value);
        Host.Seconds(0.45f);
        Assert.Equal(80, health.currentHealth);
        Host.Seconds(0.1f);
        Assert.Equal(60, health.currentHealth);
        Host.Seconds(1.7f);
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
        PlayerHealthUI hud = null;
        Host.Play(() =>
        {
            var player = new GameObject("Player");
            player.AddComponent<CharacterController>();
            player.AddComponent<PlayerInput>();
            Host.DeclareParameters(player.AddComponent<Animator>(),
                ("TakeHit", AnimatorControllerParameterType.Trigger), ("Die", AnimatorControllerParameterType.Trigger));
            var stats = player.AddComponent<PlayerStats>();
            // PlayerStats fills its values in Start, so it must start before the HUD reads them.
            hud = new GameObject("HUD").AddComponent<PlayerHealthUI>();
            hud.stats = stats;
            hud.healthSlider = NewSlider("Health");
            hud.manaSlider = NewSlider("Mana");
        });
        Host.Step();
        bars = hud;
        return hud.stats;
    }

    [Fact]
    public void StatsMoveTheBarsAndDeathRemovesThePlayer()
    {
        var stats = Stats(out var bars);
        var animator = stats.GetComponent<Animator>();
        Assert.Equal(1f, bars.healthSlider.value);
        Assert.Equal(1f, bars.manaSlider.value);

        stats.TakeDamage(30);
        Assert.Equal(0.7f, bars.healthSlider.value, 4);
        Assert.Equal(1, Host.TriggerCount(animator, "TakeHit"));
        stats.Heal(10);
        Assert.Equal(0.8f, bars.healthSlider.value, 4);
        Assert.True(stats.UseMana(40));
        Assert.Equal(0.6f, bars.manaSlider.value, 4);
        stats.RecoverMana(25);
        Assert.Equal(0.85f, bars.manaSlider.value, 4);

        stats.TakeDamage(80);
        Assert.True(stats.IsDead);
        Assert.Equal(0f, bars.healthSlider.value);
        Assert.Equal(1, Host.TriggerCount(animator, "Die"));
        Assert.False(stats.GetComponent<PlayerInput>().enabled);
        Assert.False(stats.GetComponent<CharacterController>().enabled);
        Host.Seconds(2.9f);
        Assert.False(stats == null);
        Host.Seconds(0.2f);
        Assert.True(stats == null);
    }

    [Fact]
    public void HealthAndManaClampAndShortManaFails()
    {
        var stats = Stats(out var bars);
        stats.Heal(50);
        stats.RecoverMana(50);
        Assert.Equal(100, stats.currentHealth);
        Assert.Equal(100, stats.currentMana);
        Assert.Equal(1f, bars.manaSlider.value);

        Assert.True(stats.UseMana(70));
        Assert.False(stats.UseMana(31));
        Assert.Equal(30, stats.currentMana);
        Assert.Equal(0.3f, bars.manaSlider.value, 4);
        Assert.True(stats.UseMana(30));
        Assert.Equal(0, stats.currentMana);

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
            boss.rightIkTarget.position = new Vector3(1f, 2f, 0f);
            boss.leftIkTarget = new GameObject("LeftTarget").transform;
            boss.leftIkTarget.position = new Vector3(-1f, 2f, 0f);
            boss.player = new GameObject("Player").transform;
            boss.player.position = new Vector3(2f, 0f, 4f);
        });
        Transform right = boss.rightIkTarget, left = boss.leftIkTarget, player = boss.player;

        Assert.True(Reaches(right, new Vector3(1f, 5f, 0f)));
        player.position = new Vector3(-3f, 0f, 3f); // the smash still goes where the player was
        Assert.True(Reaches(right, new Vector3(2f, 5f, 4f)));
        Assert.True(Reaches(right, new Vector3(2f, 0f, 4f)));
        Assert.True(Reaches(right, new Vector3(2f, 5f, 4f)));
        Assert.True(Near(left, new Vector3(-1f, 2f, 0f)));
        Assert.True(Reaches(right, new Vector3(1f, 2f, 0f)));

        Assert.True(Reaches(left, new Vector3(-3f, 0f, 3f), 3f));
        Assert.True(Reaches(left, new Vector3(-1f, 2f, 0f), 3f));
        Assert.True(Near(right, new Vector3(1f, 2f, 0f)));

        Assert.True(Reaches(right, new Vector3(-2f, 0f, 3f), 3f));
        Assert.Equal(-4f, left.position.x, 3);

        // Out of the radius, the hands rest.
        player.position = new Vector3(0f, 0f, 10f);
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
            push.canPush = true;
            push.pushLayers = 1 << 8;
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
        Host.Seconds(0.5f);
        for (int i = 0; i < 60; i++)
        {
            controller.Move(new Vector3(0.75f, 0f, 3f) * Host.FrameTime);
            Host.Step();
        }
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
            Transform Part(string name) => new GameObject(name).transform;
            face.leftEye = Part("Eye_L");
            face.rightEye = Part("Eye_R");
            face.leftBrow = Part("Brow_L");
            face.rightBrow = Part("Brow_R");
            face.mouth = Part("Mouth");
            foreach (var t in new[] { face.leftEye, face.rightEye, face.leftBrow, face.rightBrow, face.mouth }) t.SetParent(go.transform);
            face.playOnStart = sequence;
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
        Assert.Equal(-0.3f, face.leftEye.localPosition.x, 4);
        Assert.Equal(0.25f, face.leftBrow.localPosition.y, 4);
        Assert.Equal(-0.2f, face.mouth.localPosition.y, 4);

        Host.Press(KeyCode.Alpha2);
        Host.Frames(3);
        Assert.Equal(FaceExpressionController.Expression.Happy, face.currentExpression);
        Assert.InRange(face.leftEye.localScale.y, 1.01f, 1.19f);
        Host.Seconds(1f);
        Assert.Equal(1.2f, face.rightEye.localScale.y, 3);
        Assert.Equal(0.3f, face.rightBrow.localPosition.y, 3);
        Assert.Equal(0.15f, face.mouth.localPosition.x, 3);

        Host.Press(KeyCode.Alpha4);
        Host.Seconds(1f);
        Assert.Equal(0.9f, face.leftEye.localScale.y, 3);
        Assert.Equal(20f, face.leftBrow.localEulerAngles.z, 1);
        Assert.Equal(340f, face.rightBrow.localEulerAngles.z, 1);
        Assert.Equal(-0.15f, face.mouth.localPosition.x, 3);

        Host.Press(KeyCode.Alpha1);
        Host.Seconds(1.5f);
        Assert.Equal(1f, face.leftEye.localScale.y, 3);
        Assert.Equal(0f, face.mouth.localPosition.x, 3);
    }

    [Fact]
    public void SequencePlaysEachExpressionInTurnThenStops()
    {
        var face = Face(sequence: true);
        Assert.Equal(FaceExpressionController.Expression.Laughing, face.currentExpression);
        Assert.Equal(1.6f, face.mouth.localScale.y, 4);
        Host.Seconds(1.1f);
        Assert.Equal(FaceExpressionController.Expression.Laughing, face.currentExpression);
        Host.Seconds(0.2f);
        Assert.Equal(FaceExpressionController.Expression.Sad, face.currentExpression);
        Host.Seconds(1f);
        Assert.Equal(1.1f, face.leftEye.localScale.y, 3);
        Host.Seconds(2f);
        Assert.Equal(FaceExpressionController.Expression.Sad, face.currentExpression);
        Assert.False(face.playSequence);
    }
}
