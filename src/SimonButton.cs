/*
 * Drives one puzzle button's colour and scale feedback. Update eases the scale toward the base or
 * hover size. PlayPressed and Flash run coroutines that take over the scale and set
 * isPressAnimating, which stops that easing until they finish. SetHover and SetIdle change the
 * colour and the hover flag, and baseScale from Awake is the reference for every target size.
 */
using System.Collections;
using UnityEngine;

public class SimonButton : MonoBehaviour
{
    [Header("Visuals")]
    [SerializeField] private Renderer targetRenderer;
    [SerializeField] private Color defaultColor = Color.gray;
    [SerializeField] private Color pressedColor = Color.green;
    [SerializeField] private Color hoverColor   = Color.yellow;

    [Header("Scale Animation")]
    [SerializeField] private float hoverScaleMultiplier   = 1.10f;
    [SerializeField] private float hoverLerpSpeed         = 10f;
    [SerializeField] private float pressScaleMultiplier   = 0.90f;
    [SerializeField] private float pressDownTime          = 0.08f;
    [SerializeField] private float pressUpTime            = 0.08f;

    private Vector3 baseScale;
    private bool isHover;
    private bool isPressAnimating;
    private Coroutine pressRoutine;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; it fills in a renderer
    /// from the children if none is set.
    /// </summary>
    private void Reset()
    {
        if (targetRenderer == null)
            targetRenderer = GetComponentInChildren<Renderer>();
    }

    private void Awake()
    {
        // Captured once, so all hover and press sizes are multiples of the scale at load, not of
        // any mid-animation scale.
        baseScale = transform.localScale;

        if (targetRenderer != null)
            targetRenderer.material.color = defaultColor;
    }

    private void Update()
    {
        /* Плавное увеличение при наведении */
        if (!isPressAnimating)
        {
            float targetScaleMultiplier = isHover ? hoverScaleMultiplier : 1f;
            Vector3 targetScale = baseScale * targetScaleMultiplier;

            // The easing depends on frame time. With hoverLerpSpeed 10 at 60 fps, each frame
            // covers about a sixth of the remaining gap. A long frame that pushes the factor to 1
            // or more simply snaps to the target, because Vector3.Lerp clamps the factor.
            transform.localScale = Vector3.Lerp(
                transform.localScale,
                targetScale,
                Time.deltaTime * hoverLerpSpeed
            );
        }
    }

    public void SetIdle()
    {
        isHover = false;

        if (targetRenderer != null)
            targetRenderer.material.color = defaultColor;

        transform.localScale = baseScale;
    }

    /// <summary>
    /// Подсветка и увеличение при наведении.
    /// </summary>
    public void SetHover(bool hover)
    {
        isHover = hover;

        if (targetRenderer != null)
            targetRenderer.material.color = hover ? hoverColor : defaultColor;

        /* плавность управляется в Update */
    }

    /// <summary>
    /// Внешний вызов — короткий punch-эффект (например, когда игрок жмёт E/клик).
    /// </summary>
    public void PlayPressed()
    {
        // Перезапускаем, если что-то уже анимировалось
        if (pressRoutine != null)
            StopCoroutine(pressRoutine);

        // The new run sets isPressAnimating again and starts from the hover size, so a press that
        // interrupts a punch jumps back up before dipping.
        pressRoutine = StartCoroutine(PressPunchRoutine());
    }

    private IEnumerator PressPunchRoutine()
    {
        isPressAnimating = true;

        // Текущий “базовый” размер на момент начала анимации
        float hoverScaleMultiplierLocal = isHover ? hoverScaleMultiplier : 1f;
        Vector3 hoverScale   = baseScale * hoverScaleMultiplierLocal;
        // Example: with base 1, hovered at 1.10 and a press multiplier of 0.90, the button dips
        // from 1.10 to 0.99 and back.
        Vector3 pressedScale = baseScale * hoverScaleMultiplierLocal * pressScaleMultiplier;

        // Вниз
        float t = 0f;
        while (t < pressDownTime)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / pressDownTime);
            transform.localScale = Vector3.Lerp(hoverScale, pressedScale, k);
            yield return null;
        }

        // Вверх
        t = 0f;
        while (t < pressUpTime)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / pressUpTime);
            transform.localScale = Vector3.Lerp(pressedScale, hoverScale, k);
            yield return null;
        }

        // Ends at the hover size computed at the start, even if hover ended meanwhile; once
        // isPressAnimating clears, Update eases on from there.
        transform.localScale = hoverScale;
        isPressAnimating = false;
        pressRoutine = null;
    }

    /// <summary>
    /// Временная подсветка цвета + короткий punch для показа комбинации.
    /// </summary>
    public IEnumerator Flash(float duration)
    {
        if (targetRenderer != null)
        {
            targetRenderer.material.color = pressedColor;
        }

        // Чтобы не конфликтовать с PlayPressed(), временно прерываем её
        if (pressRoutine != null)
            StopCoroutine(pressRoutine);

        isPressAnimating = true;

        // Each half gets duration / 2; the manager's default of 0.6 gives 0.3 s down and 0.3 s up.
        float half = duration * 0.5f;
        float t = 0f;

        float hoverScaleMultiplierLocal = 1f; // во время show итерируем от базы
        Vector3 idleScale    = baseScale * hoverScaleMultiplierLocal;
        Vector3 pressedScale = baseScale * hoverScaleMultiplierLocal * pressScaleMultiplier;

        // Вниз
        while (t < half)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / half);
            transform.localScale = Vector3.Lerp(idleScale, pressedScale, k);
            yield return null;
        }

        // Вверх
        t = 0f;
        while (t < half)
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / half);
            transform.localScale = Vector3.Lerp(pressedScale, idleScale, k);
            yield return null;
        }

        if (targetRenderer != null)
            targetRenderer.material.color = defaultColor;

        // Flash ignores hover: it always dips from and returns to the base size, then restores the
        // default colour.
        transform.localScale = baseScale;

        isPressAnimating = false;
        pressRoutine = null;
    }
}
