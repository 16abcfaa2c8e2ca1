/*
 * Runs a camera-relative third-person character on a CharacterController. Movement, jump, crouch,
 * run and block come from a generated PlayerControls input asset, while attacks are read directly
 * from the J and K keys. Each Update checks the ground by raycast, builds the horizontal move,
 * handles jumping and the attack queue, adds gravity, and then moves the controller with the
 * combined vector. J presses on the ground queue numbered combo steps that play one at a time
 * through Attack1 to Attack5 triggers. EndAttack advances the queue, and the combo resets when
 * comboTimer passes comboResetTime.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

[RequireComponent(typeof(CharacterController))]
public class ThirdPersonControllersss : MonoBehaviour
{
    [Header("Movement Settings")]
    public float moveSpeed = 3.5f;
    public float runSpeed = 6f;
    public float rotationSpeed = 10f;
    public float jumpHeight = 2f;
    public float gravity = -9.81f;
    public float crouchSpeed = 2f;
    /// <summary>
    /// Starting at negative infinity lets the first jump pass the cooldown check.
    /// </summary>
    private float lastJumpTime = -Mathf.Infinity;
    public float jumpCooldown = 0.5f;

    [Header("References")]
    public Transform cameraTransform;
    public Animator animator;
    public Transform groundCheck;
    public LayerMask groundMask;
    public float groundDistance = 0.4f;
    private CharacterController controller;
    private Vector3 velocity;
    private bool isRunning;
    private bool isCrouching;
    private bool isBlocking;
    private bool isGrounded;
    private float comboTimer;
    private int currentCombo;
    private bool isAttacking;
    /// <summary>
    /// This is the next step number to queue; it only goes back to 1 in ResetCombo, so at most five
    /// ground attacks can be queued per combo.
    /// </summary>
    private int nextComboStepCounter = 1;

    public float comboResetTime = 1.2f;
    private const int maxCombo = 5;
    private Queue<int> comboQueue = new Queue<int>();
    private Vector2 inputDirection;
    private bool jumpPressed;
    private bool hasAirAttacked;

    private PlayerControls input;
    private Vector3 move;

    void Awake()
    {
        controller = GetComponent<CharacterController>();
        input = new PlayerControls();

        // The callbacks only store state, and Update consumes it, so input arriving between frames
        // is seen on the next Update.
        input.Player.Move.performed += ctx => inputDirection = ctx.ReadValue<Vector2>();
        input.Player.Move.canceled += ctx => inputDirection = Vector2.zero;

        input.Player.Jump.performed += ctx =>
        {
            jumpPressed = true;
            Debug.Log("Jump input received!");
        };

        input.Player.Crouch.performed += ctx => ToggleCrouch();
        input.Player.Run.performed += ctx => isRunning = true;
        input.Player.Run.canceled += ctx => isRunning = false;
        input.Player.Block.performed += ctx => SetBlock(true);
        input.Player.Block.canceled += ctx => SetBlock(false);
    }

    void OnEnable()
    {
        // An asset created here has none of the callbacks from Awake attached.
        if (input == null)
        {
            input = new PlayerControls();
        }

        input.Enable();
    }

    void OnDisable()
    {
        if (input != null)
        {
            input.Disable();
        }
    }

    void OnDestroy()
    {
        input?.Dispose();
    }

    void Update()
    {
        HandleGroundCheck();
        CalculateMoveVector();
        HandleMovement();
        HandleJumping();
        HandleComboInput();
        ApplyGravity();

        // The horizontal move comes from HandleMovement and the vertical part from velocity; the
        // Move(Vector3.zero) inside HandleMovement adds no motion.
        Vector3 finalMove = move + new Vector3(0, velocity.y, 0);
        controller.Move(finalMove * Time.deltaTime);

        if (isAttacking && comboTimer > comboResetTime)
        {
            ResetCombo();
            animator.SetTrigger("ToLocomotion");
        }
    }
    void CalculateMoveVector()
    {
        // 1) Raw input
        Vector3 inputVec = new Vector3(inputDirection.x, 0, inputDirection.y);

        // 2) Camera axes
        Vector3 camF = Vector3.Scale(cameraTransform.forward, new Vector3(1, 0, 1)).normalized;
        Vector3 camR = cameraTransform.right;

        // 3) Camera-relative movement
        move = camF * inputVec.z + camR * inputVec.x;

        // 4) Normalize so diagonal = 1
        move.Normalize();
    }
    void TriggerAttack(int comboStep)
    {
        // Step 3 builds "Attack3", so the Animator needs triggers named Attack1 through Attack5.
        string trigger = "Attack" + comboStep;
        animator.ResetTrigger(trigger);
        animator.SetTrigger(trigger);
        animator.SetBool("isAttacking", true);
        Debug.Log($"Triggered combo attack {comboStep}");
    }

    void LateUpdate()
    {
        if (isAttacking)
        {
            // comboTimer only advances here, after Update, and only while an attack is active;
            // J-queued steps, air and super attacks and EndAttack restart it at 0.
            comboTimer += Time.deltaTime;
            if (comboTimer > comboResetTime)
            {
                ResetCombo();
                animator.SetTrigger("ToLocomotion");
            }
        }
    }

    void HandleMovement()
    {
        float inputMagnitude = inputDirection.magnitude;

        // Crouch wins over run, so with both on, crouchSpeed 2 is used.
        float speed = isCrouching ? crouchSpeed : (isRunning ? runSpeed : moveSpeed);

        // Below a magnitude of 0.1 the stick counts as idle, which filters small drift.
        if (inputMagnitude < 0.1f)
        {
            move = Vector3.zero;
            controller.Move(Vector3.zero);
            animator.SetFloat("Speed", 0);
            return;
        }

        Vector3 input = new Vector3(inputDirection.x, 0, inputDirection.y);
        Vector3 camF = Vector3.Scale(cameraTransform.forward, new Vector3(1, 0, 1)).normalized;
        Vector3 camR = cameraTransform.right;

        // Normalizing before scaling makes diagonal and partial input move at full speed, so a
        // half-tilted stick still moves at 3.5 while walking.
        Vector3 desiredMove = (camF * input.z + camR * input.x).normalized * speed;
        move = desiredMove;

        if (move != Vector3.zero)
        {
            Quaternion rotation = Quaternion.LookRotation(move);
            // Slerp by rotationSpeed × deltaTime turns a fraction of the remaining angle each
            // frame: 10 × 0.016 is about 16%.
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, rotationSpeed * Time.deltaTime);
        }

        // Speed receives the world speed (3.5, 6 or 2), damped over 0.1 seconds, rather than a
        // 0..1 value.
        animator.SetFloat("Speed", move.magnitude, 0.1f, Time.deltaTime);
    }

    void HandleJumping()
    {
        animator.SetBool("IsGrounded", isGrounded);

        if (isGrounded)
        {
            // Downward velocity is held at -2 while grounded so the controller keeps touching the
            // ground.
            if (velocity.y < 0)
                velocity.y = -2f;

            if (jumpPressed && Time.time - lastJumpTime >= jumpCooldown)
            {
                // This follows v = √(2·g·h): jumpHeight 2 and gravity -9.81 give √39.24 ≈ 6.26
                // upward.
                velocity.y = Mathf.Sqrt(jumpHeight * -2f * gravity);
                animator.ResetTrigger("Jump");
                animator.SetTrigger("Jump");
                animator.SetBool("IsFalling", false);
                lastJumpTime = Time.time;
                Debug.Log("Jump triggered!");
            }
            else
            {
                animator.SetBool("IsFalling", false);
            }
        }
        else if (velocity.y < -0.1f)
        {
            animator.SetBool("IsFalling", true);
        }

        // The flag is cleared every frame, so a press while airborne or during the cooldown is
        // dropped, not buffered.
        jumpPressed = false;
        animator.SetFloat("VerticalVelocity", velocity.y);
    }

    void ApplyGravity()
    {
        // A grounded body with zero or downward velocity gets no gravity, so the -2 set on landing
        // stays constant.
        if (!isGrounded || velocity.y > 0)
        {
            velocity.y += gravity * Time.deltaTime;
        }
    }

    bool CheckIfGrounded()
    {
        Ray ray = new Ray(transform.position + Vector3.up * 0.1f, Vector3.down);
        // The ray starts 0.1 above the pivot and reaches groundDistance + 0.2, so with 0.4 it
        // detects ground up to 0.5 below the pivot.
        return Physics.Raycast(ray, out RaycastHit hit, groundDistance + 0.2f, groundMask);
    }

    void HandleGroundCheck()
    {
        bool wasGrounded = isGrounded;
        isGrounded = CheckIfGrounded();

        // This runs only on the landing frame; it restores the air attack and clears the jump
        // state.
        if (isGrounded && !wasGrounded)
        {
            hasAirAttacked = false;
            animator.SetBool("IsFalling", false);
            animator.ResetTrigger("Jump");
            velocity.y = -2f;
        }
    }

    void ToggleCrouch()
    {
        isCrouching = !isCrouching;
        if (animator != null)
        {
            animator.SetBool("IsCrouching", isCrouching);
            animator.ResetTrigger("Crouch");
            animator.SetTrigger("Crouch");
        }
    }

    void SetBlock(bool state)
    {
        isBlocking = state;
        if (animator != null)
        {
            animator.SetBool("IsBlocking", isBlocking);
        }
    }

    void HandleComboInput()
    {
        if (Keyboard.current != null && Keyboard.current.jKey.wasPressedThisFrame)
        {
            if (isGrounded)
            {
                // Both limits apply, queue size and step number: once step 5 has been queued,
                // further presses are refused until ResetCombo, even if the queue has emptied.
                if (comboQueue.Count < maxCombo && nextComboStepCounter <= maxCombo)
                {
                    comboQueue.Enqueue(nextComboStepCounter);
                    Debug.Log($"Queued attack {nextComboStepCounter}");
                    nextComboStepCounter++;
                }
                else
                {
                    Debug.Log("Max combo reached.");
                }
            }
            else
            {
                // Only one air attack is allowed per airborne period, and it also empties any
                // queued ground steps.
                if (!isAttacking && !hasAirAttacked)
                {
                    animator.SetTrigger("AirAttack");
                    isAttacking = true;
                    hasAirAttacked = true;
                    comboQueue.Clear();
                    comboTimer = 0f;
                }
            }
        }

        // A queued step starts only while no attack runs, so later steps wait for EndAttack or a
        // combo reset.
        if (!isAttacking && comboQueue.Count > 0 && isGrounded)
        {
            int nextAttack = comboQueue.Dequeue();
            currentCombo = nextAttack;
            TriggerAttack(nextAttack);
            isAttacking = true;
            comboTimer = 0f;
        }

        // The super attack needs ground and no running attack; it clears the queue but does not
        // reset nextComboStepCounter.
        if (Keyboard.current != null && Keyboard.current.kKey.wasPressedThisFrame && isGrounded && !isAttacking)
        {
            TriggerSuperAttack();
            isAttacking = true;
            comboQueue.Clear();
            comboTimer = 0f;
        }
    }

    void ResetCombo()
    {
        currentCombo = 0;
        nextComboStepCounter = 1;
        comboTimer = 0f;
        comboQueue.Clear();
        isAttacking = false;
        animator.SetBool("isAttacking", false);
        Debug.Log("Combo reset.");
    }

    /// <summary>
    /// Public, so outside code can end the current attack. With steps left it starts the next one
    /// at once; otherwise it resets the combo and sends the Animator back to locomotion.
    /// </summary>
    public void EndAttack()
    {
        Debug.Log($"[EndAttack] called. ComboQueue count: {comboQueue.Count}");
        isAttacking = false;
        animator.SetBool("isAttacking", false);

        if (comboQueue.Count > 0)
        {
            int nextAttack = comboQueue.Dequeue();
            currentCombo = nextAttack;
            TriggerAttack(nextAttack);
            isAttacking = true;
            comboTimer = 0f;
        }
        else
        {
            ResetCombo();
            animator.SetTrigger("ToLocomotion");
        }
    }

    void TriggerSuperAttack()
    {
        animator.ResetTrigger("SuperAttack");
        animator.SetTrigger("SuperAttack");
        animator.SetBool("isAttacking", true);
        // currentCombo 0 marks that no numbered step is playing during the super attack.
        currentCombo = 0;
        Debug.Log("Triggered SuperAttack");
    }
}
