/*
 * Runs a one-player flap-and-fall round on a Rigidbody: the player waits on the play line behind a
 * start panel, an optional 3-2-1-GO countdown runs, then gravity switches on and each Space or
 * left click resets vertical speed and adds an upward impulse. Falling below minY or hitting an
 * Obstacle-tagged collider ends the round with the game-over panel, while entering the win-tagged
 * trigger flies the player to the camera and then shows the win panel. The flags hasStarted,
 * isAlive, isCountingDown and isWinning gate input and physics callbacks. IsGameRunning exposes
 * them through the static Instance, so obstacle movers stand still outside a live round. Panels
 * scale in and out in coroutines on unscaled time, so they still animate when controlGlobalTime
 * has frozen Time.timeScale.
 */
using System.Collections;
using UnityEngine;
using TMPro;                      // TextMeshPro

[RequireComponent(typeof(Rigidbody))]
public class FlappyPlayer3D : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake and cleared in OnDisable only when it still points at this
    /// object; ObstacleMover3D reads it to decide whether obstacles may move.
    /// </summary>
    public static FlappyPlayer3D Instance { get; private set; }
    /// <summary>
    /// True only from StartGameImmediately until a death or win; false on the start panel, during
    /// the countdown and through the whole win flight, which blocks collisions, triggers and flap
    /// input in those phases.
    /// </summary>
    public bool IsGameRunning => hasStarted && isAlive && !isWinning;

    [Header("Jump")]
    public float flapForce = 7f;

    [Header("Limits")]
    public float minY = -6f;

    [Header("X Position Control")]
    [Tooltip("Фиксировать ли игрока по X (как классический Flappy).")]
    public bool lockXPosition = true;

    [Tooltip("Фиксированная X-позиция игрока, если lockXPosition = true.")]
    public float fixedX = -3f;

    [Header("Win Trigger")]
    [Tooltip("Тег триггера, при столкновении с которым запускается победа.")]
    public string winTriggerTag = "Win";

    [Tooltip("Сколько секунд лететь к камере перед Win-панелью.")]
    public float flyToCameraDuration = 1.5f;

    [Tooltip("Дополнительный сдвиг от позиции камеры (0 = прямо в позицию камеры).")]
    public Vector3 flyOffsetFromCamera = Vector3.zero;

    [Header("Camera")]
    [Tooltip("Камера, относительно которой игрок выравнивается при победе (мы её не включаем/выключаем, только используем позицию/ротейшн).")]
    public Camera gameCamera;

    [Header("Global Time Control")]
    [Tooltip(
        "Если true — скрипт будет ставить Time.timeScale = 0 при паузе/старте/победе.\n" +
        "Отключи это (false), если Flappy используется как мини-игра внутри большого уровня."
    )]
    public bool controlGlobalTime = false;

    [Header("UI / Panels")]
    [Tooltip("Время анимации появления/исчезновения панелей.")]
    public float panelAnimDuration = 0.25f;

    [Tooltip("Стартовое меню с кнопкой Start.")]
    public AnimatedPanel startPanel = new AnimatedPanel();

    [Tooltip("Панель поражения с кнопкой Retry.")]
    public AnimatedPanel gameOverPanel = new AnimatedPanel();

    [Tooltip("Панель победы (Win Canvas).")]
    public AnimatedPanel winPanel = new AnimatedPanel();

    [Header("Obstacles / Spawner")]
    [Tooltip("Сюда перетащи ObstacleSpawner3D из сцены.")]
    public ObstacleSpawner3D obstacleSpawner;

    [Header("Animation")]
    [Tooltip("Animator с двумя клипами: Basic (по умолчанию) и Fly (по триггеру).")]
    public Animator animator;

    [Tooltip("Имя триггера, который запускает анимацию взмаха.")]
    public string flyTriggerName = "Fly";

    [Header("Countdown (TMP)")]
    [Tooltip("Использовать ли отсчёт 3-2-1-GO перед стартом игры.")]
    public bool useCountdown = true;

    [Tooltip("TextMeshPro для отображения 3-2-1-GO.")]
    public TMP_Text countdownText;

    private Rigidbody rb;
    /// <summary>
    /// Starts true but Awake sets it false; only StartGameImmediately makes it true.
    /// </summary>
    private bool isAlive = true;
    private bool hasStarted = false;
    private bool isCountingDown = false;
    private bool isWinning = false;

    /// <summary>
    /// Captured in Awake and restored by each reset, after which X is snapped to fixedX when locked
    /// and Z to 0.
    /// </summary>
    private Vector3 initialPosition;
    private Quaternion initialRotation;

    [System.Serializable]
    public class AnimatedPanel
    {
        public GameObject panel;
        /// <summary>
        /// The running show or hide coroutine for this panel, kept so a new animation can stop it;
        /// AnimatePanel sets it back to null when it finishes.
        /// </summary>
        [HideInInspector] public Coroutine currentAnim;
        /// <summary>
        /// Full-size scale that SetupPanel reads from the scale set in the scene; every show
        /// animation grows from zero back to it.
        /// </summary>
        [HideInInspector] public Vector3 originalScale = Vector3.one;
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning("[FlappyPlayer3D] Multiple instances in scene, overwriting Instance.");
        }
        Instance = this;

        rb = GetComponent<Rigidbody>();

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        initialPosition = transform.position;
        initialRotation = transform.rotation;

        // Gravity stays off until a round starts, so the player hangs still on the start panel and
        // during the countdown; Z position and all rotation are locked so physics moves it only in
        // X and Y.
        rb.useGravity = false;
        rb.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;

        if (controlGlobalTime)
        {
            Time.timeScale = 0f;
        }

        // Each panel's scale is recorded before a hidden panel is shrunk to zero, so originalScale
        // holds the real size; the start panel is the only one left visible.
        SetupPanel(startPanel,   true);
        SetupPanel(gameOverPanel, false);
        SetupPanel(winPanel,      false);

        if (countdownText != null)
        {
            countdownText.gameObject.SetActive(false);
        }

        // With hasStarted and isAlive both false, Update keeps pinning the player to the play line
        // but ignores flap input until OnStartButton runs.
        isAlive      = false;
        hasStarted   = false;
        isCountingDown = false;
        isWinning      = false;
    }

    private void OnDisable()
    {
        if (Instance == this)
            Instance = null;

        // Restores normal time so a frozen timeScale does not outlive this object.
        if (controlGlobalTime)
        {
            Time.timeScale = 1f;
        }
    }

    private void SetupPanel(AnimatedPanel p, bool visible)
    {
        if (p == null || p.panel == null) return;

        Transform t = p.panel.transform;
        p.originalScale = t.localScale;

        if (visible)
        {
            SetActiveRecursive(p.panel, true);
            t.localScale = p.originalScale;
        }
        else
        {
            t.localScale = Vector3.zero;
            SetActiveRecursive(p.panel, false);
        }
    }

    private void Update()
    {
        // PC-хоткеи:
        //  - Enter → Start (если активна стартовая панель)
        //  - Enter → Retry/Win (если активна панель поражения/победы)
        if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && !isCountingDown && !isWinning)
        {
            // activeSelf stays true until a hide animation has shrunk the panel to zero, so a
            // panel that is still closing counts as active here.
            bool startPanelActive    = startPanel.panel != null && startPanel.panel.activeSelf;
            bool gameOverPanelActive = gameOverPanel.panel != null && gameOverPanel.panel.activeSelf;
            bool winPanelActive      = winPanel.panel != null && winPanel.panel.activeSelf;

            // The start panel takes priority if several are active; game-over and win both lead to
            // a fresh round through the same start path.
            if (startPanelActive)
            {
                OnStartButton();
                return;
            }
            else if (gameOverPanelActive || winPanelActive)
            {
                OnRetryButton();
                return;
            }
        }

        // After a death or a win the player stays where the round left it: on the play line, or
        // at the camera after the win flight.
        if (hasStarted && !isAlive)
            return;

        // Z всегда залочен, только Y свободен
        Vector3 pos = transform.position;
        // Also runs on the start panel and during the countdown, so the player waits on the play
        // line behind the panels.
        pos.z = 0f;

        // X может быть залочен (классический Flappy) или свободен
        if (lockXPosition)
        {
            pos.x = fixedX;
        }

        transform.position = pos;

        // Velocity clamping, flapping and the floor check run only during a live round.
        if (!IsGameRunning)
            return;

        // Если X залочен, обнуляем горизонтальную скорость; Z обнуляем всегда
        if (lockXPosition)
        {
            // With X locked the position is already pinned every frame, so horizontal velocity is
            // cleared as well; Z velocity is always cleared to match the frozen Z position.
            rb.linearVelocity = new Vector3(0f, rb.linearVelocity.y, 0f);
        }
        else
        {
            rb.linearVelocity = new Vector3(rb.linearVelocity.x, rb.linearVelocity.y, 0f);
        }

        // Прыжок + анимация взмаха
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))
        {
            Flap();
            PlayFlyAnimation();
        }

        // НИЖНИЙ КРИТИЧЕСКИЙ КРАЙ → проигрыш
        if (transform.position.y < minY)
        {
            // minY acts as an invisible floor; gravity is on only during a round, so this cannot
            // fire on the start panel.
            Die();
        }
    }

    private void Flap()
    {
        // Clearing vertical speed first makes every flap give the same rise: an impulse adds
        // flapForce divided by the Rigidbody mass, so with 7 and a mass of 1 the player leaves at
        // 7 units per second upward, whether it was falling fast or already rising.
        Vector3 v = rb.linearVelocity;
        v.y = 0f;
        rb.linearVelocity = v;

        rb.AddForce(Vector3.up * flapForce, ForceMode.Impulse);
    }

    private void PlayFlyAnimation()
    {
        if (animator == null) return;
        if (string.IsNullOrEmpty(flyTriggerName)) return;

        // сбрасываем на случай, если предыдущая анимация ещё не успела
        animator.ResetTrigger(flyTriggerName);
        animator.SetTrigger(flyTriggerName);
    }

    private void OnCollisionEnter(Collision other)
    {
        // Contacts during the countdown, the win flight or after death are ignored; only colliders
        // tagged Obstacle kill.
        if (!IsGameRunning) return;

        if (other.collider.CompareTag("Obstacle"))
        {
            Die();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!IsGameRunning)
            return;

        if (other.CompareTag(winTriggerTag))
        {
            WinGame();
        }
    }

    private void Die()
    {
        // Stops a second death from a later contact in the same round, and stops a death while the
        // win flight runs.
        if (!isAlive || isWinning)
            return;

        isAlive = false;

        // Stopping the body and switching gravity off leaves the player where it died; Update
        // returns early once hasStarted is true and isAlive is false, so it is not moved again.
        rb.linearVelocity = Vector3.zero;
        rb.useGravity = false;

        if (controlGlobalTime)
        {
            Time.timeScale = 0f;
        }

        ShowPanel(gameOverPanel);
    }

    public void WinGame()
    {
        // Public, but it acts only during a live round, so a second trigger or call during the
        // flight does nothing.
        if (!IsGameRunning)
            return;

        StartCoroutine(WinSequence());
    }

    private IEnumerator WinSequence()
    {
        // isWinning stays true for the whole flight, which blocks Enter, Start and Die; isAlive
        // false makes Update leave the transform to this coroutine.
        isWinning = true;
        isAlive   = false;

        rb.linearVelocity = Vector3.zero;
        rb.useGravity     = false;

        if (controlGlobalTime)
        {
            Time.timeScale = 0f;
        }

        // Without a camera the flight is skipped and the win panel shows at once.
        if (gameCamera != null)
        {
            Vector3 startPos = transform.position;
            Quaternion startRot = transform.rotation;

            // The target is read once here, so camera motion during the flight is not followed.
            Vector3 targetPos = gameCamera.transform.position + flyOffsetFromCamera;
            Quaternion targetRot = gameCamera.transform.rotation;

            float t = 0f;
            // Unscaled time keeps the flight moving even though timeScale may have just been set
            // to 0.
            while (t < flyToCameraDuration)
            {
                t += Time.unscaledDeltaTime;
                float k = Mathf.Clamp01(t / flyToCameraDuration);

                // Smoothstep easing: k of 0.25 becomes 0.15625 and 0.5 stays 0.5, so the move
                // starts and ends slowly.
                k = k * k * (3f - 2f * k);

                transform.position = Vector3.Lerp(startPos, targetPos, k);
                transform.rotation = Quaternion.Slerp(startRot, targetRot, k);

                yield return null;
            }

            // Also covers a flyToCameraDuration of 0 or less, where the loop never runs and the
            // player jumps straight to the camera.
            transform.position = targetPos;
            transform.rotation = targetRot;
        }

        ShowPanel(winPanel);
        // Clearing isWinning only after the panel starts to show is what lets Enter and Start act
        // again.
        isWinning = false;
    }

    private void ResetBirdState()
    {
        // Stops any countdown, win flight or panel animation still running; a panel left part way
        // through is then shrunk from its current scale by HidePanel.
        StopAllCoroutines();

        if (controlGlobalTime)
        {
            Time.timeScale = 1f;
        }

        // All flags false and gravity off, so the player waits on the play line exactly as it did
        // after Awake.
        isAlive        = false;
        hasStarted     = false;
        isCountingDown = false;
        isWinning      = false;

        rb.useGravity = false;
        rb.linearVelocity = Vector3.zero;

        transform.position = initialPosition;
        transform.rotation = initialRotation;

        Vector3 pos = transform.position;
        pos.z = 0f;
        if (lockXPosition)
        {
            pos.x = fixedX;
        }
        transform.position = pos;

        if (countdownText != null)
        {
            countdownText.gameObject.SetActive(false);
        }

        if (obstacleSpawner != null)
        {
            // Obstacles are cleared again inside SpawnPattern when the round actually starts.
            obstacleSpawner.ClearObstacles();
        }
    }

    public void OnStartButton()
    {
        // Ignored while a countdown or win flight runs, so repeated clicks cannot stack
        // countdowns.
        if (isCountingDown || isWinning)
            return;

        ResetBirdState();

        HidePanel(startPanel);
        HidePanel(gameOverPanel);
        HidePanel(winPanel);

        // The countdown needs a text to show; without one the round starts in this same frame.
        if (useCountdown && countdownText != null)
        {
            StartCoroutine(StartGameCountdown());
        }
        else
        {
            StartGameImmediately();
        }
    }

    public void OnRetryButton()
    {
        // Retry does exactly what Start does: a full reset followed by a new countdown.
        OnStartButton();
    }

    /// <summary>
    /// Takes about 3.8 seconds of real time: three 1-second numbers, then 0.8 seconds of GO, with
    /// each wait rounding up to whole frames.
    /// </summary>
    private IEnumerator StartGameCountdown()
    {
        isCountingDown = true;

        if (controlGlobalTime)
        {
            // When time is controlled it stays frozen through the countdown, which is why the
            // waits below count unscaled time.
            Time.timeScale = 0f;
        }

        if (countdownText != null)
            countdownText.gameObject.SetActive(true);

        float stepDuration = 1f;
        float goDuration   = 0.8f;

        int[] numbers = { 3, 2, 1 };

        for (int i = 0; i < numbers.Length; i++)
        {
            if (countdownText != null)
            {
                countdownText.text = numbers[i].ToString();
            }

            float t = 0f;
            while (t < stepDuration)
            {
                t += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        if (countdownText != null)
        {
            countdownText.text = "GO!";
        }

        float goT = 0f;
        while (goT < goDuration)
        {
            goT += Time.unscaledDeltaTime;
            yield return null;
        }

        if (countdownText != null)
        {
            countdownText.gameObject.SetActive(false);
        }

        isCountingDown = false;
        // isCountingDown is cleared before the start, so the Enter hotkey works again once the
        // round runs.
        StartGameImmediately();
    }

    private void StartGameImmediately()
    {
        // IsGameRunning becomes true here, which releases the obstacle movers and flap input in
        // the same frame the obstacles are spawned.
        hasStarted     = true;
        isAlive        = true;
        rb.useGravity  = true;

        if (controlGlobalTime)
        {
            Time.timeScale = 1f;
        }

        if (obstacleSpawner != null)
        {
            // Obstacles are placed ahead of the player's current X, which Update has already
            // pinned to fixedX when X is locked.
            obstacleSpawner.SpawnPattern(transform);
        }

        // Repeats the hides from OnStartButton; HidePanel skips any panel that is already
        // inactive.
        HidePanel(gameOverPanel);
        HidePanel(winPanel);
    }

    private void ShowPanel(AnimatedPanel p)
    {
        if (p == null || p.panel == null) return;

        // Stopping the running animation first keeps a show and a hide from fighting over the same
        // scale.
        if (p.currentAnim != null)
            StopCoroutine(p.currentAnim);

        p.currentAnim = StartCoroutine(AnimatePanel(p, true));
    }

    private void HidePanel(AnimatedPanel p)
    {
        if (p == null || p.panel == null) return;
        // A panel that is already inactive is left alone, so hiding it again starts no coroutine.
        if (!p.panel.activeSelf) return;

        if (p.currentAnim != null)
            StopCoroutine(p.currentAnim);

        p.currentAnim = StartCoroutine(AnimatePanel(p, false));
    }

    private IEnumerator AnimatePanel(AnimatedPanel p, bool show)
    {
        if (p.panel == null) yield break;

        Transform t = p.panel.transform;

        // A duration of 0 or less switches the panel instantly instead of dividing by it below.
        if (panelAnimDuration <= 0f)
        {
            if (show)
            {
                SetActiveRecursive(p.panel, true);
                t.localScale = p.originalScale;
            }
            else
            {
                t.localScale = Vector3.zero;
                SetActiveRecursive(p.panel, false);
            }

            p.currentAnim = null;
            yield break;
        }

        Vector3 from;
        Vector3 to;

        if (show)
        {
            // A show always restarts from zero scale, even if a hide was cut off part way.
            SetActiveRecursive(p.panel, true);
            from = Vector3.zero;
            to   = p.originalScale;
        }
        else
        {
            // A hide shrinks from wherever the panel is now, so a half-shown panel closes without
            // a jump.
            from = t.localScale;
            to   = Vector3.zero;
        }

        float time = 0f;
        while (time < panelAnimDuration)
        {
            // Unscaled time lets panels animate while timeScale is 0.
            time += Time.unscaledDeltaTime;
            float k = Mathf.Clamp01(time / panelAnimDuration);

            k = k * k * (3f - 2f * k);

            t.localScale = Vector3.Lerp(from, to, k);
            yield return null;
        }

        t.localScale = to;

        if (!show)
        {
            // Deactivation waits until the panel has shrunk to zero, so the whole hide stays
            // visible.
            SetActiveRecursive(p.panel, false);
        }

        p.currentAnim = null;
    }

    /// <summary>
    /// Sets the active flag of every descendant as well as the root, so children that were turned
    /// off in the scene are switched on by a show.
    /// </summary>
    private void SetActiveRecursive(GameObject go, bool active)
    {
        if (go == null) return;

        go.SetActive(active);

        foreach (Transform child in go.transform)
        {
            if (child == null) continue;
            SetActiveRecursive(child.gameObject, active);
        }
    }
}
