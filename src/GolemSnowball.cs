/*
 * Projectile that steers horizontally toward its target on every physics step at a constant speed.
 * On its first collision it damages each IDamageable within hitRadius once, then destroys itself.
 * Init must supply the target and the layer mask: until then FixedUpdate does nothing and the mask
 * is empty, so a collision damages no one.
 */
using System.Collections.Generic;
using UnityEngine;

public class GolemSnowball : MonoBehaviour
{
    public float speed = 12f;
    public float lifetime = 8f;
    public float damage = 10f;
    public float hitRadius = 0.6f;

    private Transform target;
    private LayerMask hitMask;

    private Rigidbody rb;

    public void Init(Transform player, float dmg, LayerMask mask)
    {
        target = player;
        damage = dmg;
        hitMask = mask;
    }

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // You can use useGravity or not – we move it manually.
    }

    void Start()
    {
        Destroy(gameObject, lifetime);
    }

    void FixedUpdate()
    {
        if (target == null || rb == null) return;

        Vector3 toPlayer = target.position - transform.position;
        // The vertical offset is zeroed and the whole velocity is reset each step, which keeps the
        // ball level and cancels any gravity picked up since the last step.
        toPlayer.y = 0f;

        // Within about 0.03 units horizontally, the direction falls back to the ball's forward
        // axis.
        Vector3 dir = toPlayer.sqrMagnitude > 0.001f ? toPlayer.normalized : transform.forward;

        // Straight flight (no acceleration)
        rb.linearVelocity = dir * speed;
    }

    void OnCollisionEnter(Collision c)
    {
        ExplodeHit();
    }

    private void ExplodeHit()
    {
        var cols = Physics.OverlapSphere(transform.position, hitRadius, hitMask, QueryTriggerInteraction.Ignore);
        var damaged = new HashSet<IDamageable>(); // each target once, however many colliders it has
        foreach (var col in cols)
        {
            var dmg = col.GetComponentInParent<IDamageable>();
            if (dmg != null && damaged.Add(dmg)) dmg.TakeDamage(damage);
        }

        Destroy(gameObject);
    }
}
