/*
 * Tracks an enemy's health, shows it on an optional Slider, and runs a one-time death sequence
 * when health reaches zero. TakeDamage and Heal clamp currentHealth into 0..maxHealth and call
 * UpdateUI, and TakeDamage calls Die at zero. Die disables the listed scripts, spawns the death
 * effect, hides the slider, reports a win through GameUIManager.Instance and can destroy the
 * object. The isDead latch turns every later damage, heal or death call into a no-op.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class EnemyStats : MonoBehaviour
{
    [Header("Health Settings")]
    public int maxHealth = 200;

    [Tooltip("Текущее здоровье врага (для дебага).")]
    public int currentHealth;

    [Header("UI")]
    [Tooltip("Slider на Canvas, который показывает здоровье врага.")]
    public Slider healthSlider;

    [Tooltip("Скрывать ли UI, когда здоровье на максимуме.")]
    public bool hideUIWhenFull = false;

    [Tooltip("Скрывать ли UI после смерти врага.")]
    public bool hideUIOnDeath = true;

    [Header("Death Behaviour")]
    [Tooltip("Уничтожить ли объект врага при смерти.")]
    public bool destroyOnDeath = true;

    [Tooltip("Эффект смерти (Particle System, VFX, и т.п.). Опционально.")]
    public GameObject deathEffectPrefab;

    [Tooltip("Скрипты, которые нужно отключить при смерти (AI, атаки, и т.п.).")]
    public MonoBehaviour[] scriptsToDisableOnDeath;

    // Флаг, чтобы не убивать одно и то же несколько раз
    private bool isDead;

    public bool IsDead => isDead;

    void Awake()
    {
        // Health is reset here, before InitUI, so the slider starts full at maxHealth.
        currentHealth = maxHealth;
        InitUI();
    }

    void InitUI()
    {
        if (healthSlider != null)
        {
            healthSlider.minValue = 0f;
            healthSlider.maxValue = maxHealth;
            healthSlider.value = currentHealth;

            if (hideUIWhenFull)
            {
                // With hideUIWhenFull set, the slider is active only while health is below the
                // maximum, so an enemy at full health shows no bar.
                healthSlider.gameObject.SetActive(currentHealth < maxHealth);
            }
        }
    }

    /// <summary>
    /// Нанести урон врагу.
    /// </summary>
    public void TakeDamage(int damageAmount)
    {
        if (isDead) return;
        if (damageAmount <= 0) return;

        currentHealth -= damageAmount;
        // Example: with maxHealth 200 and currentHealth 30, damage of 50 gives -20, which is
        // clamped to 0 and triggers Die below.
        currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);

        UpdateUI();

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    /// <summary>
    /// Лечит врага (если захочешь восстановление).
    /// </summary>
    public void Heal(int healAmount)
    {
        if (isDead) return;
        if (healAmount <= 0) return;

        currentHealth += healAmount;
        // Example: 190 healed by 50 becomes 240, which is clamped down to 200.
        currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);

        UpdateUI();
    }

    void UpdateUI()
    {
        if (healthSlider != null)
        {
            healthSlider.value = currentHealth;

            if (hideUIWhenFull)
            {
                healthSlider.gameObject.SetActive(currentHealth < maxHealth);
            }
        }
    }

    void Die()
    {
        if (isDead) return;
        isDead = true;

        Debug.Log($"[EnemyStats] Enemy died: {gameObject.name}");

        // Отключаем скрипты, если нужно
        if (scriptsToDisableOnDeath != null)
        {
            foreach (var script in scriptsToDisableOnDeath)
            {
                if (script != null)
                    script.enabled = false;
            }
        }

        // Эффект смерти
        if (deathEffectPrefab != null)
        {
            Instantiate(deathEffectPrefab, transform.position, Quaternion.identity);
        }

        // UI
        if (healthSlider != null && hideUIOnDeath)
        {
            healthSlider.gameObject.SetActive(false);
        }
        // Each enemy death calls ShowWin. GameUIManager ignores every call after the first
        // game-over, so the first win or lose call decides the result.
        if (GameUIManager.Instance != null)
        {
            GameUIManager.Instance.ShowWin();
        }

        if (destroyOnDeath)
        {
            Destroy(gameObject);
        }
    }
}
