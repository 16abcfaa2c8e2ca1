/*
 * Shows and hides an info panel from its buttons and a toggle key, optionally pausing time,
 * freeing the cursor and locking player input while the panel is open. Open records the time scale
 * it finds so that Close can put back exactly that value; a game already paused at 0 therefore
 * stays paused, with its cursor free. Toggle keeps Open and Close alternating, and each of them
 * adds or removes one input lock on the player controller.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameInfoUI : MonoBehaviour
{
    [Header("Panel (drag)")]
    public GameObject infoPanel;

    [Header("Buttons (drag)")]
    public Button closeButton;
    public Button restartButton;

    [Header("Behavior")]
    public bool showOnStart = true;
    public KeyCode toggleKey = KeyCode.Escape;

    [Tooltip("If true, Time.timeScale = 0 while open.")]
    public bool pauseWhileOpen = true;

    [Tooltip("If true, cursor unlocks while open and locks when closed.")]
    public bool manageCursor = true;

    [Header("Player Lock (optional)")]
    public SantaController playerController;

    private bool isOpen;
    private float resumeTimeScale = 1f; // 0 when a win or lose screen had paused the game

    void Awake()
    {
        // Without an assigned panel, closing hides this component's own GameObject, which also
        // stops its Update and the toggle key.
        if (infoPanel == null)
            infoPanel = gameObject;

        if (playerController == null)
            playerController = FindFirstObjectByType<SantaController>();

        // Hook buttons
        if (closeButton != null)
        {
            // Removing before adding leaves at most one runtime copy of this listener on the
            // button.
            closeButton.onClick.RemoveListener(Toggle);
            closeButton.onClick.AddListener(Toggle);
        }

        if (restartButton != null)
        {
            restartButton.onClick.RemoveListener(RestartScene);
            restartButton.onClick.AddListener(RestartScene);
        }
    }

    void Start()
    {
        if (showOnStart)
            Open();
        else
            CloseImmediate();
    }

    void Update()
    {
        if (Input.GetKeyDown(toggleKey))
            Toggle();
    }

    public void Toggle()
    {
        if (isOpen) Close();
        else Open();
    }

    public void Open()
    {
        isOpen = true;
        resumeTimeScale = Time.timeScale;

        if (infoPanel != null)
            infoPanel.SetActive(true);

        if (pauseWhileOpen)
            Time.timeScale = 0f;

        if (manageCursor)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        if (playerController != null)
            playerController.AddInputLock();
    }

    public void Close()
    {
        isOpen = false;

        if (infoPanel != null)
            infoPanel.SetActive(false);

        if (pauseWhileOpen)
            Time.timeScale = resumeTimeScale;

        // A recorded time scale of zero means the game was already paused when the panel opened,
        // so the cursor is left free.
        if (manageCursor && resumeTimeScale > 0f)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        if (playerController != null)
            playerController.RemoveInputLock();
    }

    // Used for startup (avoid timeScale weirdness)
    private void CloseImmediate()
    {
        isOpen = false;
        if (infoPanel != null)
            infoPanel.SetActive(false);
    }

    void OnDestroy()
    {
        // Safety: never leave the game frozen
        if (pauseWhileOpen && Time.timeScale == 0f)
            Time.timeScale = 1f;
    }

    public void RestartScene()
    {
        // Time.timeScale is global and carries over scene loads, so without this a paused game
        // would restart frozen.
        Time.timeScale = 1f; // safety
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
