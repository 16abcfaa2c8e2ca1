/*
 * A key-toggled rocket strike mode: entry locks the player controller, pins the player's
 * horizontal position, raises a top-down Cinemachine camera's priority, swaps the left leg for a
 * rocket leg object and shows a ground marker. While the mode is active, Update runs once per
 * frame. It pins the player, pans the camera rig with the movement axes while easing its height
 * toward the ground, keeps the camera pitched straight down, and moves the marker to where the
 * mouse ray meets ground. Fire1 spawns a rocket prefab aimed at the marker. The rocket's
 * completion callback, or Escape, runs ForceExitToDefault, which reverses the changes recorded at
 * entry.
 */
using UnityEngine;
using Unity.Cinemachine;

public class RocketAttackAbility : MonoBehaviour
{
    [Header("Activation")]
    public KeyCode rocketModeKey = KeyCode.R;


    /// <summary>
    /// Entry is refused only when parts is assigned and lacks the left leg; with parts null the
    /// requirement is skipped entirely.
    /// </summary>
    public bool requireLeftLegCollected = true;

    [Header("Refs")]
    public SantaController controller;
    public SantaPartsManager parts;
    public Animator animator;

    [Header("Animator Params (optional)")]
    public string rocketAttackTrigger = "RocketAttack";
    public string rocketModeBool = "RocketMode";
    public string rocketLaunchedBool = "RocketLaunched";

    /// <summary>
    /// The cooldown starts when rocket mode is entered, not at launch: entering at t=10 with 2
    /// seconds allows the next entry at t=12.
    /// </summary>
    public float cooldown = 2f;

    // ---------------------------
    // Visuals: Hide Leg + Show Rocket object
    // ---------------------------
    [Header("Hide Leg + Show Rocket")]
    public bool hideLeftLegDuringRocket = true;
    public GameObject rocketLegObject;
    /// <summary>
    /// When false, the rocket leg object stays active after its first entry, because Awake and exit
    /// only hide it under this flag.
    /// </summary>
    public bool hideRocketLegObjectWhenNotActive = true;

    [Header("Top Down Camera (Cinemachine)")]
    public CinemachineCamera rocketTopDownCam;
    /// <summary>
    /// Applied to the top-down camera only while the mode is active; the previous priority is saved
    /// at entry and written back on exit.
    /// </summary>
    public int rocketCamPriority = 50;
    public Transform camRig;

    [Tooltip("If camHeightIsOffsetFromGround = true, this is OFFSET above ground. If false, this is WORLD Y.")]
    public float camHeight = 18f;

    public float camMoveSpeed = 10f;
    public float camMoveFastSpeed = 18f;

    // ---------------------------
    // Aiming / Marker
    // ---------------------------
    [Header("Aiming")]
    public LayerMask groundMask = ~0;
    public float rayDistance = 500f;
    public Camera aimScreenCamera;
    public Transform targetMarker;

    [Tooltip("When Rocket Mode starts, marker is placed this far from player.")]
    public float spawnDistanceFromPlayer = 8f;

    [Tooltip("Extra offset applied when spawning marker (x=right, y=up, z=forward).")]
    public Vector3 spawnOffset = Vector3.zero;

    [Header("Marker Surface Align")]
    [Tooltip("If true, marker will align perpendicular to the ground surface normal.")]
    public bool alignMarkerToSurface = true;

    [Tooltip("If true: marker UP = surface normal (recommended). If false: marker FORWARD = surface normal.")]
    public bool markerUpAlignsToNormal = true;

    [Tooltip("Small offset along surface normal to avoid flicker/z-fighting.")]
    public float markerSurfaceOffset = 0.02f;

    // NOTE: lockMarkerY can make marker float in mid-air if the player/ground height changes.
    [Header("Marker Y Lock (NOT recommended)")]
    public bool lockMarkerY = false;
    /// <summary>
    /// Captured from the marker in Awake when locking is on, then overwritten by every grounded
    /// placement, so the locked height follows the last ground height seen.
    /// </summary>
    public float markerFixedY = 0f;

    public bool hideMarkerAfterLaunch = true;

    // ---------------------------
    // Rocket
    // ---------------------------
    [Header("Rocket Spawn / Prefab")]
    public Transform rocketSpawn;
    public GameObject rocketPrefab;
    public float rocketDamage = 50f;
    public LayerMask rocketDamageMask = ~0;

    /// <summary>
    /// Same test as CanUseRocket: past the cooldown and not already in the mode.
    /// </summary>
    public bool RocketReady => Time.time >= nextAllowedTime && !rocketModeActive;
    public bool rocketModeActive { get; private set; }
    public bool rocketLaunched { get; private set; }

    /// <summary>
    /// Time.time at which entry is allowed again; starting at zero lets the first press work
    /// immediately.
    /// </summary>
    float nextAllowedTime = 0f;
    /// <summary>
    /// Filled in Awake and refreshed on each entry, so exit restores whatever priority the camera
    /// had just before the mode began.
    /// </summary>
    int savedRocketCamPriority;

    // input lock bookkeeping
    bool tookLock = false;

    // root motion fix
    bool savedRootMotion;
    /// <summary>
    /// Guards the restore so exit writes back root motion only when entry actually saved it.
    /// </summary>
    bool savedRootMotionValid = false;

    // ---------------------------
    // Player must NOT move
    // ---------------------------
    [Header("Player should NOT move during Rocket Mode")]
    public bool freezePlayerXZDuringRocket = true;
    public bool detachFromCamRigIfParented = true;
    public bool disableAnimatorRootMotionDuringRocket = true;

    /// <summary>
    /// Set only when entry unparented the player from camRig; exit reparents to it with world
    /// position kept, then clears both.
    /// </summary>
    Transform savedParent;
    bool detached = false;
    /// <summary>
    /// Horizontal position captured at entry; MaintainFrozenPlayer writes its X and Z back every
    /// frame.
    /// </summary>
    Vector3 frozenPlayerPos;

    // ---------------------------
    // Marker must stay on ground + follow camera movement + adapt height
    // ---------------------------
    [Header("Marker MUST stay on ground + adapt to height")]
    [Tooltip("Forces marker to use hit.point (ground) even if lockMarkerY is enabled.")]
    public bool forceMarkerOnGround = true;

    [Tooltip("If raycast misses, keep last valid marker position instead of snapping to air.")]
    public bool keepLastValidMarker = true;

    /// <summary>
    /// Entry always caches a placement via PlaceMarkerNearPlayer when a marker exists, so a mouse
    /// miss falls back to a position from the current session.
    /// </summary>
    bool hasLastMarker = false;
    Vector3 lastMarkerPos;
    Quaternion lastMarkerRot;

    // ---------------------------
    // Rocket camera must stay perpendicular (90 degrees down)
    // ---------------------------
    [Header("Top-down camera stays perpendicular + adapts to ground height")]
    public bool forcePerpendicularTopDown = true;

    [Tooltip("If true: camRig.y = groundY + camHeight (recommended). If false: camRig.y = camHeight.")]
    public bool camHeightIsOffsetFromGround = true;

    [Tooltip("Ground mask used to place the camera rig height. If set to Nothing (0), groundMask is used.")]
    public LayerMask camGroundMask = 0;

    /// <summary>
    /// Rate of the exponential height smoothing in UpdateCameraRigHeightOnly; larger values close
    /// the gap faster.
    /// </summary>
    public float camHeightLerpSpeed = 12f;
    public float camRayStartAbove = 80f;
    public float camRayLength = 300f;

    /// <summary>
    /// Fills unassigned references from this object, its children and the main camera, and hides
    /// the rocket leg object and captures its priority before any entry.
    /// </summary>
    void Awake()
    {
        if (controller == null) controller = GetComponent<SantaController>();
        if (parts == null) parts = GetComponent<SantaPartsManager>();
        if (animator == null) animator = GetComponentInChildren<Animator>();

        if (aimScreenCamera == null) aimScreenCamera = Camera.main;

        if (rocketTopDownCam != null)
            savedRocketCamPriority = rocketTopDownCam.Priority;

        if (rocketLegObject != null && hideRocketLegObjectWhenNotActive)
            rocketLegObject.SetActive(false);

        if (targetMarker != null && lockMarkerY)
            markerFixedY = targetMarker.position.y;
    }

    void Update()
    {
        // While the mode is inactive only the activation key is checked; all rocket-mode work
        // below is skipped.
        if (!rocketModeActive)
        {
            if (Input.GetKeyDown(rocketModeKey))
                TryEnterRocketMode();
            return;
        }

        // The player is pinned first, then the rig is moved and the camera leveled, before the
        // marker ray is cast for this frame.
        MaintainFrozenPlayer();
        UpdateCameraRigMoveAndHeight();
        ForceTopDownPerpendicular();

        // Keep marker visible until launch
        if (!rocketLaunched && targetMarker != null && !targetMarker.gameObject.activeSelf)
            targetMarker.gameObject.SetActive(true);

        // Aiming, firing and cancel are accepted only before launch; after launch only Escape is
        // read, so the mode otherwise ends through the rocket's callback.
        if (!rocketLaunched)
        {
            UpdateMouseTargetGrounded(); // follows mouse + hugs ground height

            if (Input.GetButtonDown("Fire1"))
                LaunchRocket();

            if (Input.GetKeyDown(KeyCode.Escape))
                ForceExitToDefault();
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.Escape))
                ForceExitToDefault();
        }
    }

    /// <summary>
    /// Each change made here is recorded in a flag or saved value so ForceExitToDefault can reverse
    /// it.
    /// </summary>
    void TryEnterRocketMode()
    {
        if (Time.time < nextAllowedTime) return;

        if (requireLeftLegCollected && parts != null && !parts.HasPart(SantaPartType.LeftLeg))
            return;

        rocketModeActive = true;
        rocketLaunched = false;
        // Cooldown is spent at entry, so a session cancelled with Escape still waits the full
        // cooldown.
        nextAllowedTime = Time.time + cooldown;

        // Lock locomotion/camera + vertical movement
        if (controller != null)
        {
            // The controller's camera and locomotion animation are disabled alongside the lock;
            // exit re-enables both.
            controller.AddInputLock();
            tookLock = true;

            controller.cameraControlEnabled = false;
            controller.locomotionAnimatorEnabled = false;
        }

        // Root motion fix: prevent animator from moving player
        if (animator != null && disableAnimatorRootMotionDuringRocket)
        {
            savedRootMotion = animator.applyRootMotion;
            savedRootMotionValid = true;
            // With root motion off, entry animations cannot move the player away from the frozen
            // position.
            animator.applyRootMotion = false;
        }

        // Detach from camRig if needed
        if (detachFromCamRigIfParented && camRig != null && transform.parent == camRig)
        {
            savedParent = camRig;
            // Passing true keeps the player's world position, so the later rig panning no longer
            // drags the player along.
            transform.SetParent(null, true);
            detached = true;
        }

        // Freeze player XZ
        if (freezePlayerXZDuringRocket)
            frozenPlayerPos = transform.position;

        // Animator controls ONLY visuals
        if (animator != null)
        {
            if (!string.IsNullOrEmpty(rocketAttackTrigger))
                animator.SetTrigger(rocketAttackTrigger);

            // Bool parameters missing from the controller are ignored, so the names can stay set
            // even without matching parameters.
            SetAnimatorBoolSafe(rocketModeBool, true);
            SetAnimatorBoolSafe(rocketLaunchedBool, false);
        }

        // Hide left leg model (visual only)
        if (hideLeftLegDuringRocket && parts != null)
            parts.SetOverrideScale(SantaPartType.LeftLeg, Vector3.zero);

        // Show rocket leg object
        if (rocketLegObject != null)
            rocketLegObject.SetActive(true);

        // Make rocket cam active
        if (rocketTopDownCam != null)
        {
            // Saved again here so a priority changed after Awake is the one restored on exit.
            savedRocketCamPriority = rocketTopDownCam.Priority;
            rocketTopDownCam.Priority = rocketCamPriority;
        }

        // Move camera rig to player's X/Z immediately + set height correctly
        if (camRig != null)
        {
            Vector3 p = transform.position;
            // The rig is centered over the player at once, keeping its current Y; the height
            // update then eases Y only part of the way this frame.
            camRig.position = new Vector3(p.x, camRig.position.y, p.z);
            UpdateCameraRigHeightOnly();
        }

        // Put marker near player
        PlaceMarkerNearPlayer();

        // Marker visible until launch
        if (targetMarker != null)
            targetMarker.gameObject.SetActive(true);
    }

    /// <summary>
    /// Resets X and Z to the entry values each frame but keeps the current Y, so vertical motion
    /// such as falling still applies.
    /// </summary>
    void MaintainFrozenPlayer()
    {
        if (!freezePlayerXZDuringRocket) return;
        Vector3 p = transform.position;
        transform.position = new Vector3(frozenPlayerPos.x, p.y, frozenPlayerPos.z);
    }

    void UpdateCameraRigMoveAndHeight()
    {
        if (camRig == null) return;

        float x = Input.GetAxisRaw("Horizontal"); // A/D
        float z = Input.GetAxisRaw("Vertical");   // W/S (top-down)

        Vector3 moveDir = new Vector3(x, 0f, z);
        // Only lengths above 1 are normalized: diagonal input (1,0,1) has length 1.414 and becomes
        // 1, while partial analog input keeps its smaller length.
        if (moveDir.sqrMagnitude > 1f) moveDir.Normalize();

        float spd = Input.GetKey(KeyCode.LeftShift) ? camMoveFastSpeed : camMoveSpeed;

        Vector3 pos = camRig.position + moveDir * spd * Time.deltaTime;
        // Only the panned X and Z are taken; Y is left for the height step below.
        camRig.position = new Vector3(pos.x, camRig.position.y, pos.z);

        UpdateCameraRigHeightOnly();
    }

    /// <summary>
    /// In offset mode the ray starts above the rig: rig at y=20, start 80 above gives y=100, and a
    /// 300 length reaches y=-200. A hit at y=3 targets 21, while a miss targets the current Y so
    /// nothing changes. In world mode camHeight is used directly.
    /// </summary>
    void UpdateCameraRigHeightOnly()
    {
        if (camRig == null) return;

        float desiredY = camHeight;

        if (camHeightIsOffsetFromGround)
        {
            LayerMask mask = (camGroundMask.value != 0) ? camGroundMask : groundMask;

            Vector3 rayStart = camRig.position + Vector3.up * camRayStartAbove;

            if (Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, camRayLength, mask, QueryTriggerInteraction.Ignore))
                desiredY = hit.point.y + camHeight;
            else
                desiredY = camRig.position.y;
        }

        // Frame-rate-independent smoothing: at rate 12 and 0.016 s per frame, t = 1 - e^-0.192 ≈
        // 0.175, so about 17.5 percent of the remaining gap closes that frame.
        float t = 1f - Mathf.Exp(-camHeightLerpSpeed * Time.deltaTime);
        float newY = Mathf.Lerp(camRig.position.y, desiredY, t);
        camRig.position = new Vector3(camRig.position.x, newY, camRig.position.z);
    }

    void ForceTopDownPerpendicular()
    {
        if (!forcePerpendicularTopDown) return;
        if (rocketTopDownCam == null) return;

        // Keep yaw, force pitch 90 (looking straight down)
        Vector3 e = rocketTopDownCam.transform.eulerAngles;
        // Pitch is fixed at 90 and roll at 0 while the current yaw is kept, so panning axes stay
        // aligned with the view.
        rocketTopDownCam.transform.rotation = Quaternion.Euler(90f, e.y, 0f);
    }

    // ---------------------------
    // Marker placement: adapts to height/ground
    // ---------------------------
    void PlaceMarkerNearPlayer()
    {
        if (targetMarker == null) return;

        Camera cam = (aimScreenCamera != null) ? aimScreenCamera : Camera.main;

        Vector3 camForward = (cam != null) ? cam.transform.forward : transform.forward;
        // Forward is flattened onto the ground plane; a camera looking straight down flattens to
        // nearly zero, which the next line replaces with the player's forward.
        camForward.y = 0f;

        if (camForward.sqrMagnitude < 0.0001f) camForward = transform.forward;
        camForward.Normalize();

        // Up crossed with forward gives the right direction: up (0,1,0) and forward (0,0,1) give
        // (1,0,0).
        Vector3 camRight = Vector3.Cross(Vector3.up, camForward).normalized;

        // Example: player at the origin facing +Z, distance 8 and offset (1,0,2) give a spawn
        // point of (1,0,10).
        Vector3 spawnPos =
            transform.position +
            camForward * spawnDistanceFromPlayer +
            camRight * spawnOffset.x +
            Vector3.up * spawnOffset.y +
            camForward * spawnOffset.z;

        // Try hitting ground near spawn
        Vector3 rayStart = spawnPos + Vector3.up * 50f;

        // The ray starts 50 above the spawn point and reaches 150 below it; the fallback ray
        // reaches 450 below from the same start.
        if (Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, 200f, groundMask, QueryTriggerInteraction.Ignore))
        {
            ApplyMarkerHitGrounded(hit);
        }
        else
        {
            // fallback: longer ray down from the same start point
            if (Physics.Raycast(new Vector3(spawnPos.x, rayStart.y, spawnPos.z), Vector3.down,
                                out RaycastHit hit2, 500f, groundMask, QueryTriggerInteraction.Ignore))
            {
                ApplyMarkerHitGrounded(hit2);
            }
            else
            {
                // final fallback: use the player's height
                Vector3 fallback = new Vector3(spawnPos.x, transform.position.y, spawnPos.z);
                // Only position is set here, so the marker keeps its previous rotation.
                targetMarker.position = fallback;
            }
        }

        // Cached even for the height fallback, so later mouse misses revert to this spot.
        CacheLastMarker();
    }

    void UpdateMouseTargetGrounded()
    {
        if (targetMarker == null) return;

        Camera cam = (aimScreenCamera != null) ? aimScreenCamera : Camera.main;
        if (cam == null) return;

        // The mouse ray is cast through the aiming camera; on a miss the marker holds its last
        // cached pose instead of moving.
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out RaycastHit hit, rayDistance, groundMask, QueryTriggerInteraction.Ignore))
        {
            ApplyMarkerHitGrounded(hit);
            CacheLastMarker();
        }
        else
        {
            // If we don't hit ground (e.g. mouse above horizon), keep last good position
            if (keepLastValidMarker && hasLastMarker)
            {
                targetMarker.position = lastMarkerPos;
                targetMarker.rotation = lastMarkerRot;
            }
        }
    }

    void ApplyMarkerHitGrounded(RaycastHit hit)
    {
        if (targetMarker == null) return;

        // Locked height takes effect only when forceMarkerOnGround is off; otherwise the marker
        // always sits on the hit surface.
        bool useLockedY = lockMarkerY && !forceMarkerOnGround;

        // A zero-length normal falls back to world up so the offset and rotation below still have
        // a direction.
        Vector3 n = (hit.normal.sqrMagnitude > 0.0001f) ? hit.normal.normalized : Vector3.up;

        if (useLockedY)
        {
            // Keep fixed Y (not recommended)
            targetMarker.position = new Vector3(hit.point.x, markerFixedY, hit.point.z);
        }
        else
        {
            // Hug hit surface + small offset along normal (prevents flicker)
            targetMarker.position = hit.point + n * markerSurfaceOffset;

            // Keep markerFixedY in step with the grounded height
            markerFixedY = targetMarker.position.y;
        }

        if (!alignMarkerToSurface) return;

        if (markerUpAlignsToNormal)
        {
            // Marker Y axis = surface normal. Forward is projected onto plane.
            Vector3 forward = Vector3.ProjectOnPlane(hit.point - transform.position, n);

            // When the player stands on the target, camera forward, then player forward, then a
            // fixed cross product are tried; with n up, Cross(up, right) gives (0,0,-1).
            if (forward.sqrMagnitude < 0.0001f)
            {
                Camera cam = (aimScreenCamera != null) ? aimScreenCamera : Camera.main;
                forward = Vector3.ProjectOnPlane(cam != null ? cam.transform.forward : transform.forward, n);
            }
            if (forward.sqrMagnitude < 0.0001f)
                forward = Vector3.ProjectOnPlane(transform.forward, n);
            if (forward.sqrMagnitude < 0.0001f)
                forward = Vector3.Cross(n, Vector3.right);

            targetMarker.rotation = Quaternion.LookRotation(forward.normalized, n);
        }
        else
        {
            // Marker Z axis = surface normal
            targetMarker.rotation = Quaternion.LookRotation(n, Vector3.up);
        }
    }

    void CacheLastMarker()
    {
        if (targetMarker == null) return;
        hasLastMarker = true;
        lastMarkerPos = targetMarker.position;
        lastMarkerRot = targetMarker.rotation;
    }

    // ---------------------------
    // Launch / Exit
    // ---------------------------
    void LaunchRocket()
    {
        // With any required reference missing the session ends without launching, and the cooldown
        // set at entry still applies.
        if (rocketPrefab == null || rocketSpawn == null || targetMarker == null)
        {
            ForceExitToDefault();
            return;
        }

        rocketLaunched = true;

        if (animator != null)
            SetAnimatorBoolSafe(rocketLaunchedBool, true);

        if (hideMarkerAfterLaunch && targetMarker != null)
            targetMarker.gameObject.SetActive(false);

        // The target is captured now, so later marker changes do not affect the rocket.
        Vector3 targetPos = targetMarker.position;

        GameObject go = Instantiate(rocketPrefab, rocketSpawn.position, Quaternion.identity);
        RocketProjectile proj = go.GetComponent<RocketProjectile>();

        // The projectile receives OnRocketFinished as its completion callback; a prefab without
        // RocketProjectile ends the session after a fixed 1 second.
        if (proj != null)
            proj.Init(targetPos, rocketDamage, rocketDamageMask, OnRocketFinished);
        else
            Invoke(nameof(OnRocketFinished), 1f);
    }

    public bool CanUseRocket => Time.time >= nextAllowedTime && !rocketModeActive;
    /// <summary>
    /// Example: entered at t=10 with a 2 second cooldown, at t=11.5 this returns 0.5.
    /// </summary>
    public float CooldownRemaining => Mathf.Max(0f, nextAllowedTime - Time.time);

    public float Cooldown01
    {
        get
        {
            if (cooldown <= 0.0001f) return 1f;
            // Continuing the example, 1 - 0.5/2 gives 0.75. The branch above returns 1 for a
            // near-zero cooldown, avoiding division by zero.
            return 1f - Mathf.Clamp01(CooldownRemaining / cooldown);
        }
    }

    void OnRocketFinished()
    {
        // A rocket left flying by Escape must not end a later rocket-mode session.
        if (!rocketLaunched) return;
        rocketLaunched = false;

        if (animator != null)
        {
            SetAnimatorBoolSafe(rocketLaunchedBool, false);
            SetAnimatorBoolSafe(rocketModeBool, false);
        }

        ForceExitToDefault();
    }

    /// <summary>
    /// Reached from Escape, from a launch with missing references and from the rocket's callback.
    /// The lock, root motion and parent restores each check their own flag and are skipped when
    /// entry did not apply them.
    /// </summary>
    void ForceExitToDefault()
    {
        rocketModeActive = false;
        rocketLaunched = false;

        SetAnimatorBoolSafe(rocketLaunchedBool, false);
        SetAnimatorBoolSafe(rocketModeBool, false);

        // Unlock controller
        if (controller != null)
        {
            if (tookLock)
            {
                controller.RemoveInputLock();
                tookLock = false;
            }

            controller.cameraControlEnabled = true;
            controller.locomotionAnimatorEnabled = true;
        }

        // Restore root motion
        if (animator != null && savedRootMotionValid)
        {
            animator.applyRootMotion = savedRootMotion;
            savedRootMotionValid = false;
        }

        // Restore parent
        if (detached && savedParent != null)
        {
            transform.SetParent(savedParent, true);
            detached = false;
            savedParent = null;
        }

        // Restore leg model
        if (parts != null)
            parts.ClearOverrideScale(SantaPartType.LeftLeg);

        // Rocket leg object OFF
        if (rocketLegObject != null && hideRocketLegObjectWhenNotActive)
            rocketLegObject.SetActive(false);

        // Marker OFF
        if (targetMarker != null)
            targetMarker.gameObject.SetActive(false);

        // Restore camera
        if (rocketTopDownCam != null)
            rocketTopDownCam.Priority = savedRocketCamPriority;
    }

    /// <summary>
    /// Scans the controller's parameters for a Bool with this exact name and sets it only on a
    /// match; names of other types are ignored.
    /// </summary>
    void SetAnimatorBoolSafe(string param, bool value)
    {
        if (animator == null) return;
        if (string.IsNullOrEmpty(param)) return;

        var ps = animator.parameters;
        for (int i = 0; i < ps.Length; i++)
        {
            if (ps[i].type == AnimatorControllerParameterType.Bool && ps[i].name == param)
            {
                animator.SetBool(param, value);
                return;
            }
        }
    }
}
