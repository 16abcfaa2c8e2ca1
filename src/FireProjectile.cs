using UnityEngine;

public class FireProjectile : MonoBehaviour
{
    public float speed = 10f;
    public float lifeTime = 5f;
    public int damage = 20;
    private Transform target;

    void Start()
    {
        // Removed after lifeTime even when it hits nothing.
        Destroy(gameObject, lifeTime);
    }

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
    }

    void Update()
    {
        if (target != null)
        {
            // Direction toward the enemy center mass
            Vector3 direction = (target.position - transform.position).normalized;
            // Direction is recomputed each frame so it homes on a moving target. Once the target
            // is destroyed, it flies straight along its last facing.
            transform.position += direction * speed * Time.deltaTime;
            transform.LookAt(target); // rotate toward the enemy
        }
        else
        {
            // If no target, fallback to forward movement
            transform.Translate(Vector3.forward * speed * Time.deltaTime);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Any Enemy-tagged collider destroys the projectile, even when no EnemyStats is found on
        // it or its parents.
        if (other.CompareTag("Enemy"))
        {
            // Try to access enemy health script
            EnemyStats enemy = other.GetComponentInParent<EnemyStats>();
            if (enemy != null)
            {
                enemy.TakeDamage(damage);
            }
            Destroy(gameObject); // remove projectile after hit
        }
    }
}
