/*
 * Tracks the player's health, shows it on an optional Slider, and ends the game as a loss when
 * health reaches zero. TakeDamage and Heal clamp currentHealth to 0..maxHealth and refresh the
 * slider. TakeDamage calls Die at zero, which latches isDead, disables the movement script and
 * calls GameUIManager.ShowLose. Once the player is dead, further damage and heals are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class PlayerHealth : MonoBehaviour
{
    [Header("Health Settings")]
    public int maxHealth = 100;

    [Tooltip("Текущее здоровье (для дебага).")]
    public int currentHealth;

    [Header("UI")]
    [Tooltip("Slider на Canvas, который показывает здоровье игрока.")]
    public Slider healthSlider;

    [Tooltip("Заполнить ли Slider значениями при старте.")]
    public bool initializeSliderOnStart = true;

    [Header("Optional")]
    [Tooltip("Скрипт управления персонажем (например, ThirdPersonControl) который нужно отключить при смерти.")]
    public MonoBehaviour movementScriptToDisable;

    [Tooltip("Объект, который можно выключить при смерти (модель персонажа и т.п.). Можно оставить пустым.")]
    public GameObject visualRoot;

    private bool isDead;

    public bool IsDead => isDead;

    void Awake()
    {
        currentHealth = maxHealth;

        // When initializeSliderOnStart is off, the slider's range stays as set in the scene, but
        // UpdateUI still writes raw health values into it.
        if (initializeSliderOnStart && healthSlider != null)
        {
            healthSlider.minValue = 0f;
            healthSlider.maxValue = maxHealth;
            healthSlider.value = currentHealth;
        }

        if (visualRoot == null)
        {
            // если не задано — используем весь объект
            visualRoot = gameObject;
        }
    }

    /// <summary>
    /// Нанести урон игроку.
    /// </summary>
    public void TakeDamage(int damageAmount)
    {
        if (isDead) return;
        // Zero or negative amounts are rejected, so negative damage cannot be used to heal.
        if (damageAmount <= 0) return;

        currentHealth -= damageAmount;
        // Example: with a maximum of 100 and 15 left, a hit for 20 gives -5, which is clamped to
        // 0, so Die runs.
        currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);

        UpdateUI();

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    /// <summary>
    /// Лечит игрока (если захочешь добавить хил).
    /// </summary>
    public void Heal(int healAmount)
    {
        if (isDead) return;
        if (healAmount <= 0) return;

        currentHealth += healAmount;
        currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);

        UpdateUI();
    }

    void UpdateUI()
    {
        if (healthSlider != null)
        {
            healthSlider.value = currentHealth;
        }
    }

    void Die()
    {
        if (isDead) return;
        isDead = true;

        Debug.Log("[PlayerHealth] Player died.");

        // Отключаем управление
        if (movementScriptToDisable != null)
        {
            movementScriptToDisable.enabled = false;
        }

        if (GameUIManager.Instance != null)
        {
            GameUIManager.Instance.ShowLose();
        }
    }
}
