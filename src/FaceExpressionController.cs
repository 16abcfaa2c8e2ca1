/*
 * Drives a simple face made of two eyes, two brows and a mouth by offsetting each part's local
 * position, scale and rotation from a cached baseline pose. Start can lay the parts out first,
 * then caches that pose as neutral and applies the current expression at once. After that, each
 * frame reads the debug keys, advances an optional timed sequence and eases every part toward its
 * targets. SetExpression is the single entry point, and it rebuilds all targets from the baseline
 * each time, so presets never stack on one another. Parts left unassigned are skipped at every
 * step.
 */
using UnityEngine;

public class FaceExpressionController : MonoBehaviour
{
    /// <summary>
    /// The integer values follow the order of the Alpha1 to Alpha5 debug keys in HandleDebugKeys.
    /// </summary>
    public enum Expression
    {
        Neutral = 0,
        Happy = 1,
        Laughing = 2,
        Angry = 3,
        Sad = 4
    }

    // -----------------------------------------------------------
    // References (drag your parts here)
    // -----------------------------------------------------------
    [Header("Face Parts (drag your objects here)")]
    public Transform leftEye;
    public Transform rightEye;
    public Transform leftBrow;
    public Transform rightBrow;
    public Transform mouth;

    // -----------------------------------------------------------
    // Auto placement (fits to emoji from the picture)
    // -----------------------------------------------------------
    [Header("Auto Layout (local space)")]
    public bool autoLayoutOnStart = true;

    /// <summary>
    /// Multiplies every layout distance in ApplyLayout, but has no effect on the expression
    /// offsets, which are added unscaled.
    /// </summary>
    public float faceScale = 1.0f;          // overall scale of face
    [Tooltip("Horizontal distance between left & right eye.")]
    public float eyeSpacing = 0.6f;         // distance between eyes
    [Tooltip("Y position of the eyes.")]
    public float eyesHeight = 0.1f;         // eyes height
    [Tooltip("Offset of eyebrows above eyes.")]
    public float browsOffsetY = 0.15f;      // brows above eyes
    [Tooltip("Y position of the mouth.")]
    public float mouthHeight = -0.2f;       // mouth below center

    // -----------------------------------------------------------
    // Expression settings
    // -----------------------------------------------------------
    [Header("Mouth Movement / Shape")]
    [Tooltip("How far the mouth moves to the RIGHT for smile.")]
    public float mouthSmileOffsetX = 0.15f;

    /// <summary>
    /// This offset is negative, so adding it in the Angry and Sad presets moves the mouth toward
    /// -X.
    /// </summary>
    [Tooltip("How far the mouth moves to the LEFT for sad/angry.")]
    public float mouthSadOffsetX  = -0.15f;

    [Tooltip("Vertical scale factor for the mouth when laughing (open).")]
    public float mouthLaughScaleY = 1.6f;

    [Header("Eyes Scaling (mostly Y)")]
    public float happyEyeScaleY   = 1.2f;
    public float laughEyeScaleY   = 0.6f;
    public float sadEyeScaleY     = 1.1f;
    public float angryEyeScaleY   = 0.9f;

    [Header("Eyebrow Movement / Rotation")]
    [Tooltip("Rotation (deg) for ANGRY brows (V shape).")]
    public float angryBrowAngle   = 20f;

    [Tooltip("Rotation (deg) for SAD brows (inverted shape).")]
    public float sadBrowAngle     = 15f;

    [Tooltip("How much to raise brows for Happy.")]
    public float browRaiseHappy   = 0.05f;
    [Tooltip("How much to raise brows for Laughing.")]
    public float browRaiseLaugh   = 0.08f;
    [Tooltip("How much to lower brows for Angry (negative down).")]
    public float browLowerAngry   = -0.04f;
    [Tooltip("How much to raise brows for Sad.")]
    public float browRaiseSad     = 0.03f;

    // -----------------------------------------------------------
    // Transition & sequence
    // -----------------------------------------------------------
    [Header("Transition")]
    [Tooltip("How fast we blend towards new expression (bigger = faster).")]
    public float transitionSpeed = 8f;

    [Header("Expression Sequence Player")]
    [Tooltip("Play sequence automatically when scene starts.")]
    public bool playOnStart = false;

    [Tooltip("Play sequence in Update.")]
    public bool playSequence = false;

    [Tooltip("Loop the sequence when reaching the end.")]
    public bool loopSequence = true;

    [Tooltip("Time (seconds) each expression stays before switching.")]
    public float sequenceInterval = 1.2f;

    [Tooltip("Order of expressions to play.")]
    public Expression[] sequence = new Expression[]
    {
        Expression.Happy,
        Expression.Laughing,
        Expression.Angry,
        Expression.Sad
    };

    /// <summary>
    /// Index into sequence of the expression being shown; UpdateSequence only moves it forward.
    /// </summary>
    private int sequenceIndex = 0;
    private float sequenceTimer = 0f;

    [Header("Debug")]
    public bool useNumberKeysForDebug = true;
    /// <summary>
    /// Serialized, so the Inspector value is the expression Start applies instantly; it is
    /// overwritten by every SetExpression call.
    /// </summary>
    public Expression currentExpression = Expression.Neutral;

    // base local values
    private Vector3 leftEyePos0, rightEyePos0,
                    leftBrowPos0, rightBrowPos0,
                    mouthPos0;

    /// <summary>
    /// The *0 fields hold the neutral pose captured by CacheDefaults; every preset is computed as
    /// an offset from these values.
    /// </summary>
    private Vector3 leftEyeScale0, rightEyeScale0,
                    leftBrowScale0, rightBrowScale0,
                    mouthScale0;

    private Quaternion leftEyeRot0, rightEyeRot0,
                       leftBrowRot0, rightBrowRot0,
                       mouthRot0;

    /// <summary>
    /// The Target fields are what UpdateTransformsSmooth eases toward and what SnapToTargets copies
    /// directly.
    /// </summary>
    private Vector3 leftEyeTargetPos, rightEyeTargetPos,
                    leftBrowTargetPos, rightBrowTargetPos,
                    mouthTargetPos;

    private Vector3 leftEyeTargetScale, rightEyeTargetScale,
                    leftBrowTargetScale, rightBrowTargetScale,
                    mouthTargetScale;

    private Quaternion leftEyeTargetRot, rightEyeTargetRot,
                       leftBrowTargetRot, rightBrowTargetRot,
                       mouthTargetRot;

    // -----------------------------------------------------------
    // Unity lifecycle
    // -----------------------------------------------------------
    void Reset()
    {
        // Reset runs in the editor when the component is added or reset, and Transform.Find only
        // matches direct children with these exact names.
        if (leftEye == null)  leftEye  = transform.Find("Eye_L");
        if (rightEye == null) rightEye = transform.Find("Eye_R");
        if (leftBrow == null) leftBrow = transform.Find("Brow_L");
        if (rightBrow == null)rightBrow= transform.Find("Brow_R");
        if (mouth == null)    mouth    = transform.Find("Mouth");
    }

    void Start()
    {
        if (autoLayoutOnStart)
        {
            // Layout must come before caching so that the laid-out positions become the neutral
            // baseline.
            ApplyLayout();
        }

        // CacheDefaults has to run before any SetExpression call, because the targets are built
        // from the cached baseline, which is still zero before this point.
        CacheDefaults();
        SetExpression(currentExpression, instant: true);

        // When a sequence is set to play on start, its first entry replaces the initial expression
        // at once and the timer starts from zero.
        if (playOnStart && sequence != null && sequence.Length > 0)
        {
            sequenceIndex = 0;
            sequenceTimer = 0f;
            playSequence = true;
            SetExpression(sequence[sequenceIndex], instant: true);
        }
    }

    void Update()
    {
        // The order matters: key presses and sequence steps set new targets first, and the
        // smoothing in the same frame then moves toward them.
        HandleDebugKeys();
        UpdateSequence();
        UpdateTransformsSmooth();
    }

    // -----------------------------------------------------------
    // Debug input
    // -----------------------------------------------------------
    void HandleDebugKeys()
    {
        if (!useNumberKeysForDebug) return;

        // Each key is checked on its own, so if several are pressed in the same frame, the one
        // checked last wins.
        if (Input.GetKeyDown(KeyCode.Alpha1))
            SetExpression(Expression.Neutral);
        if (Input.GetKeyDown(KeyCode.Alpha2))
            SetExpression(Expression.Happy);
        if (Input.GetKeyDown(KeyCode.Alpha3))
            SetExpression(Expression.Laughing);
        if (Input.GetKeyDown(KeyCode.Alpha4))
            SetExpression(Expression.Angry);
        if (Input.GetKeyDown(KeyCode.Alpha5))
            SetExpression(Expression.Sad);
    }

    // -----------------------------------------------------------
    // Sequence handling
    // -----------------------------------------------------------
    void UpdateSequence()
    {
        if (!playSequence || sequence == null || sequence.Length == 0)
            return;

        // The timer resets to zero instead of subtracting the interval, so any overshoot is
        // dropped; a long frame delays the rest of the sequence instead of skipping entries.
        sequenceTimer += Time.deltaTime;
        if (sequenceTimer >= sequenceInterval)
        {
            sequenceTimer = 0f;
            sequenceIndex++;

            // Stepping past the end wraps to 0 when looping; otherwise playback stops and the
            // index stays on the last entry, whose expression is already showing.
            if (sequenceIndex >= sequence.Length)
            {
                if (loopSequence)
                {
                    sequenceIndex = 0;
                }
                else
                {
                    playSequence = false;
                    sequenceIndex = sequence.Length - 1;
                    return;
                }
            }

            // Sequence steps always blend smoothly and never snap.
            SetExpression(sequence[sequenceIndex]);
        }
    }

    // -----------------------------------------------------------
    // Layout (so it matches the emoji style)
    // -----------------------------------------------------------
    [ContextMenu("Apply Layout Now")]
    public void ApplyLayout()
    {
        // distances along local X
        float halfSpacing = eyeSpacing * faceScale * 0.5f;

        // With the defaults, halfSpacing is 0.3, so the eyes sit at x = ±0.3, y = 0.1, the brows
        // at y = 0.25 and the mouth at (0, -0.2); Z is kept. Called later from the context menu,
        // it does not refresh the cached baseline, so the smoothing pulls the parts back toward
        // the old targets.
        if (leftEye != null)
        {
            var p = leftEye.localPosition;
            p.x = -halfSpacing;
            p.y = eyesHeight * faceScale;
            leftEye.localPosition = p;
        }

        if (rightEye != null)
        {
            var p = rightEye.localPosition;
            p.x = halfSpacing;
            p.y = eyesHeight * faceScale;
            rightEye.localPosition = p;
        }

        if (leftBrow != null)
        {
            var p = leftBrow.localPosition;
            p.x = -halfSpacing;
            p.y = (eyesHeight + browsOffsetY) * faceScale;
            leftBrow.localPosition = p;
        }

        if (rightBrow != null)
        {
            var p = rightBrow.localPosition;
            p.x = halfSpacing;
            p.y = (eyesHeight + browsOffsetY) * faceScale;
            rightBrow.localPosition = p;
        }

        if (mouth != null)
        {
            var p = mouth.localPosition;
            p.x = 0f;
            p.y = mouthHeight * faceScale;
            mouth.localPosition = p;
        }
    }

    // -----------------------------------------------------------
    // Caching & applying expressions
    // -----------------------------------------------------------
    void CacheDefaults()
    {
        // Captures the current local pose of each assigned part as the neutral baseline; parts
        // assigned later keep default zero values here.
        if (leftEye != null)
        {
            leftEyePos0   = leftEye.localPosition;
            leftEyeScale0 = leftEye.localScale;
            leftEyeRot0   = leftEye.localRotation;
        }
        if (rightEye != null)
        {
            rightEyePos0   = rightEye.localPosition;
            rightEyeScale0 = rightEye.localScale;
            rightEyeRot0   = rightEye.localRotation;
        }
        if (leftBrow != null)
        {
            leftBrowPos0   = leftBrow.localPosition;
            leftBrowScale0 = leftBrow.localScale;
            leftBrowRot0   = leftBrow.localRotation;
        }
        if (rightBrow != null)
        {
            rightBrowPos0   = rightBrow.localPosition;
            rightBrowScale0 = rightBrow.localScale;
            rightBrowRot0   = rightBrow.localRotation;
        }
        if (mouth != null)
        {
            mouthPos0   = mouth.localPosition;
            mouthScale0 = mouth.localScale;
            mouthRot0   = mouth.localRotation;
        }
    }

    /// <summary>
    /// The expression is recorded before targets are computed; without instant, the change shows up
    /// only through UpdateTransformsSmooth over the following frames.
    /// </summary>
    public void SetExpression(Expression expression, bool instant = false)
    {
        currentExpression = expression;
        ComputeTargetsForExpression(expression);

        if (instant)
        {
            SnapToTargets();
        }
    }

    /// <summary>
    /// Every target is first reset to the baseline, so an offset or rotation from the previous
    /// expression cannot carry over into the new one.
    /// </summary>
    void ComputeTargetsForExpression(Expression expression)
    {
        // Start from neutral as base
        if (leftEye != null)
        {
            leftEyeTargetPos   = leftEyePos0;
            leftEyeTargetScale = leftEyeScale0;
            leftEyeTargetRot   = leftEyeRot0;
        }
        if (rightEye != null)
        {
            rightEyeTargetPos   = rightEyePos0;
            rightEyeTargetScale = rightEyeScale0;
            rightEyeTargetRot   = rightEyeRot0;
        }
        if (leftBrow != null)
        {
            leftBrowTargetPos   = leftBrowPos0;
            leftBrowTargetScale = leftBrowScale0;
            leftBrowTargetRot   = leftBrowRot0;
        }
        if (rightBrow != null)
        {
            rightBrowTargetPos   = rightBrowPos0;
            rightBrowTargetScale = rightBrowScale0;
            rightBrowTargetRot   = rightBrowRot0;
        }
        if (mouth != null)
        {
            mouthTargetPos   = mouthPos0;
            mouthTargetScale = mouthScale0;
            mouthTargetRot   = mouthRot0;
        }

        // Neutral, and any value outside the enum, leaves the targets at the baseline.
        switch (expression)
        {
            case Expression.Happy:
                ApplyHappyTargets();
                break;
            case Expression.Laughing:
                ApplyLaughingTargets();
                break;
            case Expression.Angry:
                ApplyAngryTargets();
                break;
            case Expression.Sad:
                ApplySadTargets();
                break;
            case Expression.Neutral:
            default:
                // keep defaults
                break;
        }
    }

    /// <summary>
    /// Copies targets straight onto the transforms, skipping the easing, which then has nothing
    /// left to do until the targets change.
    /// </summary>
    void SnapToTargets()
    {
        if (leftEye != null)
        {
            leftEye.localPosition = leftEyeTargetPos;
            leftEye.localScale    = leftEyeTargetScale;
            leftEye.localRotation = leftEyeTargetRot;
        }
        if (rightEye != null)
        {
            rightEye.localPosition = rightEyeTargetPos;
            rightEye.localScale    = rightEyeTargetScale;
            rightEye.localRotation = rightEyeTargetRot;
        }
        if (leftBrow != null)
        {
            leftBrow.localPosition = leftBrowTargetPos;
            leftBrow.localScale    = leftBrowTargetScale;
            leftBrow.localRotation = leftBrowTargetRot;
        }
        if (rightBrow != null)
        {
            rightBrow.localPosition = rightBrowTargetPos;
            rightBrow.localScale    = rightBrowTargetScale;
            rightBrow.localRotation = rightBrowTargetRot;
        }
        if (mouth != null)
        {
            mouth.localPosition = mouthTargetPos;
            mouth.localScale    = mouthTargetScale;
            mouth.localRotation = mouthTargetRot;
        }
    }

    void UpdateTransformsSmooth()
    {
        // A speed of zero or less turns easing off entirely, so expression changes then appear
        // only when instant is true.
        if (transitionSpeed <= 0f) return;

        // This step fraction does not depend on frame rate, e.g. speed 8 at 1/60 s gives 1 -
        // e^-0.133, about 0.125, so roughly 12.5% of the remaining gap closes each frame and two
        // frames at 1/120 s cover the same ground.
        float t = 1f - Mathf.Exp(-transitionSpeed * Time.deltaTime);

        if (leftEye != null)
        {
            leftEye.localPosition = Vector3.Lerp(leftEye.localPosition, leftEyeTargetPos, t);
            leftEye.localScale    = Vector3.Lerp(leftEye.localScale,    leftEyeTargetScale, t);
            leftEye.localRotation = Quaternion.Slerp(leftEye.localRotation, leftEyeTargetRot, t);
        }

        if (rightEye != null)
        {
            rightEye.localPosition = Vector3.Lerp(rightEye.localPosition, rightEyeTargetPos, t);
            rightEye.localScale    = Vector3.Lerp(rightEye.localScale,    rightEyeTargetScale, t);
            rightEye.localRotation = Quaternion.Slerp(rightEye.localRotation, rightEyeTargetRot, t);
        }

        if (leftBrow != null)
        {
            leftBrow.localPosition = Vector3.Lerp(leftBrow.localPosition, leftBrowTargetPos, t);
            leftBrow.localScale    = Vector3.Lerp(leftBrow.localScale,    leftBrowTargetScale, t);
            leftBrow.localRotation = Quaternion.Slerp(leftBrow.localRotation, leftBrowTargetRot, t);
        }

        if (rightBrow != null)
        {
            rightBrow.localPosition = Vector3.Lerp(rightBrow.localPosition, rightBrowTargetPos, t);
            rightBrow.localScale    = Vector3.Lerp(rightBrow.localScale,    rightBrowTargetScale, t);
            rightBrow.localRotation = Quaternion.Slerp(rightBrow.localRotation, rightBrowTargetRot, t);
        }

        if (mouth != null)
        {
            mouth.localPosition = Vector3.Lerp(mouth.localPosition, mouthTargetPos, t);
            mouth.localScale    = Vector3.Lerp(mouth.localScale,    mouthTargetScale, t);
            mouth.localRotation = Quaternion.Slerp(mouth.localRotation, mouthTargetRot, t);
        }
    }

    // -----------------------------------------------------------
    // Expression presets
    // -----------------------------------------------------------
    void ApplyHappyTargets()
    {
        // eyes: slightly taller
        if (leftEye != null)  leftEyeTargetScale.y  = leftEyeScale0.y  * happyEyeScaleY;
        // Only the Y scale is changed, and it is taken relative to the baseline scale, not to the
        // current animated scale.
        if (rightEye != null) rightEyeTargetScale.y = rightEyeScale0.y * happyEyeScaleY;

        // brows: raised a bit
        if (leftBrow != null)  leftBrowTargetPos.y  = leftBrowPos0.y  + browRaiseHappy;
        if (rightBrow != null) rightBrowTargetPos.y = rightBrowPos0.y + browRaiseHappy;

        // mouth: shifted right for smile
        if (mouth != null) mouthTargetPos.x = mouthPos0.x + mouthSmileOffsetX;
    }

    /// <summary>
    /// Laughing uses the same parts as Happy with stronger values, and it also stretches the mouth
    /// vertically.
    /// </summary>
    void ApplyLaughingTargets()
    {
        // eyes: squinted
        if (leftEye != null)  leftEyeTargetScale.y  = leftEyeScale0.y  * laughEyeScaleY;
        if (rightEye != null) rightEyeTargetScale.y = rightEyeScale0.y * laughEyeScaleY;

        // brows: raised higher
        if (leftBrow != null)  leftBrowTargetPos.y  = leftBrowPos0.y  + browRaiseLaugh;
        if (rightBrow != null) rightBrowTargetPos.y = rightBrowPos0.y + browRaiseLaugh;

        // mouth: wider smile, opened vertically
        if (mouth != null)
        {
            // With the default offset of 0.15 this moves the mouth 0.18 to the right of its
            // baseline.
            mouthTargetPos.x   = mouthPos0.x + mouthSmileOffsetX * 1.2f;
            // With the default factor of 1.6, a baseline Y scale of 1 becomes 1.6 while X and Z
            // stay unchanged.
            mouthTargetScale.y = mouthScale0.y * mouthLaughScaleY;
        }
    }

    /// <summary>
    /// Angry narrows the eyes, lowers both brows and tilts them in opposite directions, and shifts
    /// the mouth the same way as Sad.
    /// </summary>
    void ApplyAngryTargets()
    {
        // eyes: narrowed
        if (leftEye != null)  leftEyeTargetScale.y  = leftEyeScale0.y  * angryEyeScaleY;
        if (rightEye != null) rightEyeTargetScale.y = rightEyeScale0.y * angryEyeScaleY;

        // brows: lowered and rotated into a V shape
        if (leftBrow != null)
        {
            leftBrowTargetPos.y = leftBrowPos0.y + browLowerAngry;
            // The brow rotation is built on top of the baseline rotation around local Z; the left
            // brow gets +angle and the right brow -angle, so they mirror each other.
            leftBrowTargetRot   = leftBrowRot0 * Quaternion.Euler(0f, 0f, angryBrowAngle);
        }
        if (rightBrow != null)
        {
            rightBrowTargetPos.y = rightBrowPos0.y + browLowerAngry;
            // The sign here is the opposite of the left brow's, e.g. with the defaults the brows
            // are tilted +20 and -20 degrees.
            rightBrowTargetRot   = rightBrowRot0 * Quaternion.Euler(0f, 0f, -angryBrowAngle);
        }

        // mouth: shifted left
        if (mouth != null) mouthTargetPos.x = mouthPos0.x + mouthSadOffsetX;
    }

    /// <summary>
    /// Sad uses the same tilt as Angry but with the signs swapped and raises the brows instead of
    /// lowering them.
    /// </summary>
    void ApplySadTargets()
    {
        // eyes: slightly taller
        if (leftEye != null)  leftEyeTargetScale.y  = leftEyeScale0.y  * sadEyeScaleY;
        if (rightEye != null) rightEyeTargetScale.y = rightEyeScale0.y * sadEyeScaleY;

        // brows: raised and rotated into an inverted shape
        if (leftBrow != null)
        {
            leftBrowTargetPos.y = leftBrowPos0.y + browRaiseSad;
            // The left brow gets -sadBrowAngle where Angry gives it +angryBrowAngle, so the tilt
            // runs the other way.
            leftBrowTargetRot   = leftBrowRot0 * Quaternion.Euler(0f, 0f, -sadBrowAngle);
        }
        if (rightBrow != null)
        {
            rightBrowTargetPos.y = rightBrowPos0.y + browRaiseSad;
            rightBrowTargetRot   = rightBrowRot0 * Quaternion.Euler(0f, 0f, sadBrowAngle);
        }

        // mouth: shifted left
        if (mouth != null) mouthTargetPos.x = mouthPos0.x + mouthSadOffsetX;
    }
}
