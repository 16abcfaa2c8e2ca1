/*
 * Holds the scene's game-over state behind a static Instance that EnemyStats and PlayerHealth call
 * into. ShowWin and ShowLose each latch _gameOver, show their own panel and apply the shared pause
 * and cursor settings. Once the state is latched, Update watches for the restart key and loads a
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameUIManager : MonoBehaviour
{
    public static GameUIManager Instance { get; private set; }

    [Header("UI Panels")]
    [Tooltip("Панель победы (Win).")]
    public GameObject winPanel;

    [Tooltip("Панель поражения (Lose).")]
    public GameObject losePanel;

    [Header("Game Over Behaviour")]
    [Tooltip("Ставить Time.timeScale = 0 при победе/поражении.")]
    public bool pauseOnGameOver = true;

    [Tooltip("Разлочить курсор и сделать видимым при победе/поражении.")]
    public bool unlockCursorOnGameOver = true;

    [Header("Restart Settings")]
    [Tooltip("Можно ли перезапускать сцену по клавише.")]
    public bool allowRestartWithKey = true;

    [Tooltip("Клавиша для рестарта.")]
    public KeyCode restartKey = KeyCode.R;

    [Tooltip("Имя сцены для рестарта. Если пусто — перезагружаем текущую.")]
    public string restartSceneName = "";

    private bool _gameOver;

    private void Awake()
    {
        // A second copy destroys its whole GameObject and returns early, so the first instance
        // keeps its panels and state.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Прячем обе панели при старте
        if (winPanel != null) winPanel.SetActive(false);
        if (losePanel != null) losePanel.SetActive(false);

        _gameOver = false;
        // The time scale is reset here, so a scene reloaded after a paused game-over starts
        // running.
        Time.timeScale = 1f;
    }

    public void ShowWin()
    {
        // The first call wins: after a win, a later ShowLose does nothing, and the reverse holds
        // too.
        if (_gameOver) return;
        _gameOver = true;

        if (winPanel != null)
            winPanel.SetActive(true);

        ApplyGameOverCommon();
    }

    public void ShowLose()
    {
        if (_gameOver) return;
        _gameOver = true;

        if (losePanel != null)
            losePanel.SetActive(true);

        ApplyGameOverCommon();
    }

    private void ApplyGameOverCommon()
    {
        if (pauseOnGameOver)
        {
            Time.timeScale = 0f;
        }

        if (unlockCursorOnGameOver)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    private void Update()
    {
        if (!_gameOver) return;
        if (!allowRestartWithKey) return;

        if (Input.GetKeyDown(restartKey))
        {
            // Восстанавливаем timeScale перед рестартом, чтобы сцена грузилась нормально
            Time.timeScale = 1f;

            string sceneName = restartSceneName;
            // A null or empty name falls back to the active scene, so the default setting reloads
            // the current level.
            if (string.IsNullOrEmpty(sceneName))
            {
                sceneName = SceneManager.GetActiveScene().name;
            }

            SceneManager.LoadScene(sceneName);
        }
    }
}
