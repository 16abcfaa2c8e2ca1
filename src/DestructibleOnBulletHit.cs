/*
 * Reacts to the first bullet-tagged collider that touches this object, through either a collision
 * or a trigger entry. Both entry points feed a hit point and normal into HandleHit. HandleHit
 * spawns the VFX there, plays the sound on a temporary AudioSource object, and then schedules
 * DoRemove either at once or after the delay. The dead flag makes every later hit a no-op.
 */
using UnityEngine;

/// <summary>
/// Attach to any cube/object.
/// If it receives an OnCollisionEnter from an object with tag=Bullet, it spawns VFX + SFX and removes itself.
/// Works great for planes/panels you want "not visible" after hit.
/// </summary>
[RequireComponent(typeof(Collider))]
public class DestructibleOnBulletHit : MonoBehaviour
{
    [Header("Hit Filter")]
    public string bulletTag = "Bullet";

    [Tooltip("If true, trigger collisions will also work (OnTriggerEnter).")]
    public bool allowTriggerHits = true;

    [Header("VFX / SFX")]
    public GameObject hitVfxPrefab;
    public AudioClip hitSfx;
    public float hitVfxLife = 2f;

    [Range(0f, 1f)]
    public float hitVolume = 1f;

    public Vector2 pitchRange = new Vector2(0.95f, 1.05f);

    [Header("Audio 3D")]
    public float sfxMinDistance = 2f;
    public float sfxMaxDistance = 20f;

    [Header("Behaviour")]
    [Tooltip("Destroy this object on hit. If false, it will just disable.")]
    public bool destroyObject = true;

    [Tooltip("If not destroying, disable these instead.")]
    public GameObject[] disableInstead;

    [Tooltip("Optional small delay before destroy/disable (lets effects play).")]
    public float delay = 0f;

    /// <summary>
    /// Set as the first step of HandleHit and never cleared, so a second bullet arriving during the
    /// removal delay, or after the object is re-enabled, is ignored.
    /// </summary>
    private bool dead;

    private void OnCollisionEnter(Collision col)
    {
        if (dead) return;
        if (col.collider == null) return;
        if (!col.collider.CompareTag(bulletTag)) return;

        // Only the first contact is used; its normal later orients the VFX.
        Vector3 pos = col.GetContact(0).point;
        Vector3 normal = col.GetContact(0).normal;
        HandleHit(pos, normal);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!allowTriggerHits) return;
        if (dead) return;
        if (other == null) return;
        if (!other.CompareTag(bulletTag)) return;

        // Approx hit position
        Vector3 pos = other.ClosestPoint(transform.position);
        // The normal is approximated as the direction from the hit point to this object's centre.
        // If the bullet's collider contains that centre, ClosestPoint returns the centre itself
        // and the normal becomes zero, which HandleHit then handles.
        Vector3 normal = (transform.position - pos).normalized;
        HandleHit(pos, normal);
    }

    private void HandleHit(Vector3 hitPoint, Vector3 hitNormal)
    {
        dead = true;

        // VFX
        if (hitVfxPrefab)
        {
            // LookRotation points the effect's forward axis along the normal. A near-zero normal
            // (squared length at most 0.001) falls back to identity because it cannot define a
            // direction.
            Quaternion rot = (hitNormal.sqrMagnitude > 0.001f) ? Quaternion.LookRotation(hitNormal) : Quaternion.identity;
            var v = Instantiate(hitVfxPrefab, hitPoint, rot);
            // The lifetime is floored at 0.1 s, so a hitVfxLife of 0 or less still cleans up the
            // instance.
            Destroy(v, Mathf.Max(0.1f, hitVfxLife));
        }

        // SFX (3D)
        PlayOneShot3D(hitSfx, hitPoint);

        // Remove / disable
        if (delay > 0f)
            Invoke(nameof(DoRemove), delay);
        else
            DoRemove();
    }

    /// <summary>
    /// With destroyObject off, only the listed objects are deactivated and null entries are
    /// skipped. This object then stays active but dead. Only an empty or null list deactivates this
    /// object itself.
    /// </summary>
    private void DoRemove()
    {
        if (destroyObject)
        {
            Destroy(gameObject);
            return;
        }

        // disable instead (for multi-object panels)
        if (disableInstead != null && disableInstead.Length > 0)
        {
            for (int i = 0; i < disableInstead.Length; i++)
            {
                if (disableInstead[i]) disableInstead[i].SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void PlayOneShot3D(AudioClip clip, Vector3 pos)
    {
        if (!clip) return;

        var go = new GameObject("HitSFX");
        go.transform.position = pos;

        var a = go.AddComponent<AudioSource>();
        a.spatialBlend = 1f;
        a.rolloffMode = AudioRolloffMode.Logarithmic;
        a.minDistance = sfxMinDistance;
        a.maxDistance = sfxMaxDistance;
        a.volume = hitVolume;
        // Random pitch within pitchRange; the default 0.95–1.05 gives each hit a slightly
        // different sound.
        a.pitch = Random.Range(pitchRange.x, pitchRange.y);
        a.PlayOneShot(clip);

        // The temporary object outlives the clip by 0.2 s; for example, a 1.5 s clip is removed at
        // 1.7 s.
        Destroy(go, clip.length + 0.2f);
    }
}
