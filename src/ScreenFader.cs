// ScreenFader.cs
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple full-screen fader for black flashes on respawn / transitions.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    /// <summary>
    /// A single shared instance, which LevelProgress checks before fading.
    /// </summary>
    public static ScreenFader Instance { get; private set; }

    [Tooltip("Full-screen Image on a Screen Space - Overlay Canvas.")]
    public Image fadeImage;

    private void Awake()
    {
        // Single instance
        if (Instance != null && Instance != this)
        {
            // A duplicate destroys its whole GameObject, keeping the first fader.
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (fadeImage != null)
        {
            // The overlay starts fully transparent, so the scene is visible on load.
            Color c = fadeImage.color;
            c.a = 0f;
            fadeImage.color = c;
        }
    }

    /// <summary>
    /// Fades to target alpha over duration (unscaled time, ignores pauses).
    /// </summary>
    public IEnumerator FadeTo(float targetAlpha, float duration)
    {
        if (fadeImage == null)
            yield break;

        // Starts from the current alpha, so a fade begun mid-way continues smoothly from there.
        float startAlpha = fadeImage.color.a;
        if (duration <= 0f)
        {
            // A duration of zero or less jumps straight to the target alpha.
            SetAlpha(targetAlpha);
            yield break;
        }

        float t = 0f;
        while (t < duration)
        {
            // Uses unscaled time, so fades complete even while the game is paused.
            t += Time.unscaledDeltaTime;
            float a = Mathf.Clamp01(t / duration);
            float newA = Mathf.Lerp(startAlpha, targetAlpha, a);
            SetAlpha(newA);
            yield return null;
        }

        SetAlpha(targetAlpha);
    }

    private void SetAlpha(float a)
    {
        if (fadeImage == null)
            return;

        Color c = fadeImage.color;
        c.a = a;
        fadeImage.color = c;
    }
}
