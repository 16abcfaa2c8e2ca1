/*
 * Cycles an object's color through a list each time a tagged player standing in its trigger
 * presses the interact key, and plays a short hop, grow and twist as feedback. Trigger callbacks
 * set playerInside, Update polls the key, and NextColor advances the index, repaints through a
 * per-renderer property block, restarts the feedback coroutine and, when a door is linked, reports
 * the dial's slot and new index to it. Awake must run first: it fills an empty color list and
 * records the rest pose the animation returns to.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[RequireComponent(typeof(Collider))]
public class ColorDial : MonoBehaviour
{
    [Header("Color Settings")]
    [Tooltip("Element 0 = default color, others = alternative colors.")]
    public Color[] colors;

    [Header("Puzzle Link (optional)")]
    public ColorCombinationDoor puzzleDoor;
    [Tooltip("Index in puzzle order (0..N-1). Must match solution array index.")]
    public int indexInPuzzle;

    [Header("Shader Color Property")]
    [Tooltip("URP/HDRP usually: _BaseColor. Built-in Standard: _Color")]
    public string colorProperty = "_BaseColor";

    [Header("Interaction")]
    public KeyCode interactKey = KeyCode.E;
    public string playerTag = "Player";

    [Header("Change Feedback Animation")]
    public float animDuration = 0.18f;
    public float jumpHeight = 0.08f;
    public float scaleMultiplier = 1.12f;
    public float rotateDegrees = 45f;
    public Vector3 rotateAxisLocal = Vector3.up;
    public bool rotateLocal = true;

    [Header("Debug (visible in Inspector)")]
    [SerializeField] private int currentIndex;
    public int CurrentIndex => currentIndex;
    public bool useUnscaledTime = false;

    private Renderer rend;
    private MaterialPropertyBlock mpb;
    private bool playerInside;
    private Coroutine animRoutine;

    private Vector3 baseLocalPos;
    private Vector3 baseLocalScale;
    private Quaternion baseLocalRot;

    private static readonly int BaseColorID = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorID     = Shader.PropertyToID("_Color");

    private void Awake()
    {
        rend = GetComponent<Renderer>();
        mpb = new MaterialPropertyBlock();

        // Если colors не заполнены, создадим 1 элемент = текущий цвет материала
        if (colors == null || colors.Length == 0)
        {
            colors = new Color[1];

            Color c = Color.white;
            if (TryGetRendererColor(out Color current))
                c = current;

            colors[0] = c;
        }

        // Проверим collider
        Collider col = GetComponent<Collider>();
        // Only warns: a non-trigger collider does not send OnTriggerEnter, so playerInside stays
        // false and the key is ignored.
        if (col != null && col.isTrigger == false)
        {
            Debug.LogWarning($"[ColorDial] Collider on {name} should be 'Is Trigger' for E interaction.");
        }

        // Сохраняем "исходные" трансформации кнопки (чтобы откат был корректным)
        baseLocalPos = transform.localPosition;
        baseLocalScale = transform.localScale;
        baseLocalRot = transform.localRotation;
    }

    private void Start()
    {
        ApplyColor();
    }

    private void Update()
    {
        if (!playerInside) return;

        if (Input.GetKeyDown(interactKey))
            NextColor();
    }

    public void NextColor()
    {
        if (colors == null || colors.Length == 0) return;

        // Wraps around: with 3 colors, index 2 becomes (2+1)%3 = 0, back to the default color.
        currentIndex = (currentIndex + 1) % colors.Length;
        ApplyColor();

        PlayFeedbackAnim();

        if (puzzleDoor != null)
            puzzleDoor.OnDialColorChanged(indexInPuzzle, currentIndex);
    }

    private void ApplyColor()
    {
        if (rend == null || colors == null || colors.Length == 0) return;

        Color c = colors[Mathf.Clamp(currentIndex, 0, colors.Length - 1)];

        // Reads the existing block first so other overrides already on this renderer survive when
        // the block is written back.
        rend.GetPropertyBlock(mpb);

        // SetColorByName fails only for a null or empty name; then both common color properties
        // are set so either shader family picks the color up.
        if (!SetColorByName(mpb, colorProperty, c))
        {
            mpb.SetColor(BaseColorID, c);
            mpb.SetColor(ColorID, c);
        }

        rend.SetPropertyBlock(mpb);
    }

    private bool SetColorByName(MaterialPropertyBlock block, string prop, Color c)
    {
        if (string.IsNullOrEmpty(prop)) return false;
        int id = Shader.PropertyToID(prop);
        block.SetColor(id, c);
        return true;
    }

    private bool TryGetRendererColor(out Color c)
    {
        c = Color.white;
        if (rend == null) return false;

        rend.GetPropertyBlock(mpb);

        // только чтение из sharedMaterial
        if (rend.sharedMaterial != null)
        {
            if (rend.sharedMaterial.HasProperty("_BaseColor"))
            {
                c = rend.sharedMaterial.GetColor("_BaseColor");
                return true;
            }

            if (rend.sharedMaterial.HasProperty("_Color"))
            {
                c = rend.sharedMaterial.GetColor("_Color");
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The rest pose is re-captured only when no animation runs, so a dial moved by other code
    /// returns to its new place, while a press mid-animation keeps the earlier rest pose instead of
    /// a displaced one.
    /// </summary>
    private void PlayFeedbackAnim()
    {
        // чтобы откат был корректным даже если кнопка двигалась
        // (но не во время анимации: её поза — не исходная)
        if (animRoutine == null)
        {
            baseLocalPos = transform.localPosition;
            baseLocalScale = transform.localScale;
            baseLocalRot = transform.localRotation;
        }

        // Stopping the running coroutine means only one animation writes the transform, and the
        // new one starts over from the stored rest pose.
        if (animRoutine != null) StopCoroutine(animRoutine);
        animRoutine = StartCoroutine(CoFeedback());
    }

    private System.Collections.IEnumerator CoFeedback()
    {
        float dur = Mathf.Max(0.01f, animDuration);
        Vector3 scaleUp = baseLocalScale * scaleMultiplier;
        Vector3 axis = (rotateAxisLocal.sqrMagnitude < 0.0001f) ? Vector3.up : rotateAxisLocal.normalized;
        Quaternion rotDeltaLocal = Quaternion.AngleAxis(rotateDegrees, axis);

        float t = 0f;

        while (t < dur)
        {
            float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            t += dt;

            // p: 0 -> 1 -> 0
            float x = Mathf.Clamp01(t / dur);
            // Sine curve peaks midway: with dur 0.18, at t 0.09 x is 0.5 and p is 1, so the object
            // is jumpHeight higher, scaleMultiplier larger and turned the full rotateDegrees; at x
            // 1 p is back to about 0.
            float p = Mathf.Sin(x * Mathf.PI);

            Vector3 pos = baseLocalPos + Vector3.up * (jumpHeight * p);
            Vector3 scale = Vector3.Lerp(baseLocalScale, scaleUp, p);

            Quaternion rot;
            if (rotateLocal)
                rot = Quaternion.Slerp(baseLocalRot, baseLocalRot * rotDeltaLocal, p);
            else
                rot = Quaternion.Slerp(baseLocalRot, rotDeltaLocal * baseLocalRot, p);

            transform.localPosition = pos;
            transform.localScale = scale;
            transform.localRotation = rot;

            yield return null;
        }

        // финальный сброс
        transform.localPosition = baseLocalPos;
        // Exact rest values are written because the last frame's p is only approximately 0.
        transform.localScale = baseLocalScale;
        transform.localRotation = baseLocalRot;

        animRoutine = null;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(playerTag))
            playerInside = true;
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag(playerTag))
            playerInside = false;
    }
}
