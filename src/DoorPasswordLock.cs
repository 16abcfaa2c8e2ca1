/*
 * Door lock driven straight from the keyboard: while a tagged player stands in the trigger, E
 * toggles a code-entry mode in which top-row and numpad digits, Backspace and Enter edit and
 * submit a masked code. A correct code starts the open coroutine, which sets isOpen before its
 * first yield, so Update stops reading keys from then on. A wrong one shows WRONG, clears the
 * input and restores the mask after a second. Leaving the trigger cancels entry.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class DoorPasswordLock : MonoBehaviour
{
    [Header("Password Settings")]
    [SerializeField] private string correctPassword = "1234";
    [SerializeField] private int maxLength = 6;
    [SerializeField] private float openAngle = 90f;
    [SerializeField] private float openSpeed = 2f;

    [Header("Door Settings")]
    [SerializeField] private Transform doorMesh;

    [Header("UI Display")]
    [SerializeField] private TextMeshProUGUI codeDisplay;
    [SerializeField] private string idleText = "PRESS E";
    [SerializeField] private string inputPlaceholder = "____";

    private bool playerInside = false;
    /// <summary>
    /// Set by E, cleared by E again, by a correct code and by leaving the trigger; digit keys are
    /// read only while it is true.
    /// </summary>
    private bool enteringCode = false;
    private bool isOpen = false;

    private string currentInput = "";

    private Quaternion closedRotation;
    private Quaternion openRotation;

    private void Start()
    {
        if (doorMesh == null)
            doorMesh = transform;

        closedRotation = doorMesh.rotation;
        openRotation = closedRotation * Quaternion.Euler(0f, openAngle, 0f);

        SetDisplay(idleText);
    }

    private void Update()
    {
        // игрок не рядом
        if (!playerInside || isOpen) return;

        // нажали E -> начать/остановить ввод кода
        if (Input.GetKeyDown(KeyCode.E))
        {
            // Both branches empty the input, so toggling entry off and on always starts a fresh
            // code.
            enteringCode = !enteringCode;

            if (enteringCode)
            {
                currentInput = "";
                SetDisplay(inputPlaceholder);
            }
            else
            {
                currentInput = "";
                SetDisplay(idleText);
            }
        }

        // Runs in the same frame as the toggle, so a digit pressed together with E is already
        // counted.
        if (enteringCode)
        {
            HandleCodeInput();
        }
    }

    private void HandleCodeInput()
    {
        // Цифры 0–9 (верхний ряд)
        for (KeyCode k = KeyCode.Alpha0; k <= KeyCode.Alpha9; k++)
        {
            if (Input.GetKeyDown(k))
            {
                if (currentInput.Length < maxLength)
                {
                    // The key's enum name ends in its digit, e.g. Alpha7 or Keypad7 yields '7'.
                    char c = k.ToString()[k.ToString().Length - 1];
                    currentInput += c;
                    UpdateDisplayWithMask();
                }
            }
        }

        // Цифры с NumPad
        for (KeyCode k = KeyCode.Keypad0; k <= KeyCode.Keypad9; k++)
        {
            if (Input.GetKeyDown(k))
            {
                if (currentInput.Length < maxLength)
                {
                    char c = k.ToString()[k.ToString().Length - 1];
                    currentInput += c;
                    UpdateDisplayWithMask();
                }
            }
        }

        // Backspace
        if (Input.GetKeyDown(KeyCode.Backspace) && currentInput.Length > 0)
        {
            // Range syntax drops the last character: "123" becomes "12".
            currentInput = currentInput[..^1];
            UpdateDisplayWithMask();
        }

        // Enter
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            CheckPassword();
        }
    }

    private void CheckPassword()
    {
        if (currentInput == correctPassword)
        {
            SetDisplay("OK");
            // Entry mode ends here and OpenDoor sets isOpen before its first yield, so from the
            // next frame Update returns before reading any key.
            enteringCode = false;
            StartCoroutine(OpenDoor());
        }
        else
        {
            StartCoroutine(WrongCodeFeedback());
        }
    }

    private IEnumerator OpenDoor()
    {
        isOpen = true;
        float t = 0f;

        while (t < 1f)
        {
            t += Time.deltaTime * openSpeed;
            // Always swings from the Start pose; t passes 1 after about 1/openSpeed seconds and
            // Slerp clamps the overshoot.
            doorMesh.rotation = Quaternion.Slerp(closedRotation, openRotation, t);
            yield return null;
        }

        SetDisplay("OPEN");
    }

    private IEnumerator WrongCodeFeedback()
    {
        // не показываем введённый код
        SetDisplay("WRONG");
        currentInput = ""; // цифры, набранные во время паузы, — уже новый код
        yield return new WaitForSeconds(1f);
        // If the player left the trigger or pressed E during the pause, the display is not touched
        // again.
        if (enteringCode)
            UpdateDisplayWithMask();
    }

    private void SetDisplay(string text)
    {
        if (codeDisplay != null)
            codeDisplay.text = text;
    }

    private void UpdateDisplayWithMask()
    {
        if (codeDisplay == null) return;

        if (currentInput.Length == 0)
        {
            codeDisplay.text = inputPlaceholder;
            return;
        }

        // звёздочки делаются здесь, без ввода на клавиатуре
        string masked = new string('*', currentInput.Length);
        codeDisplay.text = masked;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerInside = true;
            if (!isOpen && !enteringCode)
                SetDisplay(idleText);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerInside = false;
            // Leaving cancels entry, and the display is blanked unless the door is already open,
            // where OPEN stays shown.
            enteringCode = false;
            if (!isOpen)
                SetDisplay("");
        }
    }
}
