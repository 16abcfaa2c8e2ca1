/*
 * Drives a character that moves in a 2D plane on one side of a cube, where each side picks X or Z
 * as the horizontal world axis. Each Update reads ground state and input and builds a velocity
 * from the current side's speed and jump multipliers plus gravity. It then moves the
 * CharacterController, pins the unused axis to lockedCoord and feeds the Animator. SetSide
 * switches side, recomputes lockedCoord from the current position and asks CameraSideManager to
 * blend to the matching anchor. PlayDamageAnimation blocks input for damageLockDuration through a
 * coroutine.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Rigidbody))]
public class CubeSides2DController : MonoBehaviour
{
    [Header("Global Movement")]
    [Tooltip("Base move speed; each side can multiply this.")]
    public float moveSpeed = 6f;

    [Tooltip("Base jump force; used as vertical velocity; each side can multiply this.")]
    public float jumpForce = 7f;

    [Header("Gravity")]
    [Tooltip("Gravity applied each second (negative).")]
    public float gravity = -25f;

    [Tooltip("Small downward force when grounded to keep controller snapped to ground.")]
    public float groundedGravity = -2f;

    [Header("Ground Check")]
    public Transform groundCheck;
    public float groundCheckRadius = 0.2f;
    public LayerMask groundMask;

    [Header("Plane Lock")]
    [Tooltip("If true, freezes the unused horizontal axis per side.\nSide with axis X → Z is locked; axis Z → X is locked.")]
    public bool lockToPlane = true;

    // --- Side configuration ---

    public enum HorizontalAxis
    {
        X,  // horizontal = X, locked = Z
        Z   // horizontal = Z, locked = X
    }

    [System.Serializable]
    public class SideConfig
    {
        [Tooltip("Which world axis is used as horizontal for this side.")]
        public HorizontalAxis horizontalAxis;

        [Tooltip("If true, A/D are reversed on this side (D moves negative).")]
        public bool invertHorizontal;

        [Header("Per-side overrides")]
        [Tooltip("Multiplier for global moveSpeed on this side (1 = same, 2 = twice faster, 0.5 = slower).")]
        public float speedMultiplier = 1f;

        [Tooltip("Multiplier for global jumpForce on this side (1 = same, 2 = higher jump, 0.5 = lower jump).")]
        public float jumpMultiplier = 1f;
    }

    [Header("Sides Setup")]
    [Tooltip("Configs for each side (0..N-1). Side 0,1,2,3 for your cube.")]
    public SideConfig[] sides;

    [Tooltip("Current side index (0..sides.Length-1).")]
    public int currentSideIndex = 0;

    // --- Animator ---

    [Header("Animator")]
    [Tooltip("Animator on the player.")]
    public Animator animator;

    [Tooltip("Float param for Idle/Walk (0 = idle, >0 = walk).")]
    public string speedParam = "Speed";

    [Tooltip("Bool param: is player on ground.")]
    public string isGroundedParam = "IsGrounded";

    [Tooltip("Trigger param for jump.")]
    public string jumpTriggerName = "Jump";

    [Tooltip("Trigger param for damage.")]
    public string damageTriggerName = "Damage";

    [Tooltip("How fast to smooth Speed param.")]
    public float speedLerpTime = 10f;

    [Tooltip("How long to lock input during damage animation.")]
    public float damageLockDuration = 0.25f;

    // --- internal state ---
    private CharacterController controller;
    private Rigidbody rb;

    private bool isGrounded;
    private float inputX;
    private float verticalVelocity;

    /// <summary>
    /// Holds the world coordinate on the locked axis; only ApplySideInternal sets it, so it stays
    /// fixed until the side changes.
    /// </summary>
    private float lockedCoord;   // value of locked plane axis
    private float animSpeed;     // smoothed speed for animator
    private bool damageLocked;   // input-lock during damage animation
    private Coroutine damageRoutine;

    /// <summary>
    /// Clamps rather than rejects, so with four sides and currentSideIndex 9 it returns side 3. It
    /// returns null only when no sides are set, and callers then fall back to X as horizontal and
    /// multipliers of 1.
    /// </summary>
    private SideConfig CurrentSide
    {
        get
        {
            if (sides == null || sides.Length == 0) return null;
            int idx = Mathf.Clamp(currentSideIndex, 0, sides.Length - 1);
            return sides[idx];
        }
    }

    private void Awake()
    {
        controller = GetComponent<CharacterController>();
        rb = GetComponent<Rigidbody>();

        // The kinematic, gravity-free Rigidbody keeps physics from moving the body; all motion
        // goes through the CharacterController and the plane lock.
        rb.isKinematic = true;
        rb.useGravity = false;
        rb.constraints =
            RigidbodyConstraints.FreezeRotationX |
            RigidbodyConstraints.FreezeRotationY |
            RigidbodyConstraints.FreezeRotationZ;
    }

    private void Start()
    {
        // No camera request is made here; CameraSideManager snaps to its own startSideIndex in its
        // Start, so the two start indices are set separately.
        ApplySideInternal(currentSideIndex, updateCamera: false, recomputeLockCoord: true);
    }

    private void Update()
    {
        // PlayerStats.Die disables the CharacterController, which stops all movement, input and
        // animator updates here.
        if (controller == null || !controller.enabled)
            return;

        CheckGround();

        // Read horizontal input (lock during damage)
        float rawInput = damageLocked ? 0f : Input.GetAxisRaw("Horizontal");
        inputX = Mathf.Clamp(rawInput, -1f, 1f);

        // Jump input (lock during damage)
        bool jumpPressed = !damageLocked && Input.GetButtonDown("Jump");

        // Movement uses this frame's ground result, and the plane lock runs after the move so that
        // any drift on the locked axis from collisions is undone within the same frame.
        HandleMovementAndGravity(jumpPressed);
        LockToPlaneAxis();
        UpdateAnimator();
    }

    private void HandleMovementAndGravity(bool jumpPressed)
    {
        SideConfig side = CurrentSide;

        float input = inputX;
        if (side != null && side.invertHorizontal)
            input = -input;

        // Effective speed for this side
        float effectiveMoveSpeed = moveSpeed * (side != null ? side.speedMultiplier : 1f);

        // Horizontal movement direction on the plane
        Vector3 moveDir = Vector3.zero;

        if (side == null || side.horizontalAxis == HorizontalAxis.X)
        {
            // Horizontal = X, locked = Z
            moveDir.x = input * effectiveMoveSpeed;
        }
        else
        {
            // Horizontal = Z, locked = X
            moveDir.z = input * effectiveMoveSpeed;
        }

        // Grounded & jump
        if (isGrounded)
        {
            // Only a downward velocity is reset to groundedGravity, so an upward velocity is not
            // cut off by the grounded check.
            if (verticalVelocity < 0f)
                verticalVelocity = groundedGravity;

            if (jumpPressed)
            {
                DoJump(side);
            }
        }

        // Gravity
        verticalVelocity += gravity * Time.deltaTime;
        moveDir.y = verticalVelocity;

        // Move CharacterController
        controller.Move(moveDir * Time.deltaTime);

        // 2D sprite flip: only rotate around Y
        if (Mathf.Abs(input) > 0.01f)
        {
            Vector3 facing;
            if (side == null || side.horizontalAxis == HorizontalAxis.X)
                facing = new Vector3(Mathf.Sign(input), 0f, 0f);    // face along X
            else
                facing = new Vector3(0f, 0f, Mathf.Sign(input));    // face along Z

            transform.rotation = Quaternion.LookRotation(facing, Vector3.up);
        }
    }

    private void DoJump(SideConfig side)
    {
        float effectiveJump = jumpForce * (side != null ? side.jumpMultiplier : 1f);
        verticalVelocity = effectiveJump;

        if (animator != null && !string.IsNullOrEmpty(jumpTriggerName))
        {
            animator.SetTrigger(jumpTriggerName);
        }

        // Clearing the flag means UpdateAnimator sends IsGrounded false in this same frame, before
        // CheckGround recomputes it on the next Update.
        isGrounded = false;
    }

    private void CheckGround()
    {
        bool groundByOverlap = false;

        // Without a groundCheck transform only the CharacterController's own flag counts; with
        // one, either test being true marks the body grounded.
        if (groundCheck != null)
        {
            groundByOverlap = Physics.CheckSphere(
                groundCheck.position,
                groundCheckRadius,
                groundMask,
                QueryTriggerInteraction.Ignore
            );
        }

        bool groundByController = controller != null && controller.isGrounded;

        isGrounded = groundByOverlap || groundByController;
    }

    private void UpdateAnimator()
    {
        if (animator == null)
            return;

        // Speed → 0..1 (for Idle/Walk blend)
        float targetSpeed = Mathf.Abs(inputX); // 0..1
        // The Lerp factor is speedLerpTime × deltaTime, so 10 × 0.016 moves animSpeed 16% of the
        // way to the target each frame. Once the product reaches 1, Lerp clamps it and the value
        // jumps straight to the target.
        animSpeed = Mathf.Lerp(animSpeed, targetSpeed, speedLerpTime * Time.deltaTime);
        if (!string.IsNullOrEmpty(speedParam))
            animator.SetFloat(speedParam, animSpeed);

        // IsGrounded bool (for falling)
        if (!string.IsNullOrEmpty(isGroundedParam))
            animator.SetBool(isGroundedParam, isGrounded);
    }

    /// <summary>
    /// Call this when player receives damage (from another script, event, etc.).
    /// </summary>
    public void PlayDamageAnimation()
    {
        if (animator != null && !string.IsNullOrEmpty(damageTriggerName))
        {
            animator.SetTrigger(damageTriggerName);
        }

        // Restarting the coroutine means a new hit extends the lock to a full damageLockDuration
        // from now.
        if (damageRoutine != null)
            StopCoroutine(damageRoutine);

        damageRoutine = StartCoroutine(DamageLockRoutine());
    }

    private IEnumerator DamageLockRoutine()
    {
        damageLocked = true;
        // Vertical speed is zeroed once when the lock starts; gravity builds up again during the
        // lock, and only input is blocked.
        verticalVelocity = 0f;
        yield return new WaitForSeconds(damageLockDuration);
        damageLocked = false;
    }

    /// <summary>
    /// Call this on death (from your health script) to reset logic.
    /// </summary>
    public void ResetVelocity()
    {
        verticalVelocity = 0f;
    }

    // --- SIDE SWITCHING / PLANE LOCK ---

    /// <summary>
    /// Call this when switching sides.
    /// Updates side index, camera, and recomputes lockedCoord from current position.
    /// </summary>
    public void SetSide(int newSideIndex, bool updateCamera = true)
    {
        // This public path always recomputes lockedCoord, so the body stays on the plane through
        // its position at the moment of the switch.
        ApplySideInternal(newSideIndex, updateCamera, recomputeLockCoord: true);
    }

    private void ApplySideInternal(int newSideIndex, bool updateCamera, bool recomputeLockCoord)
    {
        if (sides == null || sides.Length == 0)
            return;

        // Out-of-range requests are clamped, so asking for side 7 with four sides picks side 3
        // rather than failing.
        newSideIndex = Mathf.Clamp(newSideIndex, 0, sides.Length - 1);
        currentSideIndex = newSideIndex;

        SideConfig side = CurrentSide;
        if (side == null)
            return;

        // Example: at position (2, 0, 5), switching to a side whose horizontal axis is Z stores 2,
        // and X is then held at 2.
        if (recomputeLockCoord)
        {
            Vector3 pos = transform.position;
            if (side.horizontalAxis == HorizontalAxis.X)
            {
                // horizontal = X, locked = Z
                lockedCoord = pos.z;
            }
            else
            {
                // horizontal = Z, locked = X
                lockedCoord = pos.x;
            }
        }

        // Side-based camera
        if (updateCamera && CameraSideManager.Instance != null)
        {
            CameraSideManager.Instance.SwitchToSide(currentSideIndex);
        }
    }

    /// <summary>
    /// Enforce movement only on the chosen horizontal axis.
    /// The other axis is clamped to lockedCoord.
    /// </summary>
    private void LockToPlaneAxis()
    {
        // With lockToPlane off, lockedCoord is still kept up to date by side changes but is not
        // applied.
        if (!lockToPlane)
            return;

        SideConfig side = CurrentSide;
        if (side == null)
            return;

        Vector3 pos = transform.position;

        if (side.horizontalAxis == HorizontalAxis.X)
        {
            // horizontal = X, locked = Z
            pos.z = lockedCoord;
        }
        else
        {
            // horizontal = Z, locked = X
            pos.x = lockedCoord;
        }

        // Writing transform.position directly moves the body without the CharacterController's
        // collision checks.
        transform.position = pos;
    }

    // --- Editor helpers ---

    private void OnDrawGizmosSelected()
    {
        if (groundCheck != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
        }
    }
}
