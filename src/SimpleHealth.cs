/*
 * Subtracts incoming damage from health, logs the new value, and destroys the object once health
 * reaches zero or below.
 */
using UnityEngine;

public class SimpleHealth : MonoBehaviour, IDamageable
{
    public float health = 50f;

    public void TakeDamage(float amount)
    {
        health -= amount;
        Debug.Log($"{name} took {amount} damage. Health now: {health}");

        if (health <= 0)
        {
            Destroy(gameObject);
        }
    }
}
