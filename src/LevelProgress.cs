// LevelProgress.cs
using System.Collections;
using UnityEngine;

/// <summary>
/// Controls game state and UI for a single level:
/// - Start panel (who demands Start trigger)
/// - Respawns per SIDE (2..6)
/// - Win panel (when finishing the level)
/// - UI panel animation via scale curves (scripted)
/// - Optional fade + delay on respawn
/// - Optional win-move: player smoothly moves towards the camera on finish
/// Attach to an empty GameObject in the scene (e.g. "LevelProgress").
/// </summary>
[DisallowMultipleComponent]
public class LevelProgress : MonoBehaviour
{
    [Header("UI")]
    [Tooltip("Panel with Start button (shown when Start trigger is hit).")]
    public GameObject startCanvas;

    [Tooltip("Panel shown after win (no restart here).")]
    public GameObject winCanvas;

    [Header("UI Animation (scripted)")]
    [Tooltip("How long to show/hide UI panels.")]
    public float uiAnimationDuration = 0.35f;

    [Tooltip("Scale curve for UI pop-up.")]
    public AnimationCurve uiAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Tooltip("Scale when hidden.")]
    public Vector3 uiHiddenScale = new Vector3(0.7f, 0.7f, 0.7f);

    [Tooltip("Scale when fully shown.")]
    public Vector3 uiShownScale = Vector3.one;

    [Header("Player")]
    [Tooltip("Cube controller script.")]
    public CubeSides2DController playerController;

    public bool freezePlayerOnWin = true;

    [Header("Spawns per side")]
    [Tooltip("Spawn points per side index (0..N-1). Size must >= number of sides.")]
    public Transform[] sideSpawnPoints;

    /// <summary>
    /// Used for the initial spawn and for StartGameButton, and as the fallback whenever DoTeleport
    /// receives an out-of-range side.
    /// </summary>
    public int defaultSideIndex = 0;

    // State
    private bool started = false;
    private bool finished = false;
    private bool isRespawning = false;

    // Coroutines
    private Coroutine winMoveRoutine;
    private Coroutine startPanelRoutine;
    private Coroutine winPanelRoutine;

    // --- Respawn FX ---
    [Header("Respawn FX")]
    public bool useFadeOnRespawn = true;   // use ScreenFader for black fade
    public float respawnDelayBeforeFade = 0.05f;  // small delay before fading
    public float respawnFadeOutDuration = 0.25f;
    public float respawnHoldDuration = 0.05f;
    public float respawnFadeInDuration = 0.25f;

    [Header("Keyboard Shortcuts")]
    [Tooltip("If true, Enter = Start.")]
    public bool enableShortcuts = true;
    public KeyCode startKey = KeyCode.Return; // Enter

    [Header("Win Movement")]
    [Tooltip("Move player smoothly to the camera on win.")]
    public bool movePlayerToCameraOnWin = true;

    [Tooltip("Duration of movement towards camera.")]
    public float winMoveDuration = 1.5f;

    [Tooltip("Distance in front of the camera where player stops.")]
    public float winMoveDistanceInFrontOfCamera = 3f;

    [Tooltip("Easing curve for win movement.")]
    public AnimationCurve winMoveCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    /// <summary>
    /// Assigned in Awake, so the last instance to wake wins. It is cleared in OnDestroy only if it
    /// still points here.
    /// </summary>
    public static LevelProgress Instance { get; private set; }

    private void Awake()
    {
        Instance = this;

        if (playerController == null)
        {
            Debug.LogWarning("[LevelProgress] playerController is not assigned!");
        }

        Debug.Log("[LevelProgress] Awake on GameObject: " + gameObject.name);
    }

    private void Start()
    {
        // Initial spawn setup.
        if (playerController != null &&
            sideSpawnPoints != null &&
            sideSpawnPoints.Length > defaultSideIndex &&
            sideSpawnPoints[defaultSideIndex] != null)
        {
            // Places the player at the default spawn and snaps the camera before the first frame,
            // so the level opens already aligned.
            DoTeleport(defaultSideIndex, true /*snapCamera*/);
        }
        else
        {
            Debug.LogWarning("[LevelProgress] Spawn setup is incomplete. Check sideSpawnPoints & defaultSideIndex.");
        }

        // UI start state
        if (startCanvas != null)
        {
            startCanvas.SetActive(false);
            // Panels start inactive at the hidden scale, which is the scale AnimatePanelShow grows
            // from.
            startCanvas.transform.localScale = uiHiddenScale;
        }

        if (winCanvas != null)
        {
            winCanvas.SetActive(false);
            winCanvas.transform.localScale = uiHiddenScale;
        }

        // Player active at start; movement controlled via started/finished
        if (playerController != null)
        {
            // The controller stays enabled so the player can reach the start trigger; HitStart
            // disables it while the panel is up.
            playerController.enabled = true;
        }

        started = false;
        finished = false;
        isRespawning = false;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Debug.LogWarning("[LevelProgress] OnDestroy called on " + gameObject.name +
                             ". Something is destroying this GameObject at runtime.");
            Instance = null;
        }
    }

    private void Update()
    {
        if (!enableShortcuts) return;

        // Press Start key (Enter)
        if (!started && !finished && startCanvas != null && startCanvas.activeInHierarchy)
        {
            if (Input.GetKeyDown(startKey) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                StartGameButton();
            }
        }
    }

    // ---------- UI PANEL ANIMATION ----------

    private void ShowStartPanel()
    {
        if (startCanvas == null) return;
        if (startPanelRoutine != null) StopCoroutine(startPanelRoutine);
        startPanelRoutine = StartCoroutine(AnimatePanelShow(startCanvas));
    }

    private void HideStartPanel()
    {
        if (startCanvas == null) return;
        if (startPanelRoutine != null) StopCoroutine(startPanelRoutine);
        startPanelRoutine = StartCoroutine(AnimatePanelHide(startCanvas));
    }

    private void ShowWinPanel()
    {
        if (winCanvas == null) return;
        if (winPanelRoutine != null) StopCoroutine(winPanelRoutine);
        winPanelRoutine = StartCoroutine(AnimatePanelShow(winCanvas));
    }

    /// <summary>
    /// Always grows from uiHiddenScale and uses unscaled time, so it also runs when Time.timeScale
    /// is 0. At 0.35 s and 60 fps that is about 21 frames, and the final assignment lands exactly
    /// on uiShownScale.
    /// </summary>
    private IEnumerator AnimatePanelShow(GameObject panel)
    {
        panel.SetActive(true);
        Transform t = panel.transform;

        Vector3 fromScale = uiHiddenScale;
        Vector3 toScale = uiShownScale;
        // The 0.01 s floor keeps time / duration finite when the duration is set to 0 or less.
        float duration = Mathf.Max(0.01f, uiAnimationDuration);
        float time = 0f;

        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            float a = Mathf.Clamp01(time / duration);
            float curveVal = (uiAnimationCurve != null) ? uiAnimationCurve.Evaluate(a) : a;

            t.localScale = Vector3.Lerp(fromScale, toScale, curveVal);
            yield return null;
        }

        t.localScale = toScale;
    }

    private IEnumerator AnimatePanelHide(GameObject panel)
    {
        Transform t = panel.transform;

        // Shrinks from the current scale, so a show interrupted halfway shrinks from where it
        // stopped. The panel is deactivated only after the loop finishes.
        Vector3 fromScale = t.localScale;
        Vector3 toScale = uiHiddenScale;
        float duration = Mathf.Max(0.01f, uiAnimationDuration);
        float time = 0f;

        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            float a = Mathf.Clamp01(time / duration);
            float curveVal = (uiAnimationCurve != null) ? uiAnimationCurve.Evaluate(a) : a;

            t.localScale = Vector3.Lerp(fromScale, toScale, curveVal);
            yield return null;
        }

        t.localScale = toScale;
        panel.SetActive(false);
    }

    // ---------- Button handlers ----------

    public void StartGameButton()
    {
        // Guards against repeated clicks and Enter presses once play has begun.
        if (started) return;

        Debug.Log("[LevelProgress] StartGameButton");
        started = true;
        finished = false;

        HideStartPanel();

        // The player is placed back on the default spawn, and the controller that HitStart
        // disabled is re-enabled.
        DoTeleport(defaultSideIndex, true);

        if (playerController != null)
        {
            playerController.ResetVelocity();
            playerController.enabled = true;
        }
    }

    // ---------- Triggered by StartFinishTrigger ----------

    public void HitStart()
    {
        Debug.Log("[LevelProgress] HitStart (trigger)");
        // finished is checked before started, so after a win the start trigger only logs.
        if (finished)
        {
            Debug.Log("[LevelProgress] HitStart ignored, already finished.");
            return;
        }

        if (started)
        {
            Debug.Log("[LevelProgress] HitStart ignored, already started.");
            return;
        }

        // The player is frozen while the panel is shown, so play continues only through
        // StartGameButton or the Enter shortcut.
        ShowStartPanel();

        if (playerController != null)
        {
            playerController.ResetVelocity();
            playerController.enabled = false;
        }
    }

    public void HitFinish()
    {
        Debug.Log("[LevelProgress] HitFinish (trigger)");
        if (finished) return;

        // Set before anything else, so later finish entries return immediately. Respawns are
        // blocked from here on, and a respawn already running will not re-enable the controller.
        finished = true;

        ShowWinPanel();
        if (startCanvas != null)
        {
            // Hides the start panel when one is assigned; a panel that was never shown still runs
            // the hide and ends inactive at the hidden scale.
            HideStartPanel();
        }

        if (freezePlayerOnWin && playerController != null)
        {
            playerController.ResetVelocity();
            playerController.enabled = false;
        }

        // Smooth movement of player towards the camera
        if (movePlayerToCameraOnWin && playerController != null)
        {
            if (winMoveRoutine != null) StopCoroutine(winMoveRoutine);
            winMoveRoutine = StartCoroutine(MovePlayerToCameraRoutine());
        }
    }

    /// <summary>
    /// Smoothly moves the player object IN FRONT of the camera and makes it look at the camera.
    /// </summary>
    private IEnumerator MovePlayerToCameraRoutine()
    {
        // The target is computed once from the camera's pose at this moment; camera motion during
        // the move is not followed.
        if (playerController == null) yield break;

        Camera cam = Camera.main;
        if (cam == null)
        {
            Debug.LogWarning("[LevelProgress] No Camera.main found; cannot move player to camera.");
            yield break;
        }

        Transform playerT = playerController.transform;

        Vector3 startPos = playerT.position;
        Quaternion startRot = playerT.rotation;

        // Target: a bit in front of the camera
        Vector3 targetPos = cam.transform.position + cam.transform.forward * winMoveDistanceInFrontOfCamera;

        // Make the player face the camera
        Vector3 lookDir = cam.transform.position - targetPos;
        if (lookDir.sqrMagnitude < 0.0001f)
        {
            // If they are on top of each other, just look forward
            lookDir = -cam.transform.forward;
        }
        // lookDir runs from the target to the camera, so the player's forward axis ends up facing
        // the camera. With a distance near 0, the reversed camera forward is used instead.
        Quaternion targetRot = Quaternion.LookRotation(lookDir.normalized, Vector3.up);

        float t = 0f;
        float duration = Mathf.Max(0.01f, winMoveDuration);

        while (t < duration)
        {
            // Uses scaled time, unlike the panel and fade animations, so this move pauses while
            // Time.timeScale is 0.
            t += Time.deltaTime;
            float progress = Mathf.Clamp01(t / duration);
            // Without a curve, SmoothStep still gives eased progress.
            float curveVal = (winMoveCurve != null) ? winMoveCurve.Evaluate(progress) : Mathf.SmoothStep(0f, 1f, progress);

            // Position
            playerT.position = Vector3.Lerp(startPos, targetPos, curveVal);

            // Rotation: smoothly slerp towards camera-facing rotation
            playerT.rotation = Quaternion.Slerp(startRot, targetRot, curveVal);

            yield return null;
        }

        // Snap to exact target at the end
        playerT.position = targetPos;
        playerT.rotation = targetRot;
    }

    // ---------- Respawn (obstacle / laser) ----------

    public void RespawnToSide(int sideIndex)
    {
        // Respawns are accepted only between start and finish, and only one at a time.
        if (finished) return;
        if (!started) return;
        if (isRespawning) return;

        if (playerController != null)
        {
            // The damage animation starts immediately, before the fade begins.
            playerController.PlayDamageAnimation();
        }

        StartCoroutine(RespawnRoutine(sideIndex));
    }

    private IEnumerator RespawnRoutine(int sideIndex)
    {
        // StartCoroutine runs this up to its first yield synchronously, so the flag is already set
        // when RespawnToSide returns. A second obstacle hit in the same frame is therefore
        // rejected.
        isRespawning = true;

        if (playerController != null)
        {
            // Input is disabled for the whole respawn, so the player cannot move during the fade.
            playerController.enabled = false;
        }

        if (useFadeOnRespawn && ScreenFader.Instance != null)
        {
            // Small delay before the screen goes dark
            if (respawnDelayBeforeFade > 0f)
            {
                yield return new WaitForSeconds(respawnDelayBeforeFade);
            }

            // Each FadeTo is waited on to completion, so the steps run in strict order: delay,
            // fade out, hold, teleport, fade in.
            yield return ScreenFader.Instance.FadeTo(1f, respawnFadeOutDuration);

            if (respawnHoldDuration > 0f)
            {
                yield return new WaitForSeconds(respawnHoldDuration);
            }

            // The teleport happens while the screen is fully dark, which hides the jump; after a
            // win during the fade the player stays on its win move.
            if (!finished) DoTeleport(sideIndex, true);

            yield return ScreenFader.Instance.FadeTo(0f, respawnFadeInDuration);
        }
        else
        {
            // No fade configured – just teleport
            DoTeleport(sideIndex, true);
        }

        // A win during the respawn leaves the controller disabled.
        if (!finished && playerController != null)
        {
            playerController.enabled = true;
        }

        isRespawning = false;
    }

    // ---------- Teleport ----------

    private void DoTeleport(int sideIndex, bool snapCamera)
    {
        if (playerController == null) return;

        if (sideSpawnPoints == null || sideSpawnPoints.Length == 0)
        {
            Debug.LogWarning("[LevelProgress] sideSpawnPoints is empty.");
            return;
        }

        // An out-of-range side falls back to the default; for example, side 7 with 6 spawn points
        // uses defaultSideIndex.
        if (sideIndex < 0 || sideIndex >= sideSpawnPoints.Length)
        {
            sideIndex = defaultSideIndex;
        }

        Transform spawn = sideSpawnPoints[sideIndex];
        if (spawn == null)
        {
            Debug.LogWarning("[LevelProgress] Spawn point for side " + sideIndex + " is null.");
            return;
        }

        playerController.transform.position = spawn.position;
        playerController.transform.rotation = spawn.rotation;
        // The controller's side index is set to the spawn that was used, which later respawn
        // triggers read back as currentSideIndex.
        playerController.SetSide(sideIndex, false);

        // Velocity is cleared after the move, so the player does not carry momentum out of the
        // spawn point.
        playerController.ResetVelocity();

        if (snapCamera && CameraSideManager.Instance != null)
        {
            CameraSideManager.Instance.SnapToSide(sideIndex);
        }
    }
}
