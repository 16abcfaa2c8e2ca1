/*
 * Physical projectile that flies straight. Init sets the Rigidbody velocity, and the first
 * collision or trigger contact goes through HandleHit, which filters by layer, damages an
 * IDamageable on the hit object or its parents, spawns an impact effect and destroys the bullet. A
 * bullet that hits nothing is removed after lifetime seconds.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class BulletProjectile : MonoBehaviour
{
    [Header("Flight")]
    public float speed = 60f;
    public float lifetime = 3f;

    [Header("Damage")]
    public float damage = 10f;
    public LayerMask hitMask = ~0;          // what can be hit
    public LayerMask damageMask = 0;        // restrict damage only (optional)

    [Header("Impact FX (optional)")]
    public GameObject impactPrefab;
    public float impactLife = 1.2f;

    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        Destroy(gameObject, lifetime);
    }

    public void Init(Vector3 dir)
    {
        // A direction shorter than 0.01 units falls back to the bullet's own forward axis instead
        // of normalizing a near-zero vector.
        dir = (dir.sqrMagnitude < 0.0001f) ? transform.forward : dir.normalized;
        rb.linearVelocity = dir * speed;
    }

    private void OnCollisionEnter(Collision c)
    {
        // Use contact info if available
        if (c.contactCount > 0)
        {
            var ct = c.GetContact(0);
            HandleHit(c.collider, ct.point, ct.normal);
        }
        else
        {
            HandleHit(c.collider, transform.position, -transform.forward);
        }
    }

    // If you later make bullets trigger-based
    private void OnTriggerEnter(Collider other)
    {
        HandleHit(other, transform.position, -transform.forward);
    }

    private void HandleHit(Collider col, Vector3 point, Vector3 normal)
    {
        // Layer test as a bit mask: an object on layer 8 gives 1 << 8 = 256, and the hit is
        // ignored unless bit 256 is set in hitMask.
        if (((1 << col.gameObject.layer) & hitMask.value) == 0) return;

        // damage logic
        LayerMask dm = (damageMask.value != 0) ? damageMask : hitMask;
        if (((1 << col.gameObject.layer) & dm.value) != 0)
        {
            var dmg = col.GetComponentInParent<IDamageable>();
            if (dmg != null)
                dmg.TakeDamage(damage);
        }

        // impact fx
        if (impactPrefab != null)
        {
            // The effect faces along the surface normal. A collision with no contact points uses
            // the bullet's reversed forward axis as the normal.
            var fx = Instantiate(impactPrefab, point, Quaternion.LookRotation(normal));
            Destroy(fx, impactLife);
        }

        // Reached after every hit that passed the layer test, whether or not damage was dealt.
        Destroy(gameObject);
    }
}
