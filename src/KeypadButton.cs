/*
 * Acts as one key of a keypad. Press sends a digit, clear or enter action to the assigned
 * DoorKeypadLock according to buttonType, then plays a short press-in animation on the visual
 * transform. SetHover scales that visual while it is hovered. The rest position and scale are
 * captured in Start, and every animation returns to them.
 */
using TMPro;
using UnityEngine;

public class KeypadButton : MonoBehaviour
{
    [Header("Button Type")]
    public KeypadButtonType buttonType;

    // Для цифр можно выбрать значение, для CLEAR/ENTER - не важно
    public string digit = "0";

    [Header("References")]
    public DoorKeypadLock keypadLock;

    [Tooltip("Visual mesh to animate. If null, uses this transform.")]
    public Transform visual; 

    [Header("Press Feedback")]
    public float pressDepth = 0.01f;
    public float pressSpeed = 20f;

    [Header("Hover Feedback")]
    public float hoverScaleMultiplier = 1.1f;

    private Vector3 defaultLocalPos;
    private Vector3 defaultLocalScale;
    private bool isPressing;
    private bool isHovered;

    void Start()
    {
        if (visual == null)
        {
            visual = transform;
        }

        defaultLocalPos = visual.localPosition;
        defaultLocalScale = visual.localScale;
    }

    public void SetHover(bool value)
    {
        // Repeated calls with the same state return early, so the scale is not reapplied every
        // frame.
        if (isHovered == value) return;

        isHovered = value;

        if (isHovered)
        {
            // Scale is always computed from the captured default, so hover changes never compound;
            // 1.1 makes the key 10 percent larger.
            visual.localScale = defaultLocalScale * hoverScaleMultiplier;
        }
        else
        {
            visual.localScale = defaultLocalScale;
        }
    }

    public void Press()
    {
        if (keypadLock == null)
            return;

        switch (buttonType)
        {
            case KeypadButtonType.Digit:
                keypadLock.PressDigit(digit);
                break;

            case KeypadButtonType.Clear:
                keypadLock.PressClear();
                break;

            case KeypadButtonType.Enter:
                keypadLock.PressEnter();
                break;
        }

        // The lock still receives every press, but a press during a running animation does not
        // restart it.
        if (!isPressing)
        {
            StartCoroutine(PressAnimation());
        }
    }

    System.Collections.IEnumerator PressAnimation()
    {
        isPressing = true;
        float t = 0f;
        // Example: pressDepth 0.01 and pressSpeed 20 move the visual 0.01 down in local Y over
        // about 0.05 s, then back over another 0.05 s.
        Vector3 target = defaultLocalPos - new Vector3(0f, pressDepth, 0f);

        while (t < 1f)
        {
            t += Time.deltaTime * pressSpeed;
            visual.localPosition = Vector3.Lerp(defaultLocalPos, target, t);
            yield return null;
        }

        t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * pressSpeed;
            visual.localPosition = Vector3.Lerp(target, defaultLocalPos, t);
            yield return null;
        }

        visual.localPosition = defaultLocalPos;
        isPressing = false;
    }
}
