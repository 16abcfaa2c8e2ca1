/*
 * Each frame copies player state into HUD sliders and texts: health, sprint stamina, rocket
 * cooldown and bullet cooldown. Empty references are filled in Awake by a scene search. Every
 * slider is set to a 0–1 range, so each bar shows a fraction. Each slider or text left unassigned
 * is skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SantaHud : MonoBehaviour
{
    [Header("Refs (auto-find if empty)")]
    public SantaHealth health;
    public SantaController controller;
    public RocketAttackAbility rocket;

    [Header("Health UI")]
    public Slider healthSlider;
    public TMP_Text healthText;

    [Header("Sprint UI")]
    public Slider sprintSlider;
    public TMP_Text sprintText;

    [Header("Rocket UI")]
    public Slider rocketSlider;
    public TMP_Text rocketText;

    [Header("Bullets UI (Aim hand fire recovery)")]
    public Slider bulletCooldownSlider;
    public TMP_Text bulletText;

    [Header("Time")]
    public bool useUnscaledUI = false;

    void Awake()
    {
        // If several instances exist, the scene search picks one of them.
        if (health == null) health = FindFirstObjectByType<SantaHealth>();
        if (controller == null) controller = FindFirstObjectByType<SantaController>();
        if (rocket == null) rocket = FindFirstObjectByType<RocketAttackAbility>();

        Setup01Slider(healthSlider);
        Setup01Slider(sprintSlider);
        Setup01Slider(rocketSlider);
        Setup01Slider(bulletCooldownSlider);
    }

    void Setup01Slider(Slider s)
    {
        if (s == null) return;
        s.minValue = 0f;
        s.maxValue = 1f;
    }

    void Update()
    {
        UpdateHealth();
        UpdateSprint();
        UpdateRocket();
        UpdateBullets();
    }

    void UpdateHealth()
    {
        if (health == null) return;

        // Guards against a zero max. Example: 37.2 / 100 gives a bar of 0.372, and CeilToInt shows
        // the text "38/100".
        float v = (health.maxHealth <= 0f) ? 0f : Mathf.Clamp01(health.currentHealth / health.maxHealth);

        if (healthSlider != null)
            healthSlider.value = v;

        if (healthText != null)
            healthText.text = $"{Mathf.CeilToInt(health.currentHealth)}/{Mathf.CeilToInt(health.maxHealth)}";
    }

    void UpdateSprint()
    {
        if (controller == null) return;

        if (sprintSlider != null)
            sprintSlider.value = controller.Sprint01;

        if (sprintText != null)
        {
            // Example: Sprint01 0.5 with sprintMaxSeconds 4 shows 2.0 s. A fill of 0.999 or above
            // counts as ready, to absorb float error.
            float max = Mathf.Max(0.0001f, controller.sprintMaxSeconds);
            float sec = controller.Sprint01 * max;

            if (controller.IsSprinting)
                sprintText.text = $"SPRINT {sec:0.0}s";
            else if (controller.Sprint01 < 0.999f)
                sprintText.text = $"RECOVER {sec:0.0}s";
            else
                sprintText.text = "SPRINT READY";
        }
    }

    void UpdateRocket()
    {
        // With no rocket ability found, the rocket UI is shown empty.
        if (rocket == null)
        {
            if (rocketSlider != null) rocketSlider.value = 0f;
            if (rocketText != null) rocketText.text = "";
            return;
        }

        if (rocketSlider != null)
        {
            float v = 1f;
            // Example: a cooldown of 6 s with 1.5 s remaining fills the bar to 1 − 0.25 = 0.75.
            if (!rocket.RocketReady && rocket.cooldown > 0.0001f)
            {
                // fill goes from 0 -> 1 as cooldown finishes
                v = 1f - Mathf.Clamp01(rocket.CooldownRemaining / rocket.cooldown);
            }
            rocketSlider.value = v;
        }

        if (rocketText != null)
        {
            if (rocket.RocketReady)
                rocketText.text = "ROCKET READY";
            else
                rocketText.text = $"ROCKET {rocket.CooldownRemaining:0.0}s";
        }
    }

    void UpdateBullets()
    {
        if (controller == null)
        {
            if (bulletCooldownSlider != null) bulletCooldownSlider.value = 0f;
            if (bulletText != null) bulletText.text = "";
            return;
        }

        // This shows "NO HAND" only when a parts manager is assigned and reports that aiming is
        // impossible.
        if (controller.parts != null && !controller.parts.CanAimAndShoot)
        {
            if (bulletCooldownSlider != null) bulletCooldownSlider.value = 0f;
            if (bulletText != null) bulletText.text = "NO HAND";
            return;
        }

        if (bulletCooldownSlider != null)
            bulletCooldownSlider.value = controller.BulletCooldown01;

        if (bulletText != null)
        {
            if (controller.BulletReady)
                bulletText.text = "BULLET READY";
            else
                bulletText.text = $"BULLET {controller.BulletCooldownRemaining:0.00}s";
        }
    }
}
