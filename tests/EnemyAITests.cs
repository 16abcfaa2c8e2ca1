// Jobs 25 and 32: the golem (GolemEnemyAI, GolemPartsScaler, GolemSnowball) and EnemyAI, played as a
// scene would run them; the host calls the animation events as the animator would.
using UnityEngine;
using UnityEngine.AI;
using UnityStandIn;
using Xunit;

public class EnemyAITests
{
    // Steps frames until the condition holds (at most max seconds) and returns the time it took.
    static float Until(System.Func<bool> condition, float max = 10f)
    {
        float start = Time.time;
        while (!condition())
        {
            Assert.True(Time.time - start < max, "timed out");
            Host.Step();
        }
        return Time.time - start;
    }

    static float FlatDistance(Transform a, Transform b)
        => Vector3.Distance(new Vector3(a.position.x, 0f, a.position.z), new Vector3(b.position.x, 0f, b.position.z));

    // ---- Job 25: GolemEnemyAI + GolemPartsScaler + GolemSnowball ----

    static GolemEnemyAI golem;
    static Animator golemAnim;
    static SantaHealth santa;
    static Transform[] bones; // left hand, right hand, left leg, right leg

    // The golem at the origin facing +Z with a bone per limb, hit points and hand sockets in front;
    // Santa (the player, on layer 8 which the golem's mask holds) at playerAt.
    static void GolemScene(Vector3 playerAt)
    {
        Host.Play(() =>
        {
            var snowball = Host.Prefab(() =>
            {
                var s = new GameObject("Snowball");
                s.AddComponent<SphereCollider>().radius = 0.2f;
                s.AddComponent<Rigidbody>().useGravity = false;
                s.AddComponent<GolemSnowball>();
                return s;
            });
            var p = new GameObject("Santa") { tag = "Player", layer = 8 };
            p.transform.position = playerAt;
            p.AddComponent<CapsuleCollider>().center = Vector3.up;
            santa = p.AddComponent<SantaHealth>();
            santa.invincibleTime = 0f;

            var g = new GameObject("Golem");
            g.AddComponent<CapsuleCollider>().center = Vector3.up;
            golemAnim = g.AddComponent<Animator>();
            var scaler = g.AddComponent<GolemPartsScaler>();
            Transform Child(string name, float x, float y, float z)
            {
                var t = new GameObject(name).transform;
                t.SetParent(g.transform);
                t.localPosition = new Vector3(x, y, z);
                return t;
            }
            var parts = new[] { SantaPartType.LeftHand, SantaPartType.RightHand, SantaPartType.LeftLeg, SantaPartType.RightLeg };
            bones = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                bones[i] = Child(parts[i] + "Bone", i % 2 == 0 ? -0.8f : 0.8f, i < 2 ? 1.5f : 0.5f, 0f);
                scaler.bones.Add(new GolemPartsScaler.PartBone { part = parts[i], bone = bones[i] });
            }
            golem = g.AddComponent<GolemEnemyAI>();
            golem.player = p.transform;
            golem.animator = golemAnim;
            golem.playerMask = 1 << 8;
            golem.leftMeleeHitPoint = Child("LeftHit", -0.5f, 1f, 1.5f);
            golem.rightMeleeHitPoint = Child("RightHit", 0.5f, 1f, 1.5f);
            golem.leftHandSocket = Child("LeftSocket", -1f, 1.5f, 0.5f);
            golem.rightHandSocket = Child("RightSocket", 1f, 1.5f, 0.5f);
            golem.snowballPrefab = snowball;
        });
    }

    static int Attacks => Host.TriggerCount(golemAnim, "Attack");
    static int AttackIndex => (int)Host.Parameter(golemAnim, "AttackIndex");
    static float Scale(int bone) => bones[bone].localScale.x;
    static int Snowballs => Object.FindObjectsByType<GolemSnowball>(FindObjectsSortMode.None).Length;

    [Fact]
    public void GolemRoamsChasesThrowsSnowAndHits()
    {
        GolemScene(new Vector3(0f, 0f, 30f));

        // Santa beyond detectDistance: the golem roams around its spawn and never attacks.
        float farthest = 0f;
        for (int i = 0; i < 600; i++)
        {
            Host.Step();
            farthest = Mathf.Max(farthest, golem.transform.position.magnitude);
        }
        Assert.InRange(farthest, 0.5f, golem.roamRadius + 0.01f);
        Assert.Equal(0, Attacks);

        // Santa 12 m away (inside detectDistance): chase until in snowRange, then a snow attack.
        santa.transform.position = golem.transform.position + new Vector3(0f, 0f, 12f);
        Until(() => Attacks == 1);
        Assert.InRange(FlatDistance(golem.transform, santa.transform), 8.5f, golem.snowRange);
        Assert.InRange(AttackIndex, 5, 6);
        Assert.True(golem.transform.forward.z > 0.999f); // faces Santa

        // Locked in place while the throw plays; the throw event sends a snowball that hurts Santa.
        Vector3 lockedAt = golem.transform.position;
        Host.Seconds(0.5f);
        Assert.Equal(lockedAt, golem.transform.position);
        if (AttackIndex == 5) golem.AnimEvent_SpawnSnowLeft(); else golem.AnimEvent_SpawnSnowRight();
        Assert.Equal(1, Snowballs);
        Until(() => Snowballs == 0, 2f);
        Assert.Equal(90f, santa.currentHealth);
        Host.Seconds(0.8f);
        Assert.NotEqual(lockedAt, golem.transform.position); // chases again after snowLockTime

        // Into meleeRange: a melee attack (index 1-4) whose hit event damages Santa by meleeDamage.
        Until(() => Attacks > 1 && AttackIndex <= 4, 15f);
        Assert.True(FlatDistance(golem.transform, santa.transform) <= golem.meleeRange);
        float before = santa.currentHealth;
        golem.AnimEvent_MeleeHitRight();
        Assert.Equal(before - 12f, santa.currentHealth);
    }

    [Fact]
    public void GolemLosesLimbsAtThresholdsAndKeepsAwayDisarmed()
    {
        GolemScene(new Vector3(0f, 0f, 5f));
        golem.TakeDamage(19f);
        Host.Seconds(1f);
        Assert.Equal(1f, Scale(0), 3);
        golem.TakeDamage(1f); // 80 %: the first hand
        Host.Seconds(1f);
        Assert.True(Scale(0) < 0.001f);
        Assert.Equal(1f, Scale(1), 3);

        // 60 %: the second hand; with no hands it backs away from Santa, facing her.
        santa.transform.position = golem.transform.position + new Vector3(0f, 0f, 5f);
        int attacks = Attacks;
        golem.TakeDamage(20f);
        Host.Seconds(2f);
        Assert.True(Scale(1) < 0.001f);
        Assert.Equal(1f, Scale(2), 3);
        Assert.InRange(FlatDistance(golem.transform, santa.transform), 9f, 9.5f);
        Assert.True(golem.transform.forward.z > 0.99f);
        Assert.Equal(attacks, Attacks);

        // 40 % and 20 %: the legs; with none it stands still.
        golem.TakeDamage(20f);
        golem.TakeDamage(20f);
        float lastHit = Time.time;
        Vector3 at = golem.transform.position;
        Host.Seconds(1f);
        Assert.True(Scale(2) < 0.001f && Scale(3) < 0.001f);
        Assert.Equal(at, golem.transform.position);

        // disarmedRecoverDelay after the last hit (each hit while disarmed restarts the wait) it
        // gets every limb back.
        Until(() => Host.TriggerCount(golemAnim, "Revive") == 1);
        Assert.InRange(Time.time - lastHit, golem.disarmedRecoverDelay, golem.disarmedRecoverDelay + 0.05f);
        // The hand was lost during an attack lock and each later hit entered the mode again; the
        // agent turns the golem again after.
        Assert.True(golem.GetComponent<NavMeshAgent>().updateRotation);
        Host.Seconds(1f);
        for (int i = 0; i < 4; i++) Assert.Equal(1f, Scale(i), 3);
    }

    [Fact]
    public void GolemIsDownedRevivedHeldOffAndKilledWhenHitDowned()
    {
        GolemScene(new Vector3(0f, 0f, 2f));
        golem.TakeDamage(100f);
        Assert.Equal(1, Host.TriggerCount(golemAnim, "Die"));
        Vector3 at = golem.transform.position;
        Host.Seconds(golem.reviveDelay - 0.1f);
        Assert.Equal(at, golem.transform.position);
        Assert.Equal(0, Host.TriggerCount(golemAnim, "Revive"));
        Assert.Equal(0, Attacks);

        // Revived after reviveDelay; Santa is in meleeRange but it holds off noAttackAfterReviveTime.
        float revivedIn = Until(() => Host.TriggerCount(golemAnim, "Revive") == 1);
        Assert.True(revivedIn < 0.15f);
        float attackIn = Until(() => Attacks == 1);
        Assert.InRange(attackIn, golem.noAttackAfterReviveTime - 0.05f, golem.noAttackAfterReviveTime + 0.05f);
        Assert.InRange(AttackIndex, 1, 4);
        for (int i = 0; i < 4; i++) Assert.Equal(1f, Scale(i), 3);

        // Revived at half health: 9 damage leaves 41 % (both hands lost, legs kept), 2 more 39 %.
        golem.TakeDamage(9f);
        Host.Seconds(1f);
        Assert.True(Scale(0) < 0.001f && Scale(1) < 0.001f);
        Assert.Equal(1f, Scale(2), 3);
        golem.TakeDamage(2f);
        Host.Seconds(1f);
        Assert.True(Scale(2) < 0.001f);

        // Downed again; a hit while downed kills: the agent is off and there is no revive.
        golem.TakeDamage(39f);
        Assert.Equal(2, Host.TriggerCount(golemAnim, "Die"));
        golem.TakeDamage(1f);
        Assert.Equal(3, Host.TriggerCount(golemAnim, "Die"));
        Assert.False(golem.GetComponent<NavMeshAgent>().enabled);
        Host.Seconds(golem.reviveDelay + 1f);
        Assert.Equal(1, Host.TriggerCount(golemAnim, "Revive"));
    }

    [Fact]
    public void GolemAttackEventsNeedTheHandAndAStandingGolem()
    {
        GolemScene(new Vector3(0f, 0f, 2f));
        // The default all-layers mask and a second collider on Santa: a swing or a snowball
        // damages her once and never the golem itself.
        golem.playerMask = ~0;
        santa.gameObject.AddComponent<SphereCollider>().center = Vector3.up;
        golem.TakeDamage(20f); // the left hand is lost
        golem.AnimEvent_MeleeHitLeft();
        golem.AnimEvent_SpawnSnowLeft();
        Assert.Equal(100f, santa.currentHealth);
        Assert.Equal(0, Snowballs);
        golem.AnimEvent_MeleeHitRight();
        Assert.Equal(88f, santa.currentHealth);
        golem.AnimEvent_SpawnSnowRight();
        Assert.Equal(1, Snowballs);
        Until(() => Snowballs == 0, 1f);
        Assert.Equal(78f, santa.currentHealth);
        Assert.Equal(1, Host.TriggerCount(golemAnim, "Hit"));

        // Downed (at zero health every limb is lost too): neither hand does anything.
        golem.TakeDamage(80f);
        golem.AnimEvent_MeleeHitRight();
        golem.AnimEvent_SpawnSnowRight();
        Assert.Equal(78f, santa.currentHealth);
        Assert.Equal(0, Snowballs);
    }

    [Fact]
    public void GolemLimpsOnOneLegAndLeavesAnAttackLockWhenDisarmedOrDowned()
    {
        GolemScene(new Vector3(0f, 0f, 17f));
        var agent = golem.GetComponent<NavMeshAgent>();
        golemAnim.applyRootMotion = true;
        // A second left leg bone with its own default scale.
        var leg2 = new GameObject("LeftLegBone2").transform;
        leg2.SetParent(golem.transform);
        golem.partsScaler.bones.Add(new GolemPartsScaler.PartBone { part = SantaPartType.LeftLeg, bone = leg2, defaultScale = Vector3.one * 2f });

        // One leg lost (at 95 % here): it chases Santa at the limping speed, not at runSpeed.
        golem.loseLeg1At = 0.95f;
        golem.TakeDamage(5f);
        Host.Seconds(1f);
        Assert.InRange(golem.transform.position.z, 1.3f, 1.5f);

        // The second hand is lost during a snow attack lock (agent rotation and root motion off):
        // both are on again when it recovers.
        golem.TakeDamage(15f);
        Until(() => Attacks == 1);
        golem.TakeDamage(20f);
        Until(() => Host.TriggerCount(golemAnim, "Revive") == 1);
        Assert.True(agent.updateRotation && golemAnim.applyRootMotion);

        // Without disarmed mode, lethal damage during an attack lock: the same once revived. Santa
        // stands 12 m ahead of the golem wherever its roaming while disarmed took it.
        golem.enableDisarmedMode = false;
        santa.transform.position = golem.transform.position + new Vector3(0f, 0f, 12f);
        Until(() => Attacks == 2);
        golem.TakeDamage(100f);
        Until(() => Host.TriggerCount(golemAnim, "Revive") == 2);
        Assert.True(agent.updateRotation && golemAnim.applyRootMotion);
        Host.Seconds(1f);
        Assert.Equal(2f, leg2.localScale.x, 2); // each bone back to its own default
        Assert.Equal(1f, Scale(2), 2);
    }

    // ---- Job 32: EnemyAI ----

    static EnemyAI enemy;
    static Animator enemyAnim;
    static Transform player;

    static void EnemyScene(Vector3 playerAt)
    {
        Host.Play(() =>
        {
            player = new GameObject("Player") { tag = "Player" }.transform;
            player.position = playerAt;
            enemy = new GameObject("Enemy").AddComponent<EnemyAI>();
        });
        enemyAnim = enemy.GetComponent<Animator>();
    }

    static int EnemyAttacks => Host.TriggerCount(enemyAnim, "JumpAttack") + Host.TriggerCount(enemyAnim, "Swing") + Host.TriggerCount(enemyAnim, "Punch");
    static bool EnemyParam(string name) => (bool)Host.Parameter(enemyAnim, name);

    [Fact]
    public void EnemyWandersChasesAttacksAndStopsOnDeath()
    {
        EnemyScene(new Vector3(0f, 0f, 40f));
        Host.Seconds(7f);
        float wandered = enemy.transform.position.magnitude;
        Assert.InRange(wandered, 0.01f, enemy.wanderRadius);
        Assert.Equal(0, EnemyAttacks);

        // Within chaseRange: runs at moveSpeed toward the player.
        player.position = enemy.transform.position + new Vector3(0f, 0f, 12f);
        Host.Seconds(1f);
        Assert.InRange(FlatDistance(enemy.transform, player), 8.4f, 8.6f);
        Assert.True(EnemyParam("isMoving"));
        Assert.Equal(1f, (float)Host.Parameter(enemyAnim, "Speed"), 2);

        // Within attackRange: stops, faces the player and plays one of the three attacks.
        Until(() => EnemyAttacks == 1, 3f);
        Assert.True(FlatDistance(enemy.transform, player) <= enemy.attackRange);
        Assert.True(EnemyParam("isAttacking"));
        Assert.False(EnemyParam("isMoving"));
        Assert.True(enemy.transform.forward.z > 0.999f);

        // OnDeath: no more attacks and no more chasing.
        Host.Seconds(0.5f);
        enemy.OnDeath();
        Vector3 at = enemy.transform.position;
        Host.Seconds(4f);
        player.position = at + new Vector3(5f, 0f, 0f);
        Host.Seconds(2f);
        Assert.Equal(1, EnemyAttacks);
        Assert.Equal(at, enemy.transform.position);
        Assert.False(enemy.GetComponent<NavMeshAgent>().enabled);
    }

    [Fact]
    public void EnemyAttackResetsAfterOneAndAHalfSecondsAndWaitsOutTheCooldown()
    {
        EnemyScene(new Vector3(0f, 0f, 1.5f));
        // The cooldown counts from time 0, so the first attack comes after attackCooldown.
        Until(() => EnemyAttacks == 1, 3f);
        Assert.InRange(Time.time, 2f, 2.05f);

        // While it attacks it holds position even though the player stepped out of attackRange.
        player.position = new Vector3(0f, 0f, 6f);
        float resetIn = Until(() => !EnemyParam("isAttacking"), 2f);
        Assert.InRange(resetIn, 1.45f, 1.55f);
        Assert.Equal(Vector3.zero, enemy.transform.position);
        Host.Step();
        Assert.True(enemy.transform.position.z > 0f); // chasing again

        // Back in range right away: the next attack still waits for attackCooldown since the last.
        player.position = enemy.transform.position + new Vector3(0f, 0f, 1.5f);
        Host.Step();
        Assert.Equal(1, EnemyAttacks);
        Until(() => EnemyAttacks == 2, 2f);
        Assert.InRange(Time.time, 4f, 4.05f);

        // The player runs beyond chaseRange during the attack: the stopped enemy wanders again.
        Vector3 at = enemy.transform.position;
        player.position = new Vector3(0f, 0f, 60f);
        Host.Seconds(3f);
        Assert.NotEqual(at, enemy.transform.position);
    }
}
