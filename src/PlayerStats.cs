/*
 * Keeps integer health and mana for the player, clamped between zero and their maximums. After
 * each change it raises onHealthChanged or onManaChanged so that UI such as PlayerHealthUI can
 * refresh. Damage plays a hit trigger, and at zero health Die marks the player dead, disables
 * input and the CharacterController, and destroys the object after three seconds. Once IsDead is
 * set, every public method returns early.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Animator))]
public class PlayerStats : MonoBehaviour
{
    [Header("Health Settings")]
    public int maxHealth = 100;
    public int currentHealth;

    [Header("Mana Settings")]
    public int maxMana = 100;
    public int currentMana;

    [Header("Death Settings")]
    public GameObject deathEffect;
    private Animator animator;
    public bool IsDead { get; private set; }

    public delegate void OnStatsChanged();
    public event OnStatsChanged onHealthChanged;
    public event OnStatsChanged onManaChanged;

    // Awake, so the values are filled before any Start (PlayerHealthUI reads them there).
    void Awake()
    {
        currentHealth = maxHealth;
        currentMana = maxMana;
        animator = GetComponent<Animator>();
    }

    public void TakeDamage(int amount)
    {
        if (IsDead)
            return;

        currentHealth -= amount;
        // Because of the clamp, a negative amount heals up to maxHealth; the event fires even when
        // the value did not change.
        currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);
        onHealthChanged?.Invoke();

        // Play damage animation
        if (animator)
        {
            animator.SetTrigger("TakeHit");
        }

        // After the clamp, health never goes below 0, so this fires once damage brings it to zero.
        if (currentHealth <= 0)
        {
            Die();
        }
    }

    public void Heal(int amount)
    {
        if (IsDead)
            return;

        currentHealth += amount;
        currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);
        onHealthChanged?.Invoke();
    }

    public bool UseMana(int amount)
    {
        if (IsDead)
            return false;

        // A cost the player cannot afford leaves mana untouched, fires no event and returns false
        // so the caller can cancel the action.
        if (amount > currentMana)
            return false;

        currentMana -= amount;
        currentMana = Mathf.Clamp(currentMana, 0, maxMana);
        onManaChanged?.Invoke();
        return true;
    }

    public void RecoverMana(int amount)
    {
        if (IsDead)
            return;

        currentMana += amount;
        currentMana = Mathf.Clamp(currentMana, 0, maxMana);
        onManaChanged?.Invoke();
    }

    void Die()
    {
        if (IsDead)
            return;

        IsDead = true;
        Debug.Log("Player has died.");

        // Play death animation
        if (animator)
        {
            animator.SetTrigger("Die");
        }
        if (deathEffect)
        {
            Instantiate(deathEffect, transform.position, Quaternion.identity);
        }

        var inputComponent = GetComponent<PlayerInput>();
        // Disabling the CharacterController also makes CubeSides2DController skip its Update.
        if (inputComponent != null)
            inputComponent.enabled = false;

        var controller = GetComponent<CharacterController>();
        if (controller != null)
            controller.enabled = false;

        // The GameObject is removed after three seconds, so the death trigger and effect play on
        // it until then.
        Destroy(gameObject, 3f);
    }
}
