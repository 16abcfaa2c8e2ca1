/*
 * Activates a target once it has been lit without a break for requiredLitSeconds: a beam calls
 * MarkLitThisFrame, and Update consumes that flag once per frame, adding frame time while lit and
 * resetting the timer on any unlit frame.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class LightTarget : MonoBehaviour
{
    [Header("Colors")]
    [SerializeField] private Color defaultColor = Color.gray;
    [SerializeField] private Color activatedColor = Color.yellow;

    [Header("Light Activation")]
    [Tooltip("How many seconds the light must stay on this target to activate it.")]
    [SerializeField] private float requiredLitSeconds = 2.0f;

    [Tooltip("If true, stays activated forever once reached requiredLitSeconds.")]
    [SerializeField] private bool stayActivated = true;

    private Renderer rend;

    private float litTimer = 0f;
    private bool isActivated = false;
    /// <summary>
    /// Cleared at the end of every Update, so a beam must set it each frame; with 2 s at 60 fps
    /// about 120 consecutive lit frames are needed.
    /// </summary>
    private bool litThisFrame = false;

    private void Awake()
    {
        rend = GetComponent<Renderer>();
    }

    private void Start()
    {
        SetColor(defaultColor);
    }

    private void Update()
    {
        if (isActivated && stayActivated)
        {
            // A permanently activated target only drains the flag and stops counting.
            litThisFrame = false;
            return;
        }

        if (litThisFrame)
        {
            // Луч попадает на цель
            litTimer += Time.deltaTime;

            // Когда дошли до порога — активируем
            if (!isActivated && litTimer >= requiredLitSeconds)
            {
                isActivated = true;
                SetColor(activatedColor);
            }
        }
        else
        {
            // Луч СЕЙЧАС не попадает
            if (!isActivated)
            {
                // сброс, если луч ушёл
                litTimer = 0f;
            }
            else
            {
                // без stayActivated цель гаснет, когда луч ушёл
                ResetActivation();
            }
        }

        // сбрасываем флаг до следующего кадра
        litThisFrame = false;
    }

    public void MarkLitThisFrame()
    {
        litThisFrame = true;
    }

    public bool IsActivated => isActivated;

    public void ResetActivation()
    {
        isActivated = false;
        litTimer = 0f;
        SetColor(defaultColor);
    }

    private void SetColor(Color c)
    {
        // material returns this renderer's own instance, so other objects sharing the material
        // keep their color.
        if (rend != null)
            rend.material.color = c;
    }
}
