/*
 * Main menu Start button that loads the scene named in gameSceneName, either through the public
 * StartGame or when Enter is pressed, and tweens its scale and text color as the pointer hovers
 * and presses. The pointer handlers record isHovered and isPressed and call AnimateTo. AnimateTo
 * stops any running tween and starts ScaleRoutine from the current scale and color. OnEnable
 * clears both flags and restores idle visuals, so a menu that is shown again starts from idle.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Main menu logic + SAO-style button hover/press animation (no Animator needed).
/// Attach to a Button (Main Menu Button).
/// </summary>
[RequireComponent(typeof(Button))]
public class MainMenuController : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [Header("Scene")]
    [Tooltip("Name of the scene to load when Start is pressed.")]
    public string gameSceneName = "GameScene";

    [Header("Keyboard")]
    [Tooltip("If true, Enter (and KeypadEnter) will also start the game.")]
    public bool allowEnterKey = true;
    public KeyCode startKey = KeyCode.Return;

    [Header("Text (optional)")]
    [Tooltip("TextMeshPro text on the Start button.")]
    public TMP_Text startButtonText;

    [Header("Scale Animation")]
    [Tooltip("Target transform for scaling (if null, uses this.transform).")]
    public RectTransform targetTransform;

    [Tooltip("Scale when idle.")]
    public Vector3 idleScale = Vector3.one;

    [Tooltip("Scale when hovered.")]
    public Vector3 hoverScale = new Vector3(1.05f, 1.05f, 1f);

    [Tooltip("Scale when pressed.")]
    public Vector3 pressedScale = new Vector3(0.95f, 0.95f, 1f);

    [Tooltip("Duration of scale tween in seconds.")]
    public float scaleDuration = 0.12f;

    [Tooltip("Easing for scale tween.")]
    public AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("Color Animation (optional)")]
    [Tooltip("Color when idle.")]
    public Color idleColor = Color.white;

    [Tooltip("Color when hovered.")]
    public Color hoverColor = new Color(1f, 0.95f, 0.85f, 1f);

    [Tooltip("Color when pressed.")]
    public Color pressedColor = new Color(0.9f, 0.8f, 0.7f, 1f);

    // internal
    private Button button;
    private Coroutine scaleRoutine;
    private bool isPressed;
    private bool isHovered;

    private void Awake()
    {
        button = GetComponent<Button>();

        // The cast gives null when this object has a plain Transform, and then every animation
        // step below is skipped by the null checks.
        if (targetTransform == null)
            targetTransform = transform as RectTransform;

        if (targetTransform != null)
            targetTransform.localScale = idleScale;

        if (startButtonText != null)
            startButtonText.color = idleColor;
    }

    /// <summary>
    /// Awake runs only once, so this repeats the reset on each enable; clearing isPressed stops a
    /// press left over from before hiding from holding the pressed look.
    /// </summary>
    private void OnEnable()
    {
        // Reset state each time menu shows (important when reopening)
        isPressed = false;
        isHovered = false;

        if (targetTransform != null)
            targetTransform.localScale = idleScale;

        if (startButtonText != null)
            startButtonText.color = idleColor;
    }

    private void Update()
    {
        if (!allowEnterKey) return;

        // KeypadEnter is checked in addition to startKey, so both Enter keys start the game while
        // allowEnterKey is true.
        if (Input.GetKeyDown(startKey) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            StartGame();
        }
    }

    public void StartGame()
    {
        if (string.IsNullOrEmpty(gameSceneName))
        {
            Debug.LogError("[MainMenuController] gameSceneName is empty! Set it in the inspector.");
            return;
        }

        // This uses the Button cached in Awake; a non-interactable button blocks the keyboard path
        // as well as any direct call.
        if (!button.interactable)
            return;

        Debug.Log($"[MainMenuController] Loading scene '{gameSceneName}'...");
        SceneManager.LoadScene(gameSceneName);
    }

    // ---- Pointer events ----

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
        // While pressed, entering only records the flag, and OnPointerUp later uses it to choose
        // hover or idle visuals.
        if (isPressed) return;
        AnimateTo(hoverScale, hoverColor);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;
        if (isPressed) return;
        AnimateTo(idleScale, idleColor);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isPressed = true;
        AnimateTo(pressedScale, pressedColor);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPressed = false;

        // After releasing, we go back to hover visuals if the mouse is still over the button,
        // else to idle (an Exit while pressed was only remembered; no later Exit comes).
        AnimateTo(isHovered ? hoverScale : idleScale, isHovered ? hoverColor : idleColor);
    }

    // ---- Animation ----

    private void AnimateTo(Vector3 targetScale, Color targetColor)
    {
        // With no target transform no tween runs at all, so the text color also stays as it is.
        if (targetTransform == null) return;

        // stop previous tween
        if (scaleRoutine != null)
            StopCoroutine(scaleRoutine);

        // Keeping the handle lets the next AnimateTo stop this tween, so two routines never write
        // the scale in the same frame.
        scaleRoutine = StartCoroutine(ScaleRoutine(targetScale, targetColor));
    }

    private System.Collections.IEnumerator ScaleRoutine(Vector3 targetScale, Color targetColor)
    {
        // The 0.01 s floor avoids dividing by zero when scaleDuration is zero or negative; such a
        // tween then finishes in about one frame.
        float duration = Mathf.Max(0.01f, scaleDuration);
        float t = 0f;

        // Starting from the current values lets an interrupted tween carry on from midway, e.g.
        // from a scale of 1.02 toward 0.95, instead of jumping back first.
        Vector3 startScale = targetTransform.localScale;

        Color startColor = (startButtonText != null) ? startButtonText.color : Color.white;

        while (t < duration)
        {
            t += Time.unscaledDeltaTime; // works even if timeScale = 0 (menu paused)

            // With the default 0.12 s and 0.016 s frames, u goes 0.133, 0.267, … and reaches the
            // clamp of 1 on the eighth frame.
            float u = Mathf.Clamp01(t / duration);
            // A null curve falls back to linear easing.
            float k = (scaleCurve != null) ? scaleCurve.Evaluate(u) : u;

            targetTransform.localScale = Vector3.Lerp(startScale, targetScale, k);

            if (startButtonText != null)
                startButtonText.color = Color.Lerp(startColor, targetColor, k);

            yield return null;
        }

        // snap to final (exact)
        targetTransform.localScale = targetScale;

        // Like the scale, the text ends exactly on the target color even if the curve does not end
        // at 1.
        if (startButtonText != null)
            startButtonText.color = targetColor;
    }
}
