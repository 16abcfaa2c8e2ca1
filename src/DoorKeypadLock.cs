/*
 * Keypad lock whose public press methods build a digit string, show it masked, and on confirm
 * either swing the door open or flash a wrong message and clear the input. Each press method is
 * ignored while a result sequence runs and, with lockAfterOpen, once the door is open. Both
 * sequences are coroutines that set isAnimating first and clear it at their end.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class DoorKeypadLock : MonoBehaviour
{
    [Header("Password Settings")]
    [SerializeField] private string correctCode = "2580";
    [SerializeField] private int maxLength = 6;
    [SerializeField] private float openAngle = 90f;
    [SerializeField] private float openSpeed = 2f;

    [Header("Door Settings")]
    [SerializeField] private Transform doorMesh;

    [Header("Display")]
    [SerializeField] private TMP_Text displayText;
    [SerializeField] private string idleText = "ENTER CODE";
    [SerializeField] private string emptyText = "____";

    [Header("Behaviour")]
    [SerializeField] private bool lockAfterOpen = true;

    private string currentInput = "";
    private bool isOpen = false;
    private bool isAnimating = false;

    private Quaternion closedRotation;
    private Quaternion openRotation;

    private void Start()
    {
        if (doorMesh == null)
            doorMesh = transform;

        closedRotation = doorMesh.rotation;
        // Right-multiplying turns the door openAngle degrees about its own up axis from the pose
        // it has at Start.
        openRotation = closedRotation * Quaternion.Euler(0f, openAngle, 0f);

        if (displayText != null)
            displayText.text = idleText;
    }

    // Нажатие цифр 0–9
    public void PressDigit(string digit)
    {
        if (isAnimating) return;
        if (isOpen && lockAfterOpen) return;

        // Length is checked before appending, so single-character digits stop input at maxLength
        // characters and further presses are dropped.
        if (currentInput.Length >= maxLength)
            return;

        currentInput += digit;
        UpdateDisplay();
    }

    // Нажатие сброса (очистить ввод)
    public void PressClear()
    {
        if (isAnimating) return;
        if (isOpen && lockAfterOpen) return;

        currentInput = "";
        UpdateDisplay();
    }

    // Нажатие Enter (подтвердить код)
    public void PressEnter()
    {
        if (isAnimating) return;
        if (isOpen && lockAfterOpen) return;

        if (currentInput == correctCode)
        {
            StartCoroutine(OpenSequence());
        }
        else
        {
            StartCoroutine(WrongSequence());
        }
    }

    private void UpdateDisplay()
    {
        if (displayText == null) return;

        if (string.IsNullOrEmpty(currentInput))
        {
            displayText.text = emptyText;
            return;
        }

        // One asterisk per entered character, e.g. three digits give ***, so the code itself never
        // appears.
        string masked = new string('*', currentInput.Length);
        displayText.text = masked;
    }

    private IEnumerator OpenSequence()
    {
        isAnimating = true;

        if (displayText != null)
            displayText.text = "OK";

        yield return new WaitForSeconds(0.4f);

        // Анимация открытия двери (с текущего положения: уже открытая дверь не захлопывается)
        float t = 0f;
        // Starting from the current rotation means re-entering the code with lockAfterOpen off
        // leaves an already open door in place.
        Quaternion fromRotation = doorMesh.rotation;

        while (t < 1f)
        {
            // t reaches 1 after about 1/openSpeed seconds, 0.5 s at the default 2; Slerp clamps t,
            // so the last frame lands on openRotation.
            t += Time.deltaTime * openSpeed;
            doorMesh.rotation = Quaternion.Slerp(fromRotation, openRotation, t);
            yield return null;
        }

        isOpen = true;
        isAnimating = false;

        if (displayText != null)
            displayText.text = "OPEN";
    }

    private IEnumerator WrongSequence()
    {
        isAnimating = true;

        if (displayText != null)
            displayText.text = "WRONG";

        yield return new WaitForSeconds(0.7f);

        // Input is cleared only after the pause, and presses during it are ignored because
        // isAnimating is still set.
        currentInput = "";
        UpdateDisplay();

        isAnimating = false;
    }
}
