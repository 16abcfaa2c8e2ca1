/*
 * Drives a NavMesh enemy as a state machine that roams, chases, melees and throws snowballs. Each
 * Update runs the handler for the current State, and in the free states it picks roaming, chasing,
 * melee or a throw from the distance to the player. Damage through TakeDamage lowers health and,
 * at set health fractions, strips hands and then legs. Losing legs slows or stops the agent, and
 * losing both hands switches to a Disarmed mode that backs away from the player until a timed
 * recovery. At zero health the golem lies Downed and later revives, unless a hit while downed
 * kills it for good. Attacks freeze the agent while the Animator plays an indexed clip, whose
 * animation events call the public AnimEvent methods to deal melee damage or spawn snowballs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Awake fetches the NavMeshAgent and several paths use it without a null check; this attribute
/// adds one whenever the component is attached.
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
public class GolemEnemyAI : MonoBehaviour, IDamageable
{
    /// <summary>
    /// Roam and Chase are free states that are re-chosen every frame from distance. AttackLocked,
    /// Disarmed and Downed each own Update until their timer ends. Dead is final.
    /// </summary>
    public enum State { Roam, Chase, AttackLocked, Disarmed, Downed, Dead }

    [Header("References")]
    public Transform player;
    public Animator animator;
    public GolemPartsScaler partsScaler;

    [Header("Detection / Ranges")]
    public float detectDistance = 18f;
    public float meleeRange = 2.4f;
    public float snowRange = 9f;

    [Header("Roam")]
    public float roamRadius = 8f;
    public float roamWaitMin = 0.8f;
    public float roamWaitMax = 2f;

    [Header("Movement Speeds")]
    public float walkSpeed = 2.2f;
    public float runSpeed = 4.2f;
    public float runWhenDistanceGreaterThan = 10f;

    [Header("Attack Cooldowns")]
    public float meleeCooldown = 1.2f;
    public float snowCooldown = 2.2f;

    [Header("Attack Lock (Stops Movement During Anim)")]
    public float meleeLockTime = 0.75f;
    public float snowLockTime = 1.25f;
    public bool disableRootMotionDuringMelee = false;
    public bool disableRootMotionDuringSnow = true;
    public bool disableAgentRotationDuringAttack = true;

    [Header("Melee Damage (Animation Events)")]
    public Transform leftMeleeHitPoint;
    public Transform rightMeleeHitPoint;
    public float meleeHitRadius = 1.1f;
    public float meleeDamage = 12f;
    /// <summary>
    /// ~0 sets every bit, so by default melee overlaps test all layers; DoMeleeHit still skips the
    /// golem itself.
    /// </summary>
    public LayerMask playerMask = ~0;

    [Header("Snow Attack (Animation Events)")]
    public Transform leftHandSocket;
    public Transform rightHandSocket;
    public GameObject snowballPrefab;
    public float snowballDamage = 10f;

    [Header("Health")]
    public float maxHealth = 100f;
    public float reviveDelay = 6f;
    /// <summary>
    /// Revive sets health to exactly this share of maxHealth, while recovery from Disarmed uses it
    /// only as a floor.
    /// </summary>
    [Range(0.1f, 1f)] public float reviveHealthPercent = 0.5f;

    [Header("Limb Loss Thresholds (health %)")]
    [Range(0f, 1f)] public float loseHand1At = 0.80f;
    [Range(0f, 1f)] public float loseHand2At = 0.60f;
    [Range(0f, 1f)] public float loseLeg1At  = 0.40f;
    [Range(0f, 1f)] public float loseLeg2At  = 0.20f;

    [Header("Finish Rule")]
    public bool damageKillsWhileDowned = true;

    [Header("Disarmed (No Hands) Behavior")]
    public bool enableDisarmedMode = true;
    public float disarmedRecoverDelay = 6f;
    public float disarmedKeepDistance = 10f;
    public float disarmedFleeSampleRadius = 6f;
    public bool disarmedWalkOnly = true;
    public float disarmedFaceSpeed = 20f;
    /// <summary>
    /// Window after either kind of revive during which Update only chases, even inside melee or
    /// snow range.
    /// </summary>
    public float noAttackAfterReviveTime = 0.9f;

    [Header("Animator Parameters")]
    public string speedParam = "Speed";
    public string attackTrigger = "Attack";
    public string attackIndexParam = "AttackIndex";
    public string hitTrigger = "Hit";
    public string hitIndexParam = "HitIndex";
    public string dieTrigger = "Die";
    public string reviveTrigger = "Revive";

    [Header("SFX")]
    public AudioSource audioSource;
    public AudioClip[] hitClips;
    public AudioClip[] meleeClips;
    public AudioClip[] dieClips;
    public AudioClip[] reviveClips;
    public AudioClip[] snowClips;
    [Range(0f, 1f)] public float sfxVolume = 1f;
    public Vector2 sfxPitchRange = new Vector2(0.95f, 1.05f);

    [Header("VFX")]
    public Transform vfxPoint;
    public GameObject hitVfxPrefab;
    public GameObject meleeVfxPrefab;
    public GameObject dieVfxPrefab;
    public GameObject reviveVfxPrefab;
    public GameObject snowVfxPrefab;
    public float vfxLife = 2f;

    // Clip indices expected in Animator:
    private const int ATK_MELEE_1 = 1;
    private const int ATK_MELEE_2 = 2;
    private const int ATK_MELEE_3 = 3;
    private const int ATK_MELEE_4 = 4;
    private const int ATK_SNOW_L = 5;
    private const int ATK_SNOW_R = 6;

    private NavMeshAgent agent;

    private State state = State.Roam;
    /// <summary>
    /// Kept within 0..maxHealth by TakeDamage; only the two revive paths raise it.
    /// </summary>
    private float hp;

    /// <summary>
    /// Absolute Time.time stamps: an attack may start once Time.time reaches one, and each is
    /// pushed forward only when its attack actually begins.
    /// </summary>
    private float nextMeleeTime;
    private float nextSnowTime;

    /// <summary>
    /// Counts down only while there is no roam target or the current one has been reached. Because
    /// it starts at zero, the first target is picked on the first roaming frame. Normal and
    /// disarmed roaming share it, along with roamTarget and hasRoamTarget.
    /// </summary>
    private float roamTimer;
    private Vector3 spawnPos;
    private Vector3 roamTarget;
    private bool hasRoamTarget;

    /// <summary>
    /// UpdateLimbStages sets these one at a time, and only the two revive paths clear them, all
    /// together. Legs decide agent speed, while hands decide which attacks and which
    /// animation-event hits are allowed.
    /// </summary>
    private bool lostLeftHand;
    private bool lostRightHand;
    private bool lostLeftLeg;
    private bool lostRightLeg;

    private float reviveAt;

    // Attack lock internals
    private float attackLockUntil;
    private bool savedApplyRootMotion;
    private bool savedUpdateRotation_Attack;
    private bool rootMotionChanged;

    // Disarmed internals
    private float disarmedRecoverAt;
    private float noAttackUntil; // prevents instant snipe after revive
    private bool savedUpdateRotation_Disarmed;
    /// <summary>
    /// True while agent.updateRotation is held off for disarmed mode. It stops a repeated
    /// EnterDisarmedIfNeeded from saving the already-forced false as the value to restore.
    /// </summary>
    private bool disarmedRotationOverride;

    /// <summary>
    /// Captures spawnPos as the centre of roaming and the fallback goal for fleeing. It also shows
    /// every body part, so the model starts whole.
    /// </summary>
    void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        spawnPos = transform.position;
        hp = maxHealth;

        if (partsScaler == null)
            partsScaler = GetComponent<GolemPartsScaler>();

        if (partsScaler != null)
            partsScaler.RestoreAll();

        if (audioSource == null) audioSource = GetComponent<AudioSource>();
        if (audioSource == null) audioSource = gameObject.AddComponent<AudioSource>();

        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1f; // 3D sound
    }

    /// <summary>
    /// Each frame runs exactly one branch: the exclusive states return after their own handler, and
    /// only the free states reach the distance checks. With the defaults, a player 5 m away is
    /// beyond meleeRange 2.4 but inside snowRange 9, so TrySnow runs; at 12 m the golem chases and
    /// at 20 m it roams. While player is unassigned nothing advances, including the Downed revive
    /// timer.
    /// </summary>
    void Update()
    {
        if (player == null) return;
        if (state == State.Dead) return;

        if (state == State.Downed)
        {
            UpdateDowned();
            UpdateAnimatorSpeed(0f);
            return;
        }

        if (state == State.AttackLocked)
        {
            UpdateAttackLocked();
            return;
        }

        if (state == State.Disarmed)
        {
            UpdateDisarmed();
            UpdateAnimatorSpeed(agent != null ? agent.velocity.magnitude : 0f);
            return;
        }

        float dist = Vector3.Distance(transform.position, player.position);

        if (dist <= detectDistance)
        {
            // Right after a revive the golem may close in but not attack.
            if (Time.time < noAttackUntil)
            {
                Chase(dist);
            }
            else if (dist <= meleeRange)
            {
                TryMelee(dist);
            }
            else if (dist <= snowRange)
            {
                TrySnow(dist);
            }
            else
            {
                Chase(dist);
            }
        }
        else
        {
            Roam();
        }

        UpdateAnimatorSpeed(agent.velocity.magnitude);
    }

    // ---------------- movement states ----------------

    void Roam()
    {
        state = State.Roam;
        ApplyLegSpeed();

        if (!agent.enabled) return;

        // With no legs, ApplyLegSpeed has already set speed 0; clearing the path also drops any
        // remaining destination.
        if (lostLeftLeg && lostRightLeg)
        {
            agent.ResetPath();
            return;
        }

        if (!hasRoamTarget || Vector3.Distance(transform.position, roamTarget) < 1.0f)
        {
            roamTimer -= Time.deltaTime;
            if (roamTimer <= 0f)
            {
                roamTarget = spawnPos + Random.insideUnitSphere * roamRadius;
                roamTarget.y = spawnPos.y;
                hasRoamTarget = true;
                roamTimer = Random.Range(roamWaitMin, roamWaitMax);

                agent.isStopped = false;
                ApplyLegSpeed();
                agent.SetDestination(roamTarget);
            }
        }
    }

    /// <summary>
    /// Re-targets the player's current position every frame. ApplyLegSpeed first sets walk or limp
    /// speed, and with both legs intact the distance then overrides it. For example, at 12 m (above
    /// runWhenDistanceGreaterThan 10) speed becomes runSpeed 4.2, and at 8 m it is walkSpeed 2.2.
    /// </summary>
    void Chase(float dist)
    {
        state = State.Chase;
        ApplyLegSpeed();

        if (!agent.enabled) return;

        if (lostLeftLeg && lostRightLeg)
        {
            agent.ResetPath();
            return;
        }

        agent.isStopped = false;
        agent.SetDestination(player.position);
        if (!(lostLeftLeg ^ lostRightLeg)) // on one leg it keeps ApplyLegSpeed's limping speed
            agent.speed = dist > runWhenDistanceGreaterThan ? runSpeed : walkSpeed;
    }

    // ---------------- attacks ----------------

    void TryMelee(float dist)
    {
        if (Time.time < nextMeleeTime)
        {
            Chase(dist);
            return;
        }

        bool canLeft = !lostLeftHand;
        bool canRight = !lostRightHand;

        // No hands -> disarmed attack state instead of melee
        if (!canLeft && !canRight)
        {
            EnterDisarmedIfNeeded();
            return;
        }

        // Integer Random.Range excludes its upper bound, so the +1 makes ATK_MELEE_4 reachable,
        // giving 1..4.
        int attack = Random.Range(ATK_MELEE_1, ATK_MELEE_4 + 1);
        BeginAttackLock(attack, meleeLockTime, disableRootMotionDuringMelee);

        // The cooldown runs from the start of the attack. With the defaults a new melee may begin
        // 1.2 s later, while the lock itself lasts 0.75 s.
        nextMeleeTime = Time.time + meleeCooldown;
    }

    /// <summary>
    /// A side can throw only if its hand remains and its socket is assigned. With two usable sides
    /// each is picked with even chance; with one, that side is used.
    /// </summary>
    void TrySnow(float dist)
    {
        if (Time.time < nextSnowTime)
        {
            Chase(dist);
            return;
        }

        bool canLeft = !lostLeftHand && leftHandSocket != null;
        bool canRight = !lostRightHand && rightHandSocket != null;

        if (!canLeft && !canRight)
        {
            EnterDisarmedIfNeeded();
            return;
        }

        int attack;
        if (canLeft && canRight) attack = (Random.value < 0.5f) ? ATK_SNOW_L : ATK_SNOW_R;
        else attack = canLeft ? ATK_SNOW_L : ATK_SNOW_R;

        BeginAttackLock(attack, snowLockTime, disableRootMotionDuringSnow);

        nextSnowTime = Time.time + snowCooldown;
    }

    /// <summary>
    /// Enters AttackLocked, halts the agent, saves and disables rotation and root motion if
    /// configured, snaps to face the player, fires the Animator attack and sets the unlock time.
    /// Every way out of AttackLocked runs EndAttackLock, so the saved settings come back: the
    /// timer, EnterDowned and EnterDisarmedIfNeeded.
    /// </summary>
    void BeginAttackLock(int attackIndex, float lockTime, bool disableRootMotionNow)
    {
        state = State.AttackLocked;

        // Stop the agent so it can't slide/rotate while the anim plays.
        if (agent != null && agent.enabled)
        {
            agent.isStopped = true;
            // ResetPath drops the chase destination, and zeroing velocity stops the agent at once
            // instead of letting it decelerate.
            agent.ResetPath();
            agent.velocity = Vector3.zero;

            if (disableAgentRotationDuringAttack)
            {
                savedUpdateRotation_Attack = agent.updateRotation;
                agent.updateRotation = false;
            }
        }

        // Optional root motion prevention (helps for snowball idle).
        if (animator != null && disableRootMotionNow)
        {
            savedApplyRootMotion = animator.applyRootMotion;
            animator.applyRootMotion = false;
            rootMotionChanged = true;
        }
        else
        {
            rootMotionChanged = false;
        }

        FacePlayerFlatInstant(); // face once so it attacks toward you smoothly
        PlayAttack(attackIndex);

        // The lock lasts at least 0.05 s; for example, meleeLockTime 0.75 started at Time.time 10
        // unlocks at 10.75.
        attackLockUntil = Time.time + Mathf.Max(0.05f, lockTime);
        UpdateAnimatorSpeed(0f);
    }

    /// <summary>
    /// Holds the agent still every frame and turns toward the player at disarmedFaceSpeed, a step
    /// of about 20 × 0.0167 ≈ 0.33 of the remaining angle per frame at 60 fps. It ends the lock
    /// once the deadline is reached.
    /// </summary>
    void UpdateAttackLocked()
    {
        // Keep standing still
        if (agent != null && agent.enabled)
        {
            agent.isStopped = true;
            agent.velocity = Vector3.zero;
        }

        // Keep facing player flat
        FacePlayerFlat(disarmedFaceSpeed); // reuse speed param, still good

        UpdateAnimatorSpeed(0f);

        if (Time.time >= attackLockUntil)
        {
            EndAttackLock();
        }
    }

    /// <summary>
    /// The restore uses the same conditions as the save in BeginAttackLock. The golem returns to
    /// Chase, and the next Update picks again between roaming, chasing and attacking from distance.
    /// </summary>
    void EndAttackLock()
    {
        // restore animator state
        if (animator != null && rootMotionChanged)
            animator.applyRootMotion = savedApplyRootMotion;

        // restore agent
        if (agent != null && agent.enabled && disableAgentRotationDuringAttack)
            agent.updateRotation = savedUpdateRotation_Attack;

        state = State.Chase;
    }

    /// <summary>
    /// Optional animation event you can call even before attack ends.
    /// Add it to the last frame of each attack clip if you want earlier unlocking.
    /// </summary>
    public void AnimEvent_AttackEnd()
    {
        // Moving the deadline to now lets the next UpdateAttackLocked call end the lock; outside
        // AttackLocked the event does nothing.
        if (state == State.AttackLocked)
            attackLockUntil = Time.time; // force unlock now
    }

    // ---------------- disarmed mode ----------------

    void EnterDisarmedIfNeeded()
    {
        if (!enableDisarmedMode) return;
        if (state == State.Downed || state == State.Dead) return;
        if (!lostLeftHand || !lostRightHand) return;

        // Ending the attack lock first restores agent rotation, so the value saved just below is
        // the pre-attack setting rather than the attack's forced false.
        if (state == State.AttackLocked) EndAttackLock();
        state = State.Disarmed;
        disarmedRecoverAt = Time.time + disarmedRecoverDelay;

        if (agent != null && agent.enabled)
        {
            agent.isStopped = false;
            agent.ResetPath();

            if (!disarmedRotationOverride) savedUpdateRotation_Disarmed = agent.updateRotation;
            agent.updateRotation = false; // we handle facing manually
            disarmedRotationOverride = true;

            // Legs can still lower this later, because UpdateLimbStages calls ApplyLegSpeed after
            // each hit.
            agent.speed = disarmedWalkOnly ? walkSpeed : runSpeed;
        }
    }

    /// <summary>
    /// Each frame the golem turns toward the player. With no legs it stands still, inside
    /// disarmedKeepDistance it flees, and otherwise it wanders around spawn. Once disarmedRecoverAt
    /// passes it recovers fully, legs or not.
    /// </summary>
    void UpdateDisarmed()
    {
        // Face player always (since no hands to attack)
        FacePlayerFlat(disarmedFaceSpeed);

        if (lostLeftLeg && lostRightLeg)
        {
            if (agent != null)
            {
                agent.isStopped = true;
                agent.ResetPath();
            }
        }
        else
        {
            float dist = Vector3.Distance(transform.position, player.position);

            if (dist < disarmedKeepDistance)
            {
                // The flee goal lies a full disarmedKeepDistance beyond the golem, directly away
                // from the player: with the player 4 m away and the default 10, the goal is 14 m
                // from the player. If both stand on the same spot, forward is used so Normalize
                // has a direction.
                Vector3 away = (transform.position - player.position);
                away.y = 0f;
                if (away.sqrMagnitude < 0.0001f) away = transform.forward;
                away.Normalize();

                Vector3 candidate = transform.position + away * disarmedKeepDistance;

                // SamplePosition snaps the goal to the nearest NavMesh point within
                // disarmedFleeSampleRadius. If none is found, the golem walks back toward spawnPos
                // instead.
                if (NavMesh.SamplePosition(candidate, out NavMeshHit hit, disarmedFleeSampleRadius, NavMesh.AllAreas))
                {
                    agent.isStopped = false;
                    agent.speed = disarmedWalkOnly ? walkSpeed : runSpeed;
                    agent.SetDestination(hit.position);
                }
                else
                {
                    agent.isStopped = false;
                    agent.speed = walkSpeed;
                    agent.SetDestination(spawnPos);
                }
            }
            else
            {
                RoamDisarmedWalk();
            }
        }

        // Auto-recover after X seconds
        if (Time.time >= disarmedRecoverAt)
        {
            // Gets hands back -> full revive
            FullReviveFromDisarmed();
        }
    }

    /// <summary>
    /// Follows the same wander pattern as Roam and shares its target and timer, but always at
    /// walkSpeed and without leg checks. UpdateDisarmed handles the no-legs case before calling it.
    /// </summary>
    void RoamDisarmedWalk()
    {
        if (!agent.enabled) return;

        if (!hasRoamTarget || Vector3.Distance(transform.position, roamTarget) < 1.0f)
        {
            roamTimer -= Time.deltaTime;
            if (roamTimer <= 0f)
            {
                roamTarget = spawnPos + Random.insideUnitSphere * roamRadius;
                roamTarget.y = spawnPos.y;
                hasRoamTarget = true;
                roamTimer = Random.Range(roamWaitMin, roamWaitMax);

                agent.isStopped = false;
                agent.speed = walkSpeed;
                agent.SetDestination(roamTarget);
            }
        }
    }

    /// <summary>
    /// Health can only rise here: with the defaults, hp 35 becomes 50 (100 × 0.5), while hp 55
    /// stays 55. It then restores parts and agent rotation, plays revive feedback and blocks
    /// attacks for noAttackAfterReviveTime.
    /// </summary>
    void FullReviveFromDisarmed()
    {
        // Restore health to (at least) revive percentage
        hp = Mathf.Max(hp, maxHealth * reviveHealthPercent);

        // Legs come back too, although only the hands triggered disarmed mode.
        lostLeftHand = lostRightHand = lostLeftLeg = lostRightLeg = false;

        if (partsScaler != null)
            partsScaler.RestoreAll();

        // Put rotation back to what it was (so normal AI goes normal)
        if (agent != null && agent.enabled && disarmedRotationOverride)
        {
            agent.updateRotation = savedUpdateRotation_Disarmed;
            disarmedRotationOverride = false;
        }

        PlaySfx(reviveClips);
        SpawnVfx(reviveVfxPrefab, vfxPoint ? vfxPoint.position : transform.position + Vector3.up * 1.2f);

        if (animator != null && !string.IsNullOrEmpty(reviveTrigger))
            animator.SetTrigger(reviveTrigger);

        // Delay attacks for a moment after revive
        noAttackUntil = Time.time + noAttackAfterReviveTime;

        state = State.Roam;

        if (agent != null && agent.enabled)
        {
            agent.isStopped = false;
            agent.speed = walkSpeed;
        }
    }

    // ---------------- animator + facing ----------------

    void UpdateAnimatorSpeed(float velocityMag)
    {
        if (animator == null || string.IsNullOrEmpty(speedParam)) return;

        float normalized = 0f;
        if (velocityMag > 0.05f)
        {
            float denom = Mathf.Max(0.01f, runSpeed);
            normalized = Mathf.Clamp01(velocityMag / denom);
        }

        animator.SetFloat(speedParam, normalized, 0.10f, Time.deltaTime);
    }

    /// <summary>
    /// The index is set before the trigger, so transitions that read AttackIndex when Attack fires
    /// see the new value. An empty parameter name skips that step.
    /// </summary>
    void PlayAttack(int attackIndex)
    {
        if (animator == null) return;

        if (!string.IsNullOrEmpty(attackIndexParam))
            animator.SetInteger(attackIndexParam, attackIndex);

        if (!string.IsNullOrEmpty(attackTrigger))
            animator.SetTrigger(attackTrigger);
    }

    void PlayHitReaction()
    {
        if (animator == null) return;

        // Integer Random.Range(1, 5) yields 1..4, so the Animator needs four hit variants keyed by
        // HitIndex.
        int hit = Random.Range(1, 5);
        if (!string.IsNullOrEmpty(hitIndexParam))
            animator.SetInteger(hitIndexParam, hit);

        if (!string.IsNullOrEmpty(hitTrigger))
            animator.SetTrigger(hitTrigger);
    }

    /// <summary>
    /// Turns only about the vertical axis by flattening y, and skips a near-zero direction, where
    /// LookRotation has no defined facing. Slerp by deltaTime × speed covers that fraction of the
    /// remaining angle each frame and reaches the target once the product is 1 or more.
    /// </summary>
    void FacePlayerFlat(float speed)
    {
        if (player == null) return;

        Vector3 to = player.position - transform.position;
        to.y = 0f;
        if (to.sqrMagnitude < 0.0001f) return;

        Quaternion targetRot = Quaternion.LookRotation(to);
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime * speed);
    }

    // ---------------- damage + limbs ----------------

    public void TakeDamage(float amount)
    {
        if (state == State.Dead) return;

        if (state == State.Downed)
        {
            if (damageKillsWhileDowned)
                DiePermanent();
            return;
        }

        hp -= amount;
        hp = Mathf.Clamp(hp, 0f, maxHealth);

        PlaySfx(hitClips);
        SpawnVfx(hitVfxPrefab, vfxPoint ? vfxPoint.position : transform.position + Vector3.up * 1.2f);
        PlayHitReaction();

        UpdateLimbStages();

        // If hands get lost from damage, go disarmed automatically too
        if (lostLeftHand && lostRightHand)
            EnterDisarmedIfNeeded();

        if (hp <= 0f)
        {
            EnterDowned();
        }
    }

    void UpdateLimbStages()
    {
        // Thresholds are checked independently, so one large hit can remove several parts:
        // dropping from 100 to 35 loses both hands and the left leg at once. The Max floor guards
        // against a zero maxHealth.
        float pct = hp / Mathf.Max(0.01f, maxHealth);

        if (!lostLeftHand && pct <= loseHand1At)
        {
            lostLeftHand = true;
            if (partsScaler != null) partsScaler.SetPartVisible(SantaPartType.LeftHand, false);
        }

        if (!lostRightHand && pct <= loseHand2At)
        {
            lostRightHand = true;
            if (partsScaler != null) partsScaler.SetPartVisible(SantaPartType.RightHand, false);
        }

        if (!lostLeftLeg && pct <= loseLeg1At)
        {
            lostLeftLeg = true;
            if (partsScaler != null) partsScaler.SetPartVisible(SantaPartType.LeftLeg, false);
        }

        if (!lostRightLeg && pct <= loseLeg2At)
        {
            lostRightLeg = true;
            if (partsScaler != null) partsScaler.SetPartVisible(SantaPartType.RightLeg, false);
        }

        // Refreshing speed here makes a lost leg slow the agent at once, even mid-attack or while
        // disarmed.
        ApplyLegSpeed();
    }

    /// <summary>
    /// Both legs lost gives speed 0, one leg lost gives a limp at 65% of walkSpeed (2.2 → 1.43),
    /// and none lost gives walkSpeed. Chase may then raise this to runSpeed when both legs are
    /// intact.
    /// </summary>
    void ApplyLegSpeed()
    {
        if (agent == null) return;

        if (lostLeftLeg && lostRightLeg)
        {
            agent.speed = 0f;
            return;
        }

        if (lostLeftLeg ^ lostRightLeg)
            agent.speed = walkSpeed * 0.65f;
        else
            agent.speed = walkSpeed;
    }

    /// <summary>
    /// Stops the agent, plays death feedback and the Die trigger, and schedules the revive for now
    /// + reviveDelay. The agent stays enabled and its rotation setting is left alone; Revive
    /// restores any disarmed override.
    /// </summary>
    void EnterDowned()
    {
        if (state == State.AttackLocked) EndAttackLock();
        state = State.Downed;

        if (agent != null)
        {
            agent.isStopped = true;
            agent.ResetPath();
        }

        PlaySfx(dieClips);
        SpawnVfx(dieVfxPrefab, vfxPoint ? vfxPoint.position : transform.position + Vector3.up * 1.2f);

        if (animator != null && !string.IsNullOrEmpty(dieTrigger))
            animator.SetTrigger(dieTrigger);

        reviveAt = Time.time + reviveDelay;
    }

    /// <summary>
    /// Called every frame while Downed; it revives once reviveDelay has passed.
    /// </summary>
    void UpdateDowned()
    {
        if (Time.time < reviveAt) return;
        Revive();
    }

    void Revive()
    {
        // Health is set to exactly this share, 50 with the defaults, because the golem arrives
        // here from zero.
        hp = maxHealth * reviveHealthPercent;

        lostLeftHand = lostRightHand = lostLeftLeg = lostRightLeg = false;

        if (partsScaler != null)
            partsScaler.RestoreAll();

        // restore rotation if we were disarmed
        if (agent != null && agent.enabled && disarmedRotationOverride)
        {
            agent.updateRotation = savedUpdateRotation_Disarmed;
            disarmedRotationOverride = false;
        }

        state = State.Roam;

        PlaySfx(reviveClips);
        SpawnVfx(reviveVfxPrefab, vfxPoint ? vfxPoint.position : transform.position + Vector3.up * 1.2f);

        if (animator != null && !string.IsNullOrEmpty(reviveTrigger))
            animator.SetTrigger(reviveTrigger);

        noAttackUntil = Time.time + noAttackAfterReviveTime;

        if (agent != null)
            agent.isStopped = false;
    }

    /// <summary>
    /// Final state. Update, TakeDamage and the melee and snowball hooks all stop at Dead, and
    /// disabling the agent removes it from navigation. Other path calls check agent.enabled first.
    /// </summary>
    void DiePermanent()
    {
        state = State.Dead;

        if (agent != null)
        {
            agent.isStopped = true;
            agent.ResetPath();
            agent.enabled = false;
        }

        PlaySfx(dieClips);
        SpawnVfx(dieVfxPrefab, vfxPoint ? vfxPoint.position : transform.position + Vector3.up * 1.2f);

        if (animator != null && !string.IsNullOrEmpty(dieTrigger))
            animator.SetTrigger(dieTrigger);
    }

    // ======== Animation Event hooks (Melee) ========

    public void AnimEvent_MeleeHitLeft() => DoMeleeHit(true);
    public void AnimEvent_MeleeHitRight() => DoMeleeHit(false);

    /// <summary>
    /// Runs from animation events, so it checks the live state: there is no hit while Dead, Downed
    /// or Disarmed, or from a hand already lost. The overlap ignores trigger colliders and uses
    /// playerMask, and each collider's IDamageable is looked up on it or its parents.
    /// </summary>
    void DoMeleeHit(bool left)
    {
        if (state == State.Dead || state == State.Downed || state == State.Disarmed) return;
        if (left && lostLeftHand) return;
        if (!left && lostRightHand) return;

        Transform hitPoint = left ? leftMeleeHitPoint : rightMeleeHitPoint;
        if (hitPoint == null) return;

        PlaySfx(meleeClips);
        SpawnVfx(meleeVfxPrefab, hitPoint.position);

        Collider[] hits = Physics.OverlapSphere(hitPoint.position, meleeHitRadius, playerMask, QueryTriggerInteraction.Ignore);
        var damaged = new HashSet<IDamageable> { this }; // never itself, each target once
        foreach (var c in hits)
        {
            var dmg = c.GetComponentInParent<IDamageable>();
            if (dmg != null && damaged.Add(dmg)) dmg.TakeDamage(meleeDamage);
        }
    }

    // ======== Animation Event hooks (Snow) ========

    public void AnimEvent_SpawnSnowLeft() => SpawnSnowball(true);
    public void AnimEvent_SpawnSnowRight() => SpawnSnowball(false);

    /// <summary>
    /// Spawns the projectile 0.35 m ahead of and 0.15 m above the hand socket, using the socket's
    /// rotation. Collisions between every golem collider and every snowball collider are then
    /// ignored, so the throw cannot strike the thrower. The local spawnPos hides the roaming-origin
    /// field of the same name.
    /// </summary>
    void SpawnSnowball(bool left)
    {
        if (state == State.Dead || state == State.Downed || state == State.Disarmed) return;
        if (snowballPrefab == null || player == null) return;

        Transform socket = left ? leftHandSocket : rightHandSocket;
        if (socket == null) return;

        if (left && lostLeftHand) return;
        if (!left && lostRightHand) return;

        PlaySfx(snowClips);
        SpawnVfx(snowVfxPrefab, socket.position);

        Vector3 spawnPos = socket.position + socket.forward * 0.35f + Vector3.up * 0.15f;
        GameObject sb = Instantiate(snowballPrefab, spawnPos, socket.rotation);

        // Ignore collision with self
        Collider[] mine = GetComponentsInChildren<Collider>();
        Collider[] theirs = sb.GetComponentsInChildren<Collider>();
        for (int i = 0; i < mine.Length; i++)
            for (int j = 0; j < theirs.Length; j++)
                if (mine[i] != null && theirs[j] != null)
                    Physics.IgnoreCollision(mine[i], theirs[j], true);

        // Init receives the player, snowballDamage and playerMask; a prefab without GolemSnowball
        // is spawned without them.
        GolemSnowball script = sb.GetComponent<GolemSnowball>();
        if (script != null)
        {
            script.Init(player, snowballDamage, playerMask);
        }
    }

    // ---------------- helpers ----------------

    void PlaySfx(AudioClip[] clips)
    {
        if (audioSource == null) return;
        if (clips == null || clips.Length == 0) return;

        AudioClip clip = clips[Random.Range(0, clips.Length)];
        if (clip == null) return;

        audioSource.pitch = Random.Range(sfxPitchRange.x, sfxPitchRange.y);
        audioSource.PlayOneShot(clip, sfxVolume);
    }

    /// <summary>
    /// Each effect instance is destroyed after vfxLife seconds, and never sooner than 0.1 s.
    /// </summary>
    void SpawnVfx(GameObject prefab, Vector3 pos)
    {
        if (prefab == null) return;
        GameObject go = Instantiate(prefab, pos, Quaternion.identity);
        Destroy(go, Mathf.Max(0.1f, vfxLife));
    }

    /// <summary>
    /// Snaps the golem's yaw to face the player with no blending, once at the start of an attack;
    /// UpdateAttackLocked then keeps tracking with FacePlayerFlat.
    /// </summary>
    void FacePlayerFlatInstant()
    {
        if (player == null) return;

        Vector3 to = player.position - transform.position;
        to.y = 0f;
        if (to.sqrMagnitude < 0.0001f) return;

        transform.rotation = Quaternion.LookRotation(to);
    }

}
