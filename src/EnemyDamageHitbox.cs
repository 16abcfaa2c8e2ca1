/*
 * Deals a fixed amount of damage to a collider with playerTag, both when it enters this trigger
 * and on each physics step it stays inside. Hits are rate-limited by damageInterval, and the
 * PlayerHealth is looked up on the collider or one of its parents.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class EnemyDamageHitbox : MonoBehaviour
{
    [Header("Damage")]
    [Tooltip("Сколько урона наносит этот хитбокс за одно попадание.")]
    public int damage = 20;

    [Tooltip("Минимальный интервал между тиками урона по одному и тому же игроку.")]
    public float damageInterval = 0.5f;

    [Header("Debug")]
    [Tooltip("Тег объекта игрока.")]
    public string playerTag = "Player";

    /// <summary>
    /// One timestamp serves the whole hitbox and is shared by every collider it touches. The large
    /// negative start lets the first hit land at once.
    /// </summary>
    private float _lastDamageTime = -999f;

    void Reset()
    {
        var col = GetComponent<Collider>();
        col.isTrigger = true; // лучше сразу сделать триггером
    }

    void OnTriggerEnter(Collider other)
    {
        TryDealDamage(other);
    }

    void OnTriggerStay(Collider other)
    {
        TryDealDamage(other);
    }

    void TryDealDamage(Collider other)
    {
        if (!other.CompareTag(playerTag))
            return;

        if (Time.time - _lastDamageTime < damageInterval)
            return;

        // The timer resets before the PlayerHealth lookup, so a tagged object without PlayerHealth
        // still uses up the interval. With 0.5, constant contact gives at most one hit per half
        // second.
        _lastDamageTime = Time.time;

        var health = other.GetComponent<PlayerHealth>();
        if (health == null)
        {
            // на случае если хитбокс висит на дочернем объекте
            health = other.GetComponentInParent<PlayerHealth>();
        }

        if (health != null)
        {
            health.TakeDamage(damage);
            Debug.Log($"[EnemyDamageHitbox] Hit player for {damage} HP from {name}");
        }
        else
        {
            Debug.LogWarning("[EnemyDamageHitbox] На объекте с тегом Player не найден PlayerHealth.");
        }
    }
}
