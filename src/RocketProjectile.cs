/*
 * Flies a rocket from its spawn point to a target set by Init. The path is a straight line, lifted
 * by an arc curve and shaken by a Perlin-noise wobble. The rocket explodes when a raycast over
 * each frame's step hits something, when it arrives, or after maxLifetime. Explode runs at most
 * once. It spawns VFX and a detached sound, damages IDamageable components in a sphere and pushes
 * rigidbodies. It then fires the completion callback and destroys the rocket. Init has to run
 * before Start, because Start derives the flight duration from targetPos.
 */
using UnityEngine;

public class RocketProjectile : MonoBehaviour
{
    public float speed = 25f;
    public float maxLifetime = 12f;

    [Header("Flight")]
    [Tooltip("If 0, duration is computed from distance / speed.")]
    public float flightDuration = 0f;

    [Header("Arc (Up then Down)")]
    public float arcHeight = 10f;
    public AnimationCurve arcCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f), new Keyframe(1f, 0f));
    public float arcHeightPerMeter = 0.08f;

    [Header("Wobble / Fluctuation")]
    public float wobbleAmplitude = 0.6f;
    public float wobbleFrequency = 1.6f;
    public float wobbleEndFade = 0.25f;

    [Header("Rotation Feel")]
    public float turnSharpness = 16f;
    public float rollWobbleDegrees = 18f;
    public float rollFrequency = 2.3f;

    [Header("Collision / Damage")]
    [Tooltip("What the rocket can collide with (ground, walls, enemies).")]
    public LayerMask collisionMask = ~0;

    [Tooltip("Who receives explosion damage (enemies, destructibles).")]
    public LayerMask damageMask = ~0;

    public float explodeRadius = 5f;
    public float damage = 50f;
    public float explosionForce = 12f;
    public float upwardsModifier = 0.5f;

    [Header("Damage Robustness (IMPORTANT)")]
    [Tooltip("If ON, explosion checks ALL layers, then filters by IDamageable (recommended while debugging).")]
    public bool ignoreDamageMask = true;

    [Tooltip("If enemy colliders are triggers, set this ON.")]
    public bool includeTriggerColliders = true;

    [Tooltip("Log what the explosion found and who was damaged.")]
    public bool debugDamage = true;

    [Header("Explosion VFX")]
    public GameObject explosionPrefab;
    public float explosionLife = 2f;

    [Header("Optional Trail VFX")]
    public GameObject trailPrefab;
    public bool destroyTrailWithRocket = true;
    public float trailLifeAfterExplode = 1.5f;

    [Header("SFX")]
    public AudioSource audioSource;
    public AudioClip launchClip;
    public AudioClip flightLoopClip;
    public AudioClip explosionClip;
    [Range(0f, 1f)] public float sfxVolume = 1f;
    public Vector2 pitchRange = new Vector2(0.95f, 1.05f);

    [Header("Explosion SFX Radius")]
    public float explosionSfxMinDistance = 4f;
    public float explosionSfxMaxDistance = 25f;

    /// <summary>
    /// The straight line the flight interpolates along: startPos is captured in Start and targetPos
    /// comes from Init.
    /// </summary>
    private Vector3 startPos, targetPos;
    private bool hasTarget = false;
    private System.Action onFinished;
    private bool finished = false;

    /// <summary>
    /// t is normalized flight progress that grows by deltaTime/duration each frame, and duration is
    /// in seconds.
    /// </summary>
    private float t, duration;
    private Quaternion heading; // the rotation without the roll wobble
    /// <summary>
    /// Separate random rows into the Perlin noise so the X and Z wobble differ from each other and
    /// from rocket to rocket.
    /// </summary>
    private float seedA, seedB;
    private GameObject trailInstance;

    /// <summary>
    /// Call this right after instantiating, before Start runs. hasTarget is what lets Update move
    /// the rocket.
    /// </summary>
    public void Init(Vector3 target, float dmg, LayerMask dmgMask, System.Action onFinishedCallback)
    {
        targetPos = target;
        damage = dmg;
        damageMask = dmgMask;
        onFinished = onFinishedCallback;
        hasTarget = true;
    }

    void Start()
    {
        startPos = transform.position;
        heading = transform.rotation;

        seedA = Random.Range(0f, 1000f);
        seedB = Random.Range(0f, 1000f);

        float dist = Vector3.Distance(startPos, targetPos);
        // Example: a 50 m trip at speed 25 takes 2 s. The duration is never below 0.25 s, and
        // speed is floored at 0.01 so it never divides by zero.
        duration = (flightDuration > 0f) ? flightDuration : Mathf.Max(0.25f, dist / Mathf.Max(0.01f, speed));
        t = 0f;

        if (audioSource == null) audioSource = GetComponent<AudioSource>();
        if (audioSource == null) audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1f;
        audioSource.minDistance = 1f;
        audioSource.maxDistance = 35f;

        PlayOneShot3D(launchClip);

        if (flightLoopClip != null)
        {
            audioSource.clip = flightLoopClip;
            audioSource.loop = true;
            audioSource.volume = sfxVolume;
            audioSource.pitch = Random.Range(pitchRange.x, pitchRange.y);
            audioSource.Play();
        }

        if (trailPrefab != null)
        {
            trailInstance = Instantiate(trailPrefab, transform.position, transform.rotation);
            trailInstance.transform.SetParent(transform, true);
        }

        // Fallback detonation if the rocket never arrives. Explode cancels it with CancelInvoke.
        Invoke(nameof(Expire), maxLifetime);
    }

    void Update()
    {
        // Before Init the rocket stays still, but the Expire timer from Start still runs.
        if (!hasTarget || finished) return;

        Vector3 prevPos = transform.position;

        t += Time.deltaTime / Mathf.Max(0.0001f, duration);
        float u = Mathf.Clamp01(t);

        Vector3 p = Vector3.Lerp(startPos, targetPos, u);

        float totalDist = Vector3.Distance(startPos, targetPos);
        // The arc peak grows with distance. Example: with defaults, a 50 m trip peaks at 10 + 50 ×
        // 0.08 = 14 m, around u = 0.25 on the default curve, and drops to 0 at u = 1.
        float effectiveArcHeight = arcHeight + (totalDist * arcHeightPerMeter);
        float arcOffsetY = effectiveArcHeight * arcCurve.Evaluate(u);

        Vector3 arcOffset = Vector3.up * arcOffsetY;

        float wobbleScale = 1f;
        if (wobbleEndFade > 0f)
        {
            // Example: with wobbleEndFade 0.25, fadeStart is 0.75. At u = 0.875 the scale is
            // InverseLerp(1, 0.75, 0.875) = 0.5, and it reaches 0 at u = 1, so wobble and roll die
            // out on arrival.
            float fadeStart = 1f - Mathf.Clamp01(wobbleEndFade);
            wobbleScale = (u < fadeStart) ? 1f : Mathf.InverseLerp(1f, fadeStart, u);
        }

        // PerlinNoise returns about 0..1, so subtracting 0.5 centres the wobble. It is horizontal
        // only and leaves the arc height alone.
        float nx = Mathf.PerlinNoise(seedA, Time.time * wobbleFrequency) - 0.5f;
        float nz = Mathf.PerlinNoise(seedB, Time.time * wobbleFrequency) - 0.5f;
        Vector3 wobble = new Vector3(nx, 0f, nz) * (wobbleAmplitude * wobbleScale);

        Vector3 newPos = p + arcOffset + wobble;

        // Snap on the last frame so the rocket lands exactly on the target rather than target plus
        // wobble.
        if (u >= 1f)
        {
            newPos = targetPos;
        }

        transform.position = newPos;

        Vector3 move = newPos - prevPos;
        // Skips rotation on near-zero movement, because LookRotation cannot take a zero vector.
        if (move.sqrMagnitude > 0.000001f)
        {
            Quaternion lookRot = Quaternion.LookRotation(move.normalized, Vector3.up);
            // Heading is smoothed on its own and the roll is applied on top, so the roll never
            // feeds back into the heading.
            heading = Quaternion.Slerp(heading, lookRot, Time.deltaTime * turnSharpness);

            float roll = Mathf.Sin(Time.time * rollFrequency) * rollWobbleDegrees * wobbleScale;
            transform.rotation = heading * Quaternion.AngleAxis(roll, Vector3.forward);
        }

        Vector3 step = newPos - prevPos;
        float stepDist = step.magnitude;

        if (stepDist > 0.001f)
        {
            // Sweeping the segment moved this frame keeps a fast rocket from skipping through thin
            // colliders. Triggers are ignored for impact.
            if (Physics.Raycast(prevPos, step.normalized, out var hit, stepDist, collisionMask, QueryTriggerInteraction.Ignore))
            {
                transform.position = hit.point;
                Explode(hit.point, hit.normal);
                return;
            }
        }

        // Reached the target without a hit, so it detonates there.
        if (u >= 1f)
        {
            Explode(transform.position, Vector3.up);
        }
    }

    void Expire()
    {
        if (finished) return;
        Explode(transform.position, Vector3.up);
    }

    void Explode(Vector3 pos, Vector3 normal)
    {
        // Guard, because Explode can be reached from both Update and Expire.
        if (finished) return;
        finished = true;

        CancelInvoke();

        if (audioSource != null && audioSource.isPlaying && audioSource.loop)
            audioSource.Stop();

        if (explosionPrefab != null)
            Destroy(Instantiate(explosionPrefab, pos, Quaternion.LookRotation(normal)), explosionLife);

        // Played on a separate temporary object so the sound outlives the rocket destroyed below.
        PlayOneShot3D(explosionClip, explosionSfxMinDistance, explosionSfxMaxDistance);

        if (trailInstance != null)
        {
            // The trail is parented to the rocket. Detaching it lets it linger after the rocket is
            // destroyed.
            if (destroyTrailWithRocket)
            {
                Destroy(trailInstance, 0.05f);
            }
            else
            {
                trailInstance.transform.SetParent(null, true);
                Destroy(trailInstance, Mathf.Max(0.1f, trailLifeAfterExplode));
            }
        }

        QueryTriggerInteraction tqi = includeTriggerColliders ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore;

        // With ignoreDamageMask on, every layer is queried and the IDamageable check below does
        // the filtering.
        Collider[] hits = ignoreDamageMask
            ? Physics.OverlapSphere(pos, explodeRadius, ~0, tqi)
            : Physics.OverlapSphere(pos, explodeRadius, damageMask, tqi);

        if (debugDamage)
        {
            Debug.Log($"[Rocket] Explode @ {pos} radius={explodeRadius} found={hits.Length} ignoreMask={ignoreDamageMask} triggers={includeTriggerColliders}", this);
        }

        int damagedCount = 0;

        for (int i = 0; i < hits.Length; i++)
        {
            // GetComponentInParent lets child colliders reach their damageable root. An object
            // with several colliders in range is damaged once per collider.
            var dmg = hits[i].GetComponentInParent<IDamageable>();
            if (dmg != null)
            {
                dmg.TakeDamage(damage);
                damagedCount++;

                if (debugDamage)
                {
                    Debug.Log($"[Rocket] Damaged: collider='{hits[i].name}' parent='{hits[i].transform.root.name}' dmg={damage}", hits[i]);
                }
            }

            // Force goes to any rigidbody in range, whether it is damageable or not.
            if (hits[i].attachedRigidbody != null)
            {
                hits[i].attachedRigidbody.AddExplosionForce(
                    explosionForce,
                    pos,
                    explodeRadius,
                    upwardsModifier,
                    ForceMode.Impulse
                );
            }
        }

        if (debugDamage)
        {
            Debug.Log($"[Rocket] Total damaged IDamageable = {damagedCount}", this);
        }

        // The callback fires before the object is destroyed, so the owner hears of each rocket
        // once.
        onFinished?.Invoke();
        Destroy(gameObject);
    }

    /// <summary>
    /// Spawns a temporary 3D one-shot source at the rocket's position and removes it 0.2 s after
    /// the clip ends. The distance range defaults to 1–35 unless overridden.
    /// </summary>
    void PlayOneShot3D(AudioClip clip, float? overrideMin = null, float? overrideMax = null)
    {
        if (clip == null) return;

        var go = new GameObject("RocketSFX");
        go.transform.position = transform.position;

        var src = go.AddComponent<AudioSource>();
        src.spatialBlend = 1f;
        src.playOnAwake = false;
        src.rolloffMode = AudioRolloffMode.Logarithmic;
        src.minDistance = overrideMin ?? 1f;
        src.maxDistance = overrideMax ?? 35f;
        src.volume = sfxVolume;
        src.pitch = Random.Range(pitchRange.x, pitchRange.y);

        src.PlayOneShot(clip);
        Destroy(go, clip.length + 0.2f);
    }

    /// <summary>
    /// Shows the explosion radius in the editor when the rocket is selected.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, explodeRadius);
    }
}
