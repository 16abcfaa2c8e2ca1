/*
 * Implements IDamageable for the player. Hits are ignored while dead or during a short
 * invincibility window. Each accepted hit lowers clamped health, raises OnHealthChanged and plays
 * a randomized hit animation, and it may briefly lock controller input. At zero health Die runs
 * once: it locks input, turns off camera and locomotion, sets death animator parameters, raises
 * OnDied and can reload the scene after a delay. Animator parameters are set only when the
 * controller declares them with a matching name and type.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class SantaHealth : MonoBehaviour, IDamageable
{
    [Header("Refs")]
    public SantaController controller;
    public SantaPartsManager parts;
    public Animator animator;

    [Header("Health")]
    public float maxHealth = 100f;
    public float currentHealth = 100f;

    [Header("Damage Feedback")]
    public float invincibleTime = 0.35f;
    public float hitStunTime = 0.18f;

    [Header("Death -> Restart")]
    public bool restartSceneOnDeath = true;
    public float restartDelay = 2.0f;

    [Header("Animator Params (optional)")]
    public string hitTrigger = "Hit";
    public string hitIndexParam = "HitIndex";
    public int hitVariants = 4;

    public string deadBool = "IsDead";
    public string dieTrigger = "Die";

    /// <summary>
    /// Raised with (current, max) health.
    /// </summary>
    public event System.Action<float, float> OnHealthChanged;
    public event System.Action OnDied;

    public bool IsDead => currentHealth <= 0f;

    /// <summary>
    /// Hits arriving before this time are ignored.
    /// </summary>
    private float nextDamageTime;
    /// <summary>
    /// Keeps stun coroutines from overlapping, so each stun adds exactly one input lock and removes
    /// it.
    /// </summary>
    private bool stunActive;
    private bool deathHandled;

    void Awake()
    {
        if (controller == null) controller = GetComponent<SantaController>();
        if (parts == null) parts = GetComponent<SantaPartsManager>();
        if (animator == null) animator = GetComponentInChildren<Animator>();

        // A zero or negative starting health in the inspector is treated as full health.
        if (currentHealth <= 0f) currentHealth = maxHealth;
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    public void TakeDamage(float amount)
    {
        if (IsDead) return;
        // Example: with invincibleTime 0.35, after a hit at 10.0 s every hit before 10.35 s is
        // dropped, including repeat hits from one explosion.
        if (Time.time < nextDamageTime) return;

        nextDamageTime = Time.time + invincibleTime;

        // Negative amounts count as zero, so damage can never heal.
        currentHealth -= Mathf.Max(0f, amount);
        currentHealth = Mathf.Clamp(currentHealth, 0f, maxHealth);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);

        PlayHitReaction();

        if (currentHealth <= 0f)
        {
            Die();
            return;
        }

        // A hit during an active stun does not extend it.
        if (!stunActive && hitStunTime > 0f)
            StartCoroutine(HitStunRoutine());
    }

    IEnumerator HitStunRoutine()
    {
        stunActive = true;

        if (controller != null)
            controller.AddInputLock();

        // WaitForSeconds counts scaled time, so the stun holds while timeScale is 0.
        yield return new WaitForSeconds(hitStunTime);

        if (controller != null)
            controller.RemoveInputLock();

        stunActive = false;
    }

    void PlayHitReaction()
    {
        if (animator == null) return;

        if (!string.IsNullOrEmpty(hitIndexParam) && AnimatorHasInt(animator, hitIndexParam))
        {
            // The integer Random.Range excludes its upper bound, so hitVariants 4 gives 1–4. The
            // clamp keeps the index at least 1.
            int idx = Mathf.Clamp(Random.Range(1, hitVariants + 1), 1, 999);
            animator.SetInteger(hitIndexParam, idx);
        }

        if (!string.IsNullOrEmpty(hitTrigger) && AnimatorHasTrigger(animator, hitTrigger))
            animator.SetTrigger(hitTrigger);
    }

    void Die()
    {
        // TakeDamage already stops at zero health; this guard keeps the death sequence to a single
        // run.
        if (deathHandled) return;
        deathHandled = true;

        // Lock controls + stop camera/locomotion
        if (controller != null)
        {
            // This lock has no matching removal here; the scene reload resets the controller.
            controller.AddInputLock();
            controller.cameraControlEnabled = false;
            controller.locomotionAnimatorEnabled = false;
        }

        if (animator != null)
        {
            if (!string.IsNullOrEmpty(deadBool) && AnimatorHasBool(animator, deadBool))
                animator.SetBool(deadBool, true);

            if (!string.IsNullOrEmpty(dieTrigger) && AnimatorHasTrigger(animator, dieTrigger))
                animator.SetTrigger(dieTrigger);
        }

        OnDied?.Invoke();

        if (restartSceneOnDeath)
            StartCoroutine(RestartRoutine());
    }

    IEnumerator RestartRoutine()
    {
        // Counts scaled time, so the delay does not advance while timeScale is 0.
        yield return new WaitForSeconds(restartDelay);

        // Make sure time isn't frozen
        Time.timeScale = 1f;

        // Reload current scene
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// These helpers scan the controller's parameters so only a parameter with matching name and
    /// type is set.
    /// </summary>
    static bool AnimatorHasBool(Animator anim, string param)
    {
        foreach (var p in anim.parameters)
            if (p.type == AnimatorControllerParameterType.Bool && p.name == param) return true;
        return false;
    }

    static bool AnimatorHasInt(Animator anim, string param)
    {
        foreach (var p in anim.parameters)
            if (p.type == AnimatorControllerParameterType.Int && p.name == param) return true;
        return false;
    }

    static bool AnimatorHasTrigger(Animator anim, string param)
    {
        foreach (var p in anim.parameters)
            if (p.type == AnimatorControllerParameterType.Trigger && p.name == param) return true;
        return false;
    }
}
