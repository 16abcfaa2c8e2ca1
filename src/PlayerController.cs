/*
 * Moves and aims a networked CharacterController from raw keyboard and mouse input, but only on
 * the owning instance. On spawn it sets up an optional Cinemachine camera component through
 * reflection: the owner gets the higher priority, and the follow targets point at cameraPivot. It
 * also disables the CharacterController on non-owners when configured and locks the cursor for the
 * owner. Each owner frame applies yaw to the body, clamped pitch to cameraPivot, planar movement,
 * and then gravity as a separate Move.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CharacterController))]
public class PlayerController : NetworkBehaviour
{
    [Header("References")]
    public Transform cameraPivot;

    // Cinemachine is optional to reference directly.
    // Keep as Component to avoid compile errors if package changes.
    public Component cinemachineCam;

    [Header("Cinemachine Ownership")]
    public int ownerPriority = 100;
    public int nonOwnerPriority = 0;

    [Header("Movement")]
    public float moveSpeed = 5f;
    public float gravity = -9.81f;

    [Header("Look")]
    public float mouseSensitivity = 0.12f;
    public float pitchMin = -85f;
    public float pitchMax = 85f;

    [Header("Prototype Networking")]
    public bool disableCharacterControllerForNonOwner = true;

    CharacterController cc;
    /// <summary>
    /// Pitch is kept as its own running value so the clamp works on a signed angle. Reading
    /// localEulerAngles back would give wrapped values such as 350 instead of -10.
    /// </summary>
    float pitch;
    /// <summary>
    /// Only the y component is ever changed.
    /// </summary>
    Vector3 verticalVel;

    public override void OnNetworkSpawn()
    {
        cc = GetComponent<CharacterController>();

        ConfigureCinemachineForOwnership();

        // On remote copies the CharacterController is switched off, so it neither collides nor
        // moves them.
        if (!IsOwner && disableCharacterControllerForNonOwner && cc != null)
            cc.enabled = false;

        if (IsOwner)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    void Update()
    {
        if (!IsOwner) return;
        // Both checks sit after the owner check, so a missing pivot silently stops all look and
        // movement for the owner.
        if (cc == null || cameraPivot == null) return;

        // Look (mouse delta = Vector2)
        Vector2 mouseDelta = ReadLookDelta();
        // The mouse delta is already a per-frame distance, so it isn't scaled by deltaTime: a
        // 50-pixel move times 0.12 gives 6 degrees of yaw.
        float mouseX = mouseDelta.x * mouseSensitivity;
        float mouseY = mouseDelta.y * mouseSensitivity;

        transform.Rotate(0f, mouseX, 0f);
        // Subtracting makes upward mouse motion tilt the view up. For example, pitch 80 with
        // mouseY -10 gives 90, which is clamped to 85.
        pitch = Mathf.Clamp(pitch - mouseY, pitchMin, pitchMax);
        cameraPivot.localEulerAngles = new Vector3(pitch, 0f, 0f);

        // Move
        Vector2 moveInput = ReadMoveInput();
        Vector3 move = (transform.right * moveInput.x + transform.forward * moveInput.y);
        // Keyboard input gives a length of 0, 1 or √2; only the diagonal √2 case is normalised, so
        // diagonal movement is no faster.
        if (move.sqrMagnitude > 1f) move.Normalize();

        cc.Move(move * (moveSpeed * Time.deltaTime));

        // Gravity
        if (cc.isGrounded && verticalVel.y < 0f) verticalVel.y = -2f;
        verticalVel.y += gravity * Time.deltaTime;
        // Vertical velocity is applied in a second Move after the planar one.
        cc.Move(verticalVel * Time.deltaTime);
    }

    Vector2 ReadMoveInput()
    {
        var kb = Keyboard.current;
        // Keyboard.current is null when no keyboard device is present, and then there is no
        // movement.
        if (kb == null) return Vector2.zero;

        float x = 0f, z = 0f;
        if (kb.aKey.isPressed) x -= 1f;
        if (kb.dKey.isPressed) x += 1f;
        if (kb.sKey.isPressed) z -= 1f;
        if (kb.wKey.isPressed) z += 1f;

        // Opposite keys held together cancel to zero on that axis.
        return new Vector2(x, z);
    }

    Vector2 ReadLookDelta()
    {
        var mouse = Mouse.current;
        // Mouse.current is null without a mouse, which leaves the view still.
        if (mouse == null) return Vector2.zero;

        return mouse.delta.ReadValue();
    }

    void ConfigureCinemachineForOwnership()
    {
        // Without a camera component nothing is configured, and the pivot is never assigned to a
        // camera.
        if (cinemachineCam == null) return;

        // Prefer Behaviour to disable cameras for not owners (optional)
        if (cinemachineCam is Behaviour bh)
            bh.enabled = IsOwner;

        // Set priorities via reflection (avoids hard dependency)
        SetIntMember(cinemachineCam, "Priority", IsOwner ? ownerPriority : nonOwnerPriority);

        // Follow / LookAt / TrackingTarget can be Transform or ScriptableObject; handle Transform targets only
        if (cameraPivot != null)
        {
            // Each name is tried on its own, and a name the component's type lacks is skipped
            // silently, so whichever of Follow, LookAt and TrackingTarget exists receives the
            // pivot.
            SetTransformMember(cinemachineCam, "Follow", cameraPivot);
            SetTransformMember(cinemachineCam, "LookAt", cameraPivot);
            SetTransformMember(cinemachineCam, "TrackingTarget", cameraPivot);
        }
    }

    /// <summary>
    /// Tries a public, writable instance property of exactly type int first, then a public int
    /// field. If neither matches, nothing is set and no error is raised.
    /// </summary>
    static void SetIntMember(Component target, string name, int value)
    {
        var t = target.GetType();

        var p = t.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (p != null && p.CanWrite && p.PropertyType == typeof(int))
        {
            p.SetValue(target, value);
            return;
        }

        var f = t.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (f != null && f.FieldType == typeof(int))
            f.SetValue(target, value);
    }

    /// <summary>
    /// Uses the same property-then-field lookup as SetIntMember but requires exactly type
    /// Transform, so a member of another type with this name is left untouched.
    /// </summary>
    static void SetTransformMember(Component target, string name, Transform value)
    {
        var t = target.GetType();

        var p = t.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (p != null && p.CanWrite && p.PropertyType == typeof(Transform))
        {
            p.SetValue(target, value);
            return;
        }

        var f = t.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (f != null && f.FieldType == typeof(Transform))
            f.SetValue(target, value);
    }
}
