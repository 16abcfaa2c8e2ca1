/*
 * Drives a player character through a CharacterController, with walk, sprint, crouch, jump and
 * gravity movement, a sprint stamina meter, a first-person mode toggled by key, mouse aiming, and
 * firing by projectile or raycast. Update runs once per frame in a fixed order: it reads the
 * ground and capsule state, handles the view toggle, and then either runs a reduced locked path or
 * reads aim, blends the rig, sets camera priorities, moves, jumps, applies gravity, fires, turns
 * and feeds the animator. An optional parts component, when present, sets the leg count, speed and
 * damage multipliers, and whether running, aiming and shooting are allowed. Private flags written
 * early in the frame, such as isCrouching, isAiming, isRunning and hasMoveInput, are read by the
 * later steps of the same frame.
 */
using UnityEngine;

using Unity.Cinemachine;

using UnityEngine.Animations.Rigging;

/// <summary>
/// Awake fetches the required CharacterController and resizes its capsule at once, so the component
/// must be on the same object.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class SantaController : MonoBehaviour
{
    [Header("References")]
    public Animator animator;
    public Camera mainCam;

    [Header("Parts System")]
    public SantaPartsManager parts;

    [Header("Cinemachine Cameras (CM3)")]
    public CinemachineCamera freeLookCam;
    public CinemachineCamera aimCam;

    [Header("First Person Camera")]
    public CinemachineCamera firstPersonCam;
    public bool startInFirstPerson = false;

    [Header("First Person Look (FPS Style)")]
    public Transform fpLookPivot;

    [Header("Movement Speeds (Base)")]
    public float walkSpeed = 3f;
    public float runSpeed = 6f;
    public float crouchSpeed = 1.5f;

    /// <summary>
    /// The overrides below replace the whole speed calculation in HandleMovement rather than
    /// scaling it.
    /// </summary>
    [Header("No/One Leg Absolute Speed Override")]
    [Tooltip("If LegsCount == 0, use this absolute speed (ignores MoveSpeedMultiplier).")]
    public float noLegsSpeed = 1.2f;

    [Tooltip("If LegsCount == 1 and NOT sprinting, use this absolute speed (ignores MoveSpeedMultiplier). Set 0 to disable.")]
    public float oneLegSpeed = 2.2f;

    // ---------------- Sprint Stamina ----------------
    [Header("Sprint Stamina (Duration + Recovery)")]
    [Tooltip("How many seconds you can sprint continuously.")]
    public float sprintMaxSeconds = 4f;

    [Tooltip("How many seconds after stopping sprint before regen starts.")]
    public float sprintRegenDelay = 0.75f;

    [Tooltip("How many seconds to fully recover from 0 to full (approx).")]
    public float sprintRegenSeconds = 2.5f;

    [Tooltip("If true, sprint only if both legs are collected (keeps your existing logic).")]
    public bool sprintRequiresTwoLegs = true;

    /// <summary>
    /// Seconds of sprint left, kept within 0..sprintMaxSeconds, drained by real sprinting time and
    /// refilled after the delay.
    /// </summary>
    private float sprintRemaining = 0f;
    /// <summary>
    /// A Time.time timestamp; regeneration waits until the clock passes it, and every sprinting
    /// frame pushes it forward again.
    /// </summary>
    private float sprintRegenBlockUntil = 0f;

    public bool IsAiming => isAiming;
    public bool IsLocked => inputLockCount > 0;
    public bool IsFirstPerson => isFirstPerson;

    /// <summary>
    /// Locks are counted, so nested callers can each add one, and input stays locked until every
    /// one of them has removed its lock.
    /// </summary>
    public void AddInputLock()
    {
        inputLockCount++;
    }

    /// <summary>
    /// Clamped at zero, so an extra remove can't leave the count negative and make a later add fail
    /// to lock.
    /// </summary>
    public void RemoveInputLock()
    {
        inputLockCount = Mathf.Max(0, inputLockCount - 1);
    }

    // ---------------- UI helpers (exactly what the HUD needs) ----------------
    public bool IsSprinting => isRunning; // sprint happens only when running
    /// <summary>
    /// Fraction of stamina left for a HUD bar; for example 3 of 4 seconds gives 0.75, and a maximum
    /// of zero or less reads as empty.
    /// </summary>
    public float Sprint01 => sprintMaxSeconds <= 0f ? 0f : Mathf.Clamp01(sprintRemaining / sprintMaxSeconds);

    /// <summary>
    /// Reads zero once the cooldown has passed, never a negative value.
    /// </summary>
    public float BulletCooldownRemaining => Mathf.Max(0f, nextFireTime - Time.time);
    public bool BulletReady => Time.time >= nextFireTime;

    // 0..1 where 1 = fully ready, 0 = just fired
    public float BulletCooldown01
    {
        get
        {
            // A near-zero cooldown would divide by almost nothing, so it reports ready. Otherwise,
            // with a 0.12 s cooldown and 0.09 s left, the value is 1 - 0.75 = 0.25.
            if (fireCooldown <= 0.0001f) return 1f;
            return 1f - Mathf.Clamp01(BulletCooldownRemaining / fireCooldown);
        }
    }

    // ---------------- Jump & Gravity ----------------
    [Header("Jump & Gravity")]
    public float jumpForce = 2.5f;
    public float gravity = -9.81f;

    // ---------------- Crouch Settings ----------------
    [Header("Crouch Settings")]
    public float standHeight = 2.0f;
    /// <summary>
    /// Both heights keep the capsule bottom at the pivot, because HandleCrouchAndCapsule sets the
    /// center to half the target height.
    /// </summary>
    public float crouchHeight = 1.2f;
    public float crouchLerpSpeed = 10f;

    // ---------------- No-Legs Capsule ----------------
    [Header("No-Legs CharacterController Capsule")]
    public float noLegsHeight = 0.8f;
    /// <summary>
    /// With the defaults, 0.4 is half of 0.8, so the legless capsule also rests its bottom on the
    /// pivot.
    /// </summary>
    public float noLegsCenterY = 0.4f;

    public float capsuleLerpSpeed = 12f;

    /// <summary>
    /// A value of zero or less is replaced in Awake by the step offset the controller was
    /// configured with.
    /// </summary>
    public float normalStepOffset = 0.3f;
    public float noLegsStepOffset = 0.05f;

    // ---------------- Camera Priority ----------------
    public int freeLookPriority = 10;
    public int aimPriority = 20;
    public int firstPersonPriority = 30;

    /// <summary>
    /// When set, entering first person also clears aiming and snaps the rig weight to zero.
    /// </summary>
    public bool disableAimInFirstPerson = true;

    public KeyCode firstPersonToggleKey = KeyCode.Tab;

    /// <summary>
    /// FPS look speeds are in degrees per second per unit of mouse axis, scaled by deltaTime in
    /// UpdateFirstPersonLook.
    /// </summary>
    public float fpsYawSpeed = 240f;
    public float fpsPitchSpeed = 200f;
    public float fpsMinPitch = -80f;
    public float fpsMaxPitch = 80f;
    public bool lockCursorInFirstPerson = true;

    // ---------------- Aim Target / Constant Distance ----------------
    public float aimDistance = 6f;
    public float yawSpeed = 220f;
    public float pitchSpeed = 180f;
    public float minPitch = -35f;
    public float maxPitch = 65f;
    public bool resetAimOnEnter = true;

    [Header("Aim Target (Constant Distance)")]
    public Transform aimTarget;
    public Transform aimPivot;

    // ---------------- Rig Dynamic Blend ----------------
    [Header("Animation Rigging (Aim Rig Weight)")]
    public Rig[] aimRigs;
    /// <summary>
    /// Used as a per-frame lerp factor multiplied by deltaTime, not as a fixed blend duration.
    /// </summary>
    public float rigBlendSpeed = 12f;

    // ---------------- Rotation ----------------
    [Header("Rotation")]
    public float rotateSpeed = 12f;
    public bool rotateToMoveWhenNotAiming = true;

    // ---------------- Input ----------------
    [Header("Input Buttons (Old Input Manager)")]
    public string aimButtonName = "Fire2";
    public string shootButtonName = "Fire1";

    // ---------------- Fire ----------------
    [Header("Fire")]
    public bool fireOnlyWhileAiming = true;
    public bool allowFireInFirstPerson = true;

    public Transform firePoint;
    public GameObject bulletPrefab;
    public float fireCooldown = 0.12f;

    [Header("Damage")]
    public float baseDamage = 10f;
    public LayerMask hitMask = ~0;

    // ===================== Projectile Bullet Options =====================
    [Header("Projectile Bullets (Collision Damage)")]
    public bool useProjectileBullets = true;
    /// <summary>
    /// Copied onto each spawned BulletProjectile together with the damage, mask and impact
    /// settings.
    /// </summary>
    public float bulletSpeed = 60f;
    public float bulletLife = 3f;

    /// <summary>
    /// The raycast runs only when projectile bullets are off or no bullet prefab is assigned.
    /// </summary>
    [Header("Raycast Fallback (optional)")]
    public bool allowRaycastFallback = true;
    public float rayRange = 100f;
    public float hitForce = 8f;

    [Header("Impact FX (optional)")]
    public GameObject impactPrefab;
    public float impactLife = 1.5f;

    // ---------------- Animator ----------------
    [Header("Animator Params (optional)")]
    public string animParamIsAiming = "isAiming";
    public string shootTrigger = "Shoot";

    [Header("External Toggles")]
    public bool cameraControlEnabled = true;
    public bool locomotionAnimatorEnabled = true;

    // ---------------- Private State ----------------
    private CharacterController controller;
    /// <summary>
    /// Only the vertical component is ever changed; horizontal motion goes through a separate Move
    /// call in HandleMovement.
    /// </summary>
    private Vector3 velocity;

    private bool isGrounded;
    private bool isRunning;
    private bool isCrouching;

    private bool isAiming;
    /// <summary>
    /// The aim state from the previous frame, kept so Update can detect the frame on which aiming
    /// starts.
    /// </summary>
    private bool wasAiming;

    private float rigWeight;
    /// <summary>
    /// The Time.time after which the next shot is allowed.
    /// </summary>
    private float nextFireTime;

    /// <summary>
    /// Third-person aim angles in degrees; pitch is clamped to minPitch..maxPitch.
    /// </summary>
    private float yaw;
    private float pitch;

    /// <summary>
    /// First-person look angles, separate from the aim angles so switching modes doesn't disturb
    /// either of them.
    /// </summary>
    private float fpYaw;
    private float fpPitch;

    /// <summary>
    /// Written each frame by HandleMovement and read by UpdateFacing to turn the body toward the
    /// direction of travel.
    /// </summary>
    private Vector3 lastMoveDir;
    private bool hasMoveInput;

    private float normalStepOffsetCached;
    /// <summary>
    /// Counter behind IsLocked; any value above zero locks input.
    /// </summary>
    private int inputLockCount = 0;

    // ===================== Button-triggered First Person =====================
    private bool isFirstPerson;

    /// <summary>
    /// Sets up references and starts the capsule, cameras, rig, aim target and cursor in a
    /// consistent state before the first Update.
    /// </summary>
    private void Awake()
    {
        controller = GetComponent<CharacterController>();

        if (parts == null)
            parts = GetComponent<SantaPartsManager>();

        if (mainCam == null)
            mainCam = Camera.main;

        if (aimPivot == null)
            aimPivot = transform;

        // Starts from the standing capsule, and the crouch lerp moves on from there.
        controller.height = standHeight;
        controller.center = new Vector3(0f, standHeight / 2f, 0f);

        normalStepOffsetCached = controller.stepOffset;
        if (normalStepOffset <= 0f) normalStepOffset = normalStepOffsetCached;

        // The first-person yaw starts from the body's current heading, so the view doesn't snap on
        // the first look update.
        isFirstPerson = startInFirstPerson;

        fpYaw = transform.eulerAngles.y;
        fpPitch = 0f;

        if (fpLookPivot != null)
            fpLookPivot.localRotation = Quaternion.Euler(fpPitch, 0f, 0f);

        // ---------------- Sprint init ----------------
        sprintRemaining = sprintMaxSeconds;
        sprintRegenBlockUntil = 0f;

        // Aiming is treated as off at startup, so only the first-person choice decides which
        // camera is live.
        ApplyCameraPriorities(false, isFirstPerson);
        SetRigWeightImmediate(0f);

        PlaceAimTargetStraight();
        ApplyCursorState();
    }

    /// <summary>
    /// The order of these steps matters, because later steps read flags that earlier ones have just
    /// set.
    /// </summary>
    private void Update()
    {
        // The grounded state comes from the controller's last Move calls, so it reflects the
        // previous frame's movement.
        CheckGround();
        HandleCrouchAndCapsule();

        // The toggle is read before the lock check, so the view can still be switched while input
        // is locked.
        HandleFirstPersonToggle();

        // ---------------------------
        // Respect locks
        // ---------------------------
        if (IsLocked)
        {
            // While locked, aiming is forced off and the rig blends out, gravity still applies,
            // and stamina only regenerates.
            isAiming = false;
            UpdateRigWeight(false);

            if (cameraControlEnabled)
                SwitchCameras();

            ApplyGravity();

            // Don't allow sprint during locks
            UpdateSprintStamina(false);

            return;
        }

        // First person look
        if (isFirstPerson)
            UpdateFirstPersonLook();

        // With no parts component, aiming is always allowed.
        bool canAim =
            parts == null ||
            parts.CanAimAndShoot;

        // The previous value is saved before isAiming is overwritten, for the aim-entry check
        // below.
        wasAiming = isAiming;

        if (isFirstPerson && disableAimInFirstPerson)
        {
            isAiming = false;
        }
        else
        {
            isAiming = canAim && ReadAimHeld();
        }

        // On the first aiming frame, the target is reset straight ahead of the body so aiming
        // doesn't resume from an old angle.
        if (isAiming && !wasAiming && resetAimOnEnter)
            ResetAimAnglesAndTarget();

        if (isAiming)
            UpdateAimTargetConstantDistance();

        UpdateRigWeight(isAiming);

        if (cameraControlEnabled)
            SwitchCameras();

        HandleMovement();
        HandleJump();
        ApplyGravity();

        HandleFire();

        // In first person the body's yaw is already set by the mouse look, so it isn't turned
        // here.
        if (!isFirstPerson)
            UpdateFacing();

        UpdateAnimator();
    }

    // ---------------------------------------------------------
    // Sprint Stamina Update (call once per frame)
    // ---------------------------------------------------------
    private void UpdateSprintStamina(bool sprintingNow)
    {
        // if feature disabled
        if (sprintMaxSeconds <= 0f)
        {
            // Setting a maximum of zero or less turns stamina off, and with it sprinting, because
            // hasStamina then stays false.
            sprintRemaining = 0f;
            return;
        }

        if (sprintingNow)
        {
            // Drains one second of stamina per second of sprinting, never below zero.
            sprintRemaining -= Time.deltaTime;
            sprintRemaining = Mathf.Max(0f, sprintRemaining);

            // blocked until not sprinting for sprintRegenDelay
            sprintRegenBlockUntil = Time.time + sprintRegenDelay;
            // No regeneration happens on a frame spent sprinting.
            return;
        }

        // not sprinting -> maybe regen
        if (Time.time < sprintRegenBlockUntil)
            return;

        // With the defaults, 4 / 2.5 gives 1.6 s of stamina per second, so a full refill takes
        // about 2.5 s. A refill time under 0.01 s falls back to refilling in one second.
        float regenRatePerSecond = (sprintRegenSeconds <= 0.01f)
            ? sprintMaxSeconds
            : (sprintMaxSeconds / sprintRegenSeconds);

        sprintRemaining += regenRatePerSecond * Time.deltaTime;
        sprintRemaining = Mathf.Min(sprintMaxSeconds, sprintRemaining);
    }

    // ---------------- Movement ----------------
    private void HandleMovement()
    {
        // Cleared first, so an early return leaves the facing step with no move direction.
        hasMoveInput = false;
        lastMoveDir = Vector3.zero;

        // The smoothed axes ramp toward their targets, so the speed rises gradually instead of
        // jumping.
        float x = Input.GetAxis("Horizontal");
        float z = Input.GetAxis("Vertical");

        Vector3 input = new Vector3(x, 0f, z);
        float inputMag01 = Mathf.Clamp01(input.magnitude);

        // Without a parts component, the character acts as if it has two legs and a 1x multiplier.
        int legs = parts == null ? 2 : parts.LegsCount;
        float partsSpeedMul = parts == null ? 1f : parts.MoveSpeedMultiplier;

        // When two legs aren't required, only having no legs can stop running.
        bool canRun = parts == null || parts.CanRun;
        if (!sprintRequiresTwoLegs) canRun = true;
        if (legs <= 0) canRun = false;

        // A small input threshold keeps stick drift or a release ramp from counting as sprinting.
        bool sprintHeld = Input.GetKey(KeyCode.LeftShift) && inputMag01 > 0.1f && !isCrouching;

        // stamina gate
        bool hasStamina = sprintRemaining > 0.02f;

        // Stamina must be above 0.02 s to start or keep sprinting, which stops the bar from
        // stuttering near empty.
        isRunning = canRun && sprintHeld && hasStamina;

        // drain/regen tick based on whether we are sprinting this frame
        UpdateSprintStamina(isRunning);

        // The stamina tick above runs even when there is no movement input, so regeneration
        // continues while standing still.
        float baseSpeed = isCrouching ? crouchSpeed : (isRunning ? runSpeed : walkSpeed);

        float spd;
        // No legs gives a fixed speed and no running. One leg while not running gives oneLegSpeed,
        // capped at crouchSpeed while crouching. Otherwise the base speed is scaled by the parts
        // multiplier, for example 6 * 0.5 = 3 when sprinting with a 0.5 multiplier.
        if (legs <= 0)
        {
            spd = noLegsSpeed;
            isRunning = false;
        }
        else if (legs == 1 && oneLegSpeed > 0f && !isRunning)
        {
            spd = isCrouching ? Mathf.Min(crouchSpeed, oneLegSpeed) : oneLegSpeed;
        }
        else
        {
            spd = baseSpeed * partsSpeedMul;
        }

        // The speed is still worked out on idle frames so that isRunning and stamina stay current.
        if (inputMag01 < 0.01f) return;

        Transform baseT = null;

        // First person moves relative to the look pivot, and third person moves relative to the
        // main camera.
        if (isFirstPerson && fpLookPivot != null) baseT = fpLookPivot;
        else if (mainCam != null) baseT = mainCam.transform;

        if (baseT == null) return;

        Vector3 camForward = baseT.forward;
        // The vertical parts are removed so that looking up or down doesn't slow ground movement
        // or push the body into the air.
        camForward.y = 0f;
        Vector3 camRight = baseT.right;
        camRight.y = 0f;

        // Normalising stops a diagonal input from moving about 1.41 times faster; the smoothed
        // axis size itself is not used to scale the speed.
        Vector3 moveDir = camForward.normalized * z + camRight.normalized * x;
        if (moveDir.sqrMagnitude > 0.0001f) moveDir.Normalize();

        controller.Move(moveDir * spd * Time.deltaTime);

        hasMoveInput = true;
        lastMoveDir = moveDir;
    }

    private void HandleFirstPersonToggle()
    {
        if (Input.GetKeyDown(firstPersonToggleKey))
        {
            isFirstPerson = !isFirstPerson;

            if (isFirstPerson)
            {
                // Entering first person takes the current heading and pivot pitch, so the view
                // continues from where it was.
                fpYaw = transform.eulerAngles.y;

                // Local euler angles come back in 0..360, so they are converted to the signed
                // range before clamping.
                if (fpLookPivot != null)
                    fpPitch = NormalizePitch(fpLookPivot.localEulerAngles.x);
                else
                    fpPitch = 0f;

                if (disableAimInFirstPerson)
                {
                    isAiming = false;
                    SetRigWeightImmediate(0f);
                }
            }

            // Cameras and cursor are updated straight away rather than waiting for the next
            // Update.
            ApplyCameraPriorities(isAiming, isFirstPerson);
            ApplyCursorState();
        }
    }

    private void ApplyCursorState()
    {
        // With locking disabled, the cursor is left exactly as it is.
        if (!lockCursorInFirstPerson) return;

        if (isFirstPerson)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    private void UpdateFirstPersonLook()
    {
        float mx = Input.GetAxis("Mouse X");
        float my = Input.GetAxis("Mouse Y");

        // Moving the mouse up gives a positive Y, and subtracting it lowers the pitch, which looks
        // upward.
        fpYaw += mx * fpsYawSpeed * Time.deltaTime;
        fpPitch -= my * fpsPitchSpeed * Time.deltaTime;
        fpPitch = Mathf.Clamp(fpPitch, fpsMinPitch, fpsMaxPitch);

        // The whole body turns with the yaw, while only the pivot takes the pitch, so the capsule
        // stays upright.
        transform.rotation = Quaternion.Euler(0f, fpYaw, 0f);

        if (fpLookPivot != null)
            fpLookPivot.localRotation = Quaternion.Euler(fpPitch, 0f, 0f);
    }

    private static float NormalizePitch(float eulerX)
    {
        // For example, 350 becomes -10, so clamping against limits like -80..80 works.
        if (eulerX > 180f) eulerX -= 360f;
        return eulerX;
    }

    private bool ReadAimHeld()
    {
        // An empty button name falls back to the raw right mouse button.
        if (!string.IsNullOrEmpty(aimButtonName))
            return Input.GetButton(aimButtonName);

        return Input.GetMouseButton(1);
    }

    /// <summary>
    /// Reads only the press frame, so holding the button fires once per press, not once per
    /// cooldown.
    /// </summary>
    private bool ReadShootDown()
    {
        if (!string.IsNullOrEmpty(shootButtonName))
            return Input.GetButtonDown(shootButtonName);

        return Input.GetMouseButtonDown(0);
    }

    // ---------------- Ground / Jump / Crouch ----------------
    private void CheckGround()
    {
        isGrounded = controller.isGrounded;

        if (animator != null)
            animator.SetBool("isGrounded", isGrounded);

        // A small negative value, rather than zero, keeps the controller pressed into the ground
        // so the next Move still reports it as grounded.
        if (isGrounded && velocity.y < 0f)
            velocity.y = -2f;
    }

    private void UpdateFacing()
    {
        Vector3 face = Vector3.zero;

        // Aiming turns the body toward the target, flattened to the horizontal plane; otherwise it
        // turns toward the last move direction when that option is on.
        if (isAiming && aimTarget != null)
        {
            face = aimTarget.position - transform.position;
            face.y = 0f;
        }
        else if (rotateToMoveWhenNotAiming && hasMoveInput)
        {
            face = lastMoveDir;
            face.y = 0f;
        }

        // With nothing to face, the body keeps its current rotation.
        if (face.sqrMagnitude < 0.0001f) return;

        Quaternion targetRot = Quaternion.LookRotation(face.normalized);
        // Each frame the body turns a fraction deltaTime * rotateSpeed of the way, about 0.2 at 60
        // fps with the default 12, which gives an eased turn.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime * rotateSpeed);
    }

    private void HandleJump()
    {
        if (Input.GetButtonDown("Jump") && isGrounded && !isCrouching)
        {
            // This is v = sqrt(2gh), so jumpForce acts as the jump height: 2.5 with gravity -9.81
            // gives sqrt(49.05), about 7.0 upward.
            velocity.y = Mathf.Sqrt(jumpForce * -2f * gravity);
            if (animator != null) animator.SetTrigger("Jump");
        }
    }

    private void HandleCrouchAndCapsule()
    {
        // Only a parts component reporting zero legs counts as legless; without one, crouching is
        // allowed.
        bool noLegs = (parts != null && parts.LegsCount == 0);

        if (!noLegs)
        {
            if (Input.GetKeyDown(KeyCode.C))
                isCrouching = !isCrouching;
        }
        else
        {
            isCrouching = false;
        }

        float targetHeight;
        float targetCenterY;

        // The legless capsule also uses a lower step offset, which changes which ledges it can
        // climb.
        if (noLegs)
        {
            targetHeight = noLegsHeight;
            targetCenterY = noLegsCenterY;
            controller.stepOffset = noLegsStepOffset;
        }
        else
        {
            targetHeight = isCrouching ? crouchHeight : standHeight;
            targetCenterY = targetHeight / 2f;
            controller.stepOffset = normalStepOffset;
        }

        // An exponential approach: each frame it covers the same fraction of the remaining gap, so
        // it eases in and never quite overshoots.
        float lerpSpeed = Time.deltaTime * (noLegs ? capsuleLerpSpeed : crouchLerpSpeed);

        controller.height = Mathf.Lerp(controller.height, targetHeight, lerpSpeed);
        float newCenterY = Mathf.Lerp(controller.center.y, targetCenterY, lerpSpeed);
        controller.center = new Vector3(0f, newCenterY, 0f);

        if (animator != null)
            animator.SetBool("isCrouching", isCrouching);
    }

    private void ApplyGravity()
    {
        // Velocity accumulates gravity every frame, including while locked, and moves the body in
        // a second Move call after the input movement.
        velocity.y += gravity * Time.deltaTime;
        controller.Move(velocity * Time.deltaTime);
    }

    // ---------------- Aim Target / Reset ----------------
    private void ResetAimAnglesAndTarget()
    {
        // The aim yaw starts from the body's heading with level pitch, matching where
        // PlaceAimTargetStraight puts the target.
        yaw = transform.eulerAngles.y;
        pitch = 0f;
        PlaceAimTargetStraight();
    }

    private void PlaceAimTargetStraight()
    {
        if (aimTarget == null || aimPivot == null) return;

        // Flattened so the target sits level; a zero forward falls back to world forward to avoid
        // normalising a zero vector.
        Vector3 f = transform.forward;
        f.y = 0f;

        if (f.sqrMagnitude < 0.0001f)
            f = Vector3.forward;

        f.Normalize();
        aimTarget.position = aimPivot.position + f * aimDistance;
    }

    private void UpdateAimTargetConstantDistance()
    {
        if (aimTarget == null || aimPivot == null) return;

        float mx = Input.GetAxis("Mouse X");
        float my = Input.GetAxis("Mouse Y");

        // Yaw is not clamped and can grow past 360, which Euler handles.
        yaw += mx * yawSpeed * Time.deltaTime;
        pitch -= my * pitchSpeed * Time.deltaTime;
        pitch = Mathf.Clamp(pitch, minPitch, maxPitch);

        Quaternion rot = Quaternion.Euler(pitch, yaw, 0f);
        Vector3 dir = rot * Vector3.forward;

        // The direction is already unit length from rotating forward; the target always sits
        // exactly aimDistance from the pivot.
        aimTarget.position = aimPivot.position + dir.normalized * aimDistance;
    }

    // ---------------- Rig Weight ----------------
    private void UpdateRigWeight(bool aimingNow)
    {
        // The blend eases toward full weight while aiming and toward zero otherwise, and every
        // non-null rig gets the same weight.
        float target = aimingNow ? 1f : 0f;
        rigWeight = Mathf.Lerp(rigWeight, target, Time.deltaTime * rigBlendSpeed);

        if (aimRigs == null) return;
        for (int i = 0; i < aimRigs.Length; i++)
        {
            if (aimRigs[i] != null)
                aimRigs[i].weight = rigWeight;
        }
    }

    /// <summary>
    /// Skips the blend; used when first person turns aiming off at once and at startup.
    /// </summary>
    private void SetRigWeightImmediate(float w)
    {
        rigWeight = w;

        if (aimRigs == null) return;
        for (int i = 0; i < aimRigs.Length; i++)
        {
            if (aimRigs[i] != null)
                aimRigs[i].weight = w;
        }
    }

    // ---------------- Fire ----------------
    private void HandleFire()
    {
        // The parts component can block firing entirely, even in first person.
        if (parts != null && !parts.CanAimAndShoot)
            return;

        // When firing needs aim, first person still allows hip-fire if allowFireInFirstPerson is
        // set.
        if (fireOnlyWhileAiming && !isAiming)
        {
            if (!isFirstPerson || !allowFireInFirstPerson)
                return;
        }

        if (!ReadShootDown()) return;
        if (Time.time < nextFireTime) return;
        // The cooldown starts only on an accepted shot, so presses made during the cooldown are
        // dropped, not queued.
        nextFireTime = Time.time + fireCooldown;

        if (animator != null && !string.IsNullOrEmpty(shootTrigger))
            animator.SetTrigger(shootTrigger);

        // Without a fire point, shots start at the body's pivot.
        Vector3 origin = firePoint != null ? firePoint.position : transform.position;

        Vector3 dir;
        // The aim target only follows the aim, so a first-person shot without it uses the look.
        if (aimTarget != null && (isAiming || !isFirstPerson))
        {
            dir = (aimTarget.position - origin).normalized;
        }
        else if (isFirstPerson && fpLookPivot != null)
        {
            dir = fpLookPivot.forward.normalized;
        }
        else if (mainCam != null)
        {
            dir = mainCam.transform.forward.normalized;
        }
        else
        {
            dir = transform.forward;
        }

        // Damage is fixed at the moment of firing, so later part changes don't affect bullets
        // already in flight.
        float partsDamageMul = parts == null ? 1f : parts.DamageMultiplier;
        float dmg = baseDamage * partsDamageMul;

        if (useProjectileBullets && bulletPrefab != null)
        {
            // The bullet is spawned pointing along the shot direction.
            GameObject go = Instantiate(bulletPrefab, origin, Quaternion.LookRotation(dir));
            if (go.TryGetComponent<BulletProjectile>(out var bp))
            {
                bp.speed = bulletSpeed;
                bp.lifetime = bulletLife;
                bp.damage = dmg;
                bp.hitMask = hitMask;
                bp.impactPrefab = impactPrefab;
                bp.impactLife = impactLife;
                bp.Init(dir);
            }
            // The method returns here whether or not the spawned object has a BulletProjectile, so
            // the raycast doesn't also run.
            return;
        }

        if (!allowRaycastFallback) return;

        // Trigger colliders are ignored, and only layers in hitMask can be hit within rayRange.
        if (Physics.Raycast(origin, dir, out RaycastHit hit, rayRange, hitMask, QueryTriggerInteraction.Ignore))
        {
            if (impactPrefab != null)
            {
                // The impact effect faces out along the surface normal and is destroyed after
                // impactLife seconds.
                Quaternion rot = Quaternion.LookRotation(hit.normal);
                GameObject fx = Instantiate(impactPrefab, hit.point, rot);
                Destroy(fx, impactLife);
            }

            // The search climbs the parents, so hitting a child collider still damages its root
            // object.
            IDamageable target = hit.collider.GetComponentInParent<IDamageable>();
            if (target != null) target.TakeDamage(dmg);

            // The impulse is applied at the hit point, so off-center hits can also spin the body.
            if (hit.rigidbody != null)
                hit.rigidbody.AddForceAtPosition(dir * hitForce, hit.point, ForceMode.Impulse);
        }
    }

    // ---------------- Cameras ----------------
    private void SwitchCameras()
    {
        ApplyCameraPriorities(isAiming, isFirstPerson);
    }

    /// <summary>
    /// First person silences both other cameras. Otherwise the two priorities swap, so the aim
    /// camera is live while aiming, as long as aimPriority is above freeLookPriority.
    /// </summary>
    private void ApplyCameraPriorities(bool aimingNow, bool firstPersonNow)
    {
        if (firstPersonCam != null)
            firstPersonCam.Priority = firstPersonNow ? firstPersonPriority : 0;

        if (firstPersonNow)
        {
            if (freeLookCam != null) freeLookCam.Priority = 0;
            if (aimCam != null) aimCam.Priority = 0;
            return;
        }

        if (freeLookCam != null)
            freeLookCam.Priority = aimingNow ? freeLookPriority : aimPriority;

        if (aimCam != null)
            aimCam.Priority = aimingNow ? aimPriority : freeLookPriority;
    }

    // ---------------- Animator ----------------
    private void UpdateAnimator()
    {
        // Can be switched off from outside so another system can drive the locomotion parameters.
        if (!locomotionAnimatorEnabled) return;
        if (animator == null) return;

        // Raw axes are used here, unlike the smoothed ones in movement, so the animation reacts to
        // input at once.
        float x = Input.GetAxisRaw("Horizontal");
        float z = Input.GetAxisRaw("Vertical");

        Vector3 input = new Vector3(x, 0f, z);
        float inputMag01 = Mathf.Clamp01(input.magnitude);

        // Idle gives 0. Sprinting gives 1. Crouching halves the input size. Aiming without running
        // scales by 0.75, so crouch plus aim at full input gives 0.375.
        float speedParam = 0f;
        if (inputMag01 > 0.01f)
        {
            speedParam = inputMag01;
            if (isRunning) speedParam = 1f;
            else if (isCrouching) speedParam *= 0.5f;
            if (isAiming && !isRunning) speedParam *= 0.75f;
        }

        // Damping over 0.1 s smooths the parameter, making up for the raw input above.
        animator.SetFloat("Speed", speedParam, 0.1f, Time.deltaTime);
        animator.SetBool("isRunning", isRunning);

        // The optional aim parameter is set only if the controller defines it as a bool.
        if (!string.IsNullOrEmpty(animParamIsAiming) && AnimatorHasBool(animator, animParamIsAiming))
            animator.SetBool(animParamIsAiming, isAiming);
    }

    /// <summary>
    /// Scans every parameter on each call; it is called once per frame from UpdateAnimator.
    /// </summary>
    private static bool AnimatorHasBool(Animator anim, string paramName)
    {
        foreach (var p in anim.parameters)
            if (p.type == AnimatorControllerParameterType.Bool && p.name == paramName)
                return true;

        return false;
    }
}
