/*
 * Hides the win panel on Awake, then listens for OnAllPartsCollected while enabled. On that event
 * it shows the panel, freezes scaled time and frees the cursor. Awake resolves the parts reference
 * before OnEnable subscribes.
 */
using UnityEngine;

public class SantaGameManager : MonoBehaviour
{
    [Header("Refs")]
    public SantaPartsManager parts;

    [Header("UI")]
    public GameObject winPanel;

    void Awake()
    {
        if (parts == null)
            parts = FindFirstObjectByType<SantaPartsManager>();

        if (winPanel != null)
            winPanel.SetActive(false);
    }

    void OnEnable()
    {
        if (parts != null)
            parts.OnAllPartsCollected += HandleWin;
    }

    void OnDisable()
    {
        if (parts != null)
            parts.OnAllPartsCollected -= HandleWin;
    }

    void HandleWin()
    {
        if (winPanel != null)
            winPanel.SetActive(true);

        // Stops everything driven by scaled time. SantaHealth's restart sets the time scale back
        // to 1.
        Time.timeScale = 0f;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
