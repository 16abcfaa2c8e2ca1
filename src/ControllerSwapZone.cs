using UnityEngine;

/// <summary>
/// Простая зона, которая переключает контроллеры игрока:
/// - снаружи зоны: playerController включён, gameController выключен,
///   gameRoot может быть выключен (если controlGameRoot = true).
/// - внутри зоны: нажатием на switchKey можно переключиться между
///   playerController <-> gameController, а также между playerCamera и gameCamera.
/// При выходе из зоны всё возвращается в дефолтный режим.
/// </summary>
[RequireComponent(typeof(Collider))]
public class ControllerSwapZone : MonoBehaviour
{
    [Header("Controllers")]
    [Tooltip("Скрипт контроллера игрока (например, CubeSides2DController).")]
    public MonoBehaviour playerController;

    [Tooltip("Скрипт игрового контроллера (мини-игра, пазл и т.п.).")]
    public MonoBehaviour gameController;

    [Header("Game Root Object")]
    [Tooltip("GameObject (обычно родитель мини-игры), который по умолчанию выключен.\nНЕ ДОЛЖЕН содержать Player внутри себя, если этот флаг включён.")]
    public GameObject gameRoot; 
    [Tooltip("Если true, этот скрипт будет сам включать/выключать gameRoot.\nЕсли ваш Player находится внутри gameRoot, поставьте здесь false.")]
    public bool controlGameRoot = true;

    [Header("Input & Settings")]
    [Tooltip("Клавиша для переключения контроллеров, когда игрок внутри зоны.")]
    public KeyCode switchKey = KeyCode.E;

    [Tooltip("Какой режим считается дефолтным (снаружи зоны и при выходе).")]
    public bool defaultPlayerMode = true;

    [Header("Cameras")]
    [Tooltip("Камера игрока (обычный геймплей).")]
    public Camera playerCamera;

    [Tooltip("Камера игры/мини-игры.")]
    public Camera gameCamera;

    private bool playerInside;
    private bool inGameMode;

    private enum Mode { Player, Game }

    private void Reset()
    {
        // На всякий случай делаем коллайдер триггером по умолчанию
        GetComponent<Collider>().isTrigger = true;
    }

    private void Start()
    {
        if (controlGameRoot && gameRoot != null)
        {
            // Если дефолтный режим = Player, то gameRoot должен быть выключен
            if (defaultPlayerMode)
                gameRoot.SetActive(false);
            else
                gameRoot.SetActive(true);
        }

        // Инициализация контроллеров по дефолтному состоянию
        SetMode(defaultPlayerMode ? Mode.Player : Mode.Game, force: true);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        playerInside = true;
        // Не переключаем автоматически, ждём нажатия клавиши
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        playerInside = false;
        // При выходе — возвращаем дефолтный режим
        SetMode(defaultPlayerMode ? Mode.Player : Mode.Game, force: true);
    }

    private void Update()
    {
        if (!playerInside)
            return;

        if (Input.GetKeyDown(switchKey))
        {
            // Переключаем режим между Player и Game
            Mode targetMode = inGameMode ? Mode.Player : Mode.Game;
            SetMode(targetMode);
        }
    }

    private void SetMode(Mode mode, bool force = false)
    {
        bool wantGame = (mode == Mode.Game);

        inGameMode = wantGame;

        // --- GameRoot control ---
        if (wantGame)
        {
            // В игровой режим: включаем gameRoot (если задан и controlGameRoot = true)
            if (controlGameRoot && gameRoot != null)
            {
                if (!gameRoot.activeSelf)
                    gameRoot.SetActive(true);
            }
        }
        else
        {
            // В Player-mode: выключаем gameController и gameRoot (если controlGameRoot = true)
            if (gameController != null)
                gameController.enabled = false;

            if (controlGameRoot && gameRoot != null)
            {
                if (gameRoot.activeSelf)
                    gameRoot.SetActive(false);
            }
        }


        // --- Controllers ---
        if (wantGame)
        {
            // Включаем игровой контроллер, выключаем контроллер игрока
            if (gameController != null)
                gameController.enabled = true;

            if (playerController != null)
                playerController.enabled = false;

            // Камеры: игровая активна, поэтому отключаем PlayerCamera
            if (playerCamera != null)
                playerCamera.gameObject.SetActive(false);

            if (gameCamera != null)
                gameCamera.gameObject.SetActive(true);
        }
        else
        {
            // В Player-mode выключаем gameController
            if (gameController != null)
                gameController.enabled = false;

            // Player controller
            if (playerController != null)
                playerController.enabled = true;

            // Камеры: Player активна, Game выключается
            if (playerCamera != null)
                playerCamera.gameObject.SetActive(true);

            if (gameCamera != null)
                gameCamera.gameObject.SetActive(false);
        }


        // Для дебага:
        Debug.Log(
            $"[ControllerSwapZone:{name}] Mode = {(wantGame ? "GAME" : "PLAYER")}, " +
            $"playerController.enabled = {(playerController != null && playerController.enabled)}, " +
            $"gameController.enabled = {(gameController != null && gameController.enabled)}"
        );
    }
}
