/*
 * Moves the GameObject this component sits on between per-side anchor poses, and exposes a single
 * shared instance through Instance. Start snaps straight to startSideIndex. Later SwitchToSide
 * calls, such as those from CubeSides2DController.SetSide, run a coroutine that blends position
 * and rotation toward the chosen anchor. Both paths check the index with IsValidSide and skip a
 * side that has no anchor.
 */
using System.Collections;
using UnityEngine;

public class CameraSideManager : MonoBehaviour
{
    [Header("Per-Side Camera Anchors")]
    [Tooltip("Anchors for each side (index = side index). Camera will copy position & rotation from these.")]
    public SideCameraConfig[] sideConfigs;

    [Header("Start Settings")]
    [Tooltip("Side index to snap to on Start.")]
    public int startSideIndex = 0;

    [Header("Transition")]
    [Tooltip("Time (seconds) for smooth transition between camera positions.")]
    public float transitionDuration = 0.7f;

    [Tooltip("Smoothing curve for the transition (0..1 → 0..1).")]
    public AnimationCurve smoothingCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    /// <summary>
    /// Set in Awake, so it stays null for other scripts until this object has woken; callers such
    /// as the cube controller check it for null.
    /// </summary>
    public static CameraSideManager Instance { get; private set; }

    private Transform camTransform;
    private Coroutine currentTransition;

    [System.Serializable]
    public class SideCameraConfig
    {
        [Tooltip("Transform (empty object / camera dummy) that defines position & rotation for this side.")]
        public Transform anchor;
    }

    private void Awake()
    {
        // A second instance destroys its whole GameObject, not just this component, so the first
        // instance to wake stays in charge.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // The camera that moves is this object's own transform, so the component belongs on the
        // camera object.
        camTransform = transform;
    }

    private void Start()
    {
        SnapToSide(startSideIndex);
    }

    /// <summary>
    /// Instantly move camera to given side's anchor.
    /// </summary>
    public void SnapToSide(int sideIndex)
    {
        if (!IsValidSide(sideIndex))
            return;

        Transform anchor = sideConfigs[sideIndex].anchor;
        if (anchor == null)
        {
            Debug.LogWarning($"[CameraSideManager] SnapToSide({sideIndex}) has no anchor assigned.");
            return;
        }

        camTransform.position = anchor.position;
        camTransform.rotation = anchor.rotation;
    }

    /// <summary>
    /// Smoothly transition from current camera transform to given side's anchor.
    /// </summary>
    public void SwitchToSide(int sideIndex)
    {
        if (!IsValidSide(sideIndex))
            return;

        Transform target = sideConfigs[sideIndex].anchor;
        if (target == null)
        {
            Debug.LogWarning($"[CameraSideManager] SwitchToSide({sideIndex}) has no anchor assigned.");
            return;
        }

        // Stopping the running blend lets the new one start from wherever the camera is now, even
        // part way through a blend.
        if (currentTransition != null)
            StopCoroutine(currentTransition);

        currentTransition = StartCoroutine(TransitionRoutine(target));
    }

    private IEnumerator TransitionRoutine(Transform anchor)
    {
        // Start and end poses are captured once, so if the anchor moves during the blend the
        // camera still ends at the anchor's pose from the start.
        Vector3 startPos = camTransform.position;
        Quaternion startRot = camTransform.rotation;

        Vector3 endPos = anchor.position;
        Quaternion endRot = anchor.rotation;

        float elapsed = 0f;

        // With a transitionDuration of zero or less the loop never runs and the camera jumps
        // straight to the end pose.
        while (elapsed < transitionDuration)
        {
            elapsed += Time.deltaTime;
            // Example: duration 0.7 and elapsed 0.35 give t = 0.5, which the default EaseInOut
            // curve maps to 0.5; near both ends the curve changes more slowly.
            float t = Mathf.Clamp01(elapsed / transitionDuration);

            if (smoothingCurve != null)
                t = smoothingCurve.Evaluate(t);

            camTransform.position = Vector3.Lerp(startPos, endPos, t);
            camTransform.rotation = Quaternion.Slerp(startRot, endRot, t);

            yield return null;
        }

        // This final assignment lands exactly on the anchor pose whatever value the last frame's
        // curve step produced.
        camTransform.position = endPos;
        camTransform.rotation = endRot;
        currentTransition = null;
    }

    private bool IsValidSide(int sideIndex)
    {
        // An out-of-range or unconfigured index is rejected silently, unlike a missing anchor,
        // which logs a warning.
        if (sideConfigs == null || sideConfigs.Length == 0)
            return false;

        return sideIndex >= 0 && sideIndex < sideConfigs.Length;
    }
}
