/*
 * Shows PlayerStats health and mana as 0..1 slider values, refreshed on each stats change event
 * and once at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerHealthUI : MonoBehaviour
{
    public Slider healthSlider;
    public Slider manaSlider;
    public PlayerStats stats;

    void Start()
    {
        stats.onHealthChanged += UpdateHealth;
        stats.onManaChanged += UpdateMana;
        UpdateHealth();
        UpdateMana();
    }

    void UpdateHealth()
    {
        // The float cast avoids integer division: 75 of 100 gives 0.75 instead of 0.
        healthSlider.value = (float)stats.currentHealth / stats.maxHealth;
    }

    void UpdateMana()
    {
        manaSlider.value = (float)stats.currentMana / stats.maxMana;
    }
}
