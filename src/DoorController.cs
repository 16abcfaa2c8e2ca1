using UnityEngine;
using System.Collections;

/// <summary>
/// Простая дверь для программной анимации.
/// Поддерживает:
/// 1) Поворот (локальные Euler) — например, -90 -> 90 по Y
/// 2) Сдвиг (локальная позиция) — например, вверх/вниз
/// </summary>
public class DoorController : MonoBehaviour
{
    public enum DoorMode
    {
        RotateLocal,     // Поворачиваем локальные euler-углы
        SlideLocal       // Сдвигаем локальную позицию
    }

    [Header("Mode")]
    public DoorMode mode = DoorMode.RotateLocal;

    [Header("Rotate (local euler angles)")]
    public Vector3 closedEuler = new Vector3(0f, 0f, 0f);
    public Vector3 openEuler = new Vector3(0f, 90f, 0f);

    [Header("Slide (local position)")]
    public Vector3 closedLocalPos = new Vector3(0f, 0f, 0f);
    public Vector3 openLocalPos = new Vector3(0f, 2f, 0f); // например, подняли вверх

    [Header("Animation")]
    public float duration = 1.0f;
    public AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [Header("Behaviour")]
    public bool openOnStart = false;
    public bool allowToggle = false;

    private bool isOpen = false;
    private float currentT = 0f; // текущая поза: 0 = закрыта, 1 = открыта
    private Coroutine animRoutine;

    private void Reset()
    {
        // Удобно: при добавлении компонента в сцене подставляем текущие значения как базовые
        closedEuler = transform.localEulerAngles;
        closedLocalPos = transform.localPosition;
    }

    private void Start()
    {
        if (openOnStart)
        {
            isOpen = true;
            ApplyInstant(1f);
        }
        else
        {
            isOpen = false;
            ApplyInstant(0f);
        }
    }

    // =========================
    //  API: open/close/toggle
    // =========================

    public void Open()
    {
        SetOpen(true);
    }

    public void Close()
    {
        if (!allowToggle) return;
        SetOpen(false);
    }

    public void Toggle()
    {
        if (!allowToggle) return;
        SetOpen(!isOpen);
    }

    private void SetOpen(bool open)
    {
        if (isOpen == open && !allowToggle)
            return;

        if (animRoutine != null)
            StopCoroutine(animRoutine);

        isOpen = open;
        animRoutine = StartCoroutine(AnimateDoor(open));
    }

    private IEnumerator AnimateDoor(bool open)
    {
        float startT = currentT; // с того места, где дверь сейчас (даже посреди анимации)
        float endT   = open  ? 1f : 0f;

        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float normalized = Mathf.Clamp01(elapsed / duration);

            float k = curve.Evaluate(normalized);  // 0..1 через кривую
            float t = Mathf.Lerp(startT, endT, k); // 0..1 -> интерполяция между Closed/Open

            ApplyInstant(t);

            yield return null;
        }

        // Гарантируем финальное значение
        ApplyInstant(endT);
        animRoutine = null;
    }

    private void ApplyInstant(float t)
    {
        currentT = t;
        switch (mode)
        {
            case DoorMode.RotateLocal:
            {
                Vector3 e = Vector3.Lerp(closedEuler, openEuler, t);
                // Обычно удобнее крутить через localEulerAngles в редакторе, а не rotation:
                transform.localEulerAngles = e;
                break;
            }

            case DoorMode.SlideLocal:
            {
                Vector3 p = Vector3.Lerp(closedLocalPos, openLocalPos, t);
                transform.localPosition = p;
                break;
            }
        }
    }
}
