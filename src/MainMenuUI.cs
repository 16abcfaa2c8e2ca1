/*
 * Drives a two-panel main menu: Awake wires the four buttons and shows the main panel with the
 * options panel hidden. The options and back buttons swap which panel is active, start loads the
 * game scene by name, and quit closes the application. Any button or panel left unassigned is
 * skipped.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuUI : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField] private GameObject mainPanel;
    [SerializeField] private GameObject optionsPanel;

    [Header("Game Scene")]
    [SerializeField] private string gameSceneName = "GameScene";

    [Header("Buttons")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button optionsButton;
    [SerializeField] private Button quitButton;
    [SerializeField] private Button optionsBackButton;

    private void Awake()
    {
        if (startButton != null)
            startButton.onClick.AddListener(OnStartPressed);

        if (optionsButton != null)
            optionsButton.onClick.AddListener(OnOptionsPressed);

        if (quitButton != null)
            quitButton.onClick.AddListener(OnQuitPressed);

        if (optionsBackButton != null)
            optionsBackButton.onClick.AddListener(OnOptionsBackPressed);

        // стартовое состояние панелей
        if (mainPanel != null)
            mainPanel.SetActive(true);

        if (optionsPanel != null)
            optionsPanel.SetActive(false);
    }

    private void OnStartPressed()
    {
        // An empty name only logs a warning; any other name goes straight to SceneManager.
        if (!string.IsNullOrEmpty(gameSceneName))
        {
            SceneManager.LoadScene(gameSceneName);
        }
        else
        {
            Debug.LogWarning("MainMenuUI: Game scene name is empty!");
        }
    }

    private void OnOptionsPressed()
    {
        if (mainPanel != null)
            mainPanel.SetActive(false);

        if (optionsPanel != null)
            optionsPanel.SetActive(true);
    }

    private void OnQuitPressed()
    {
        // Application.Quit has no effect when run inside the Unity editor.
        Application.Quit();
    }

    private void OnOptionsBackPressed()
    {
        if (optionsPanel != null)
            optionsPanel.SetActive(false);

        if (mainPanel != null)
            mainPanel.SetActive(true);
    }
}
