/*
 * Moves a third-person character through a CharacterController. Input callbacks only write fields.
 * Each Update then runs, in order, the ground check, camera-relative movement, jumping, the debuff
 * timer, Q throw input, J/K attack input and gravity, and finally moves the controller once.
 * Ground attacks are queued as numbered steps and played one at a time: public EndAttack advances
 * the queue, and comboTimer in LateUpdate drops the attack once it passes comboResetTime. At most
 * one BunnyDebuff is attached at a time. Its type chooses slowdown, inverted input, a shaking
 * debuff camera or a view-blocking attach point, and the effect ends when its timer runs out or
 * after enough Q presses. Switching cameras also replaces cameraTransform, which is the basis for
 * movement direction.
 */
using UnityEngine;

using System.Collections.Generic;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CharacterController))]
public class ThirdPersonControl : MonoBehaviour
{
    [Header("Ground Check")]
    [Tooltip("Точка у ног персонажа. На ней рисуется сфера для проверки земли.")]
    public Transform groundCheck;
    /// <summary>
    /// Radius of the sphere that CheckIfGrounded tests at the feet; OnDrawGizmosSelected draws the
    /// same sphere.
    /// </summary>
    public float groundCheckRadius = 0.3f;
    /// <summary>
    /// If left at 0, CheckIfGrounded tests every layer except this object's own.
    /// </summary>
    public LayerMask groundMask;

    [Header("Base References")]
    public Transform cameraTransform;   // будет подставляться из активной камеры
    public Animator animator;

    [Header("Movement Settings")]
    public float moveSpeed = 3.5f;
    public float runSpeed = 6f;
    /// <summary>
    /// Crouch speed wins over run speed in HandleMovement; slowMultiplier is applied after that
    /// choice.
    /// </summary>
    public float crouchSpeed = 2f;
    /// <summary>
    /// Used as a Slerp fraction per second: at 10 and 60 fps each frame turns about 0.17 of the
    /// remaining angle, and at 10 fps or slower the fraction reaches 1, so the character snaps
    /// straight to the target.
    /// </summary>
    public float rotationSpeed = 10f;
    /// <summary>
    /// Converted to a launch speed in HandleJumping: sqrt(2 * 2 * 9.81) gives about 6.26 units per
    /// second.
    /// </summary>
    public float jumpHeight = 2f;
    [Tooltip("Отрицательное значение, например -9.81")]
    public float gravity = -9.81f;
    /// <summary>
    /// Minimum number of seconds between jumps, measured against Time.time.
    /// </summary>
    public float jumpCooldown = 0.5f;

    private CharacterController controller;
    private PlayerControls input;
    /// <summary>
    /// Only the y component is used for motion; horizontal motion comes from move.
    /// </summary>
    private Vector3 velocity;
    /// <summary>
    /// Horizontal velocity in units per second; HandleMovement rebuilds it every frame.
    /// </summary>
    private Vector3 move;
    private Vector2 inputDirection;
    /// <summary>
    /// Negative infinity makes the very first jump pass the cooldown check.
    /// </summary>
    private float lastJumpTime = float.NegativeInfinity;
    /// <summary>
    /// Cleared every frame in HandleJumping, so a press made in the air or during the cooldown is
    /// dropped rather than kept for later.
    /// </summary>
    private bool jumpPressed;
    private bool isRunning;
    private bool isCrouching;
    private bool isBlocking;
    private bool isGrounded;
    /// <summary>
    /// Allows one air attack per airborne period; HandleGroundCheck clears it on landing.
    /// </summary>
    private bool hasAirAttacked;
    [Header("Camera References (Debuffs)")]
    [Tooltip("Обычная игровая камера (может быть с CinemachineBrain).")]
    public Camera normalCamera;   
    [Tooltip("Камера-дебафф (например, с Cinemachine FreeLook + FreeLookShakeCamera).")]
    public Camera debuffCamera;

    [Tooltip("Скрипт на debuffCamera, который крутит её вокруг игрока и шатает.")]
    public FreeLookShakeCamera debuffCameraController; // Скрипт, который рулит дебафф-камерой



    [Header("Bunny Attach Points")]
    [Tooltip("Пустышка на голове персонажа (красный/жёлтый/синий зайцы).")]
    public Transform headAttachPoint;   // пустышка на голове (для всех кроме оранжевого)

    [Tooltip("Точка перед обычной камерой для оранжевого зайца.")]
    public Transform cameraAttachPoint; // пустышка перед normalCamera (для оранжевого)


    // === Скрипт кролика, который сейчас на игроке ===

    private BunnyDebuff activeBunny;    // тот, кого подняли

    // === Логика с неактивностью/очисткой состояний ===
    private float debuffTimer;          // таймер действия дебаффа
    private int qPressCount;            // счётчик нажатий Q


    [Header("Debuff Settings")]
    [Tooltip("Во сколько раз замедлять скорость при красном зайце.")]
    public float slowMultiplier = 0.4f;

    [Tooltip("Сколько раз нужно нажать Q, чтобы сбросить зайца.")]
    public int qPressesToThrow = 5;

    // Состояния дебаффов

    private bool invertControls;        // жёлтый
    private bool isSlowed;              // красный


    [Header("Combo / Attack Settings")]
    [Tooltip("Через сколько секунд без продолжения комбо оно сбрасывается.")]
    public float comboResetTime = 1.2f;

    private int currentCombo = 0;         // 🟡 Текущий шаг комбо
    private float comboTimer = 0f;        // 🟡 Таймер для сброса комбо
    private bool isAttacking = false;     // 🟡 Защита от повторных ударов
    /// <summary>
    /// Step number that the next J press will queue; ResetCombo sets it back to 1.
    /// </summary>
    private int nextComboStepCounter = 1; // 1..5 для комбо, для суперудара не нужен
    /// <summary>
    /// Step numbers waiting to play; the next one starts when isAttacking is false or when
    /// EndAttack runs.
    /// </summary>
    private Queue<int> comboQueue = new Queue<int>();

    private const int maxCombo = 5;
    

    // --- Awake ---
    void Awake()
    {
        controller = GetComponent<CharacterController>();

        if (controller == null)
        {
            Debug.LogError("[ThirdPersonControl] No CharacterController found!", this);
        }



        // The subscriptions below belong to this instance; OnDestroy disposes it.
        input = new PlayerControls();

        // === Subscribe to input events ===
        input.Player.Move.performed += ctx => inputDirection = ctx.ReadValue<Vector2>();
        input.Player.Move.canceled += ctx => inputDirection = Vector2.zero;

        // The press is only recorded here; whether a jump happens depends on grounding and
        // cooldown in HandleJumping.
        input.Player.Jump.performed += ctx =>
        {
            jumpPressed = true;
            Debug.Log("[ThirdPersonControl] Jump input received!");
        };
        // Each press flips crouch; it is a toggle, not held like Run and Block.
        input.Player.Crouch.performed += ctx => ToggleCrouch();
        input.Player.Run.performed += ctx => isRunning = true;
        input.Player.Run.canceled += ctx => isRunning = false;
        input.Player.Block.performed += ctx => SetBlock(true);
        input.Player.Block.canceled += ctx => SetBlock(false);

        // === Camera setup ===
        // включаем только обычную камеру, дебафф-камеру выключаем
        if (normalCamera != null)
            normalCamera.enabled = true;

        if (debuffCamera != null)
            debuffCamera.enabled = false;

        // по умолчанию движение считаем от нормальной камеры
        if (cameraTransform == null)
        {
            if (normalCamera != null)
                cameraTransform = normalCamera.transform;
            else if (Camera.main != null) //запасной вариант через тэг MainCamera
                cameraTransform = Camera.main.transform;
        }

        // если в скрипте камера-шейк не проставлена цель — ставим игрока
        if (debuffCameraController != null && debuffCameraController.target == null)
        {
            debuffCameraController.target = transform;
        }

        if (animator == null)
        {
            // Falls back to the first Animator on this object or its children; every animator call
            // below is skipped while it is null.
            animator = GetComponentInChildren<Animator>();
            if (animator == null)
            {
                Debug.LogWarning("[ThirdPersonControl] Animator is not assigned!", this);
            }
        }
    }

    void OnEnable()
    {
        Debug.Log($"[ThirdPersonControl] Enabled on {gameObject.name}");

        if (input == null)
        {
            input = new PlayerControls();
        }

        // The action callbacks above fire only while the actions are enabled; OnDisable turns them
        // off again.
        input.Enable();
    }

    void OnDisable()
    {
        Debug.Log("[ThirdPersonControl] Disabled on " + gameObject.name);

        if (input != null)
        {
            input.Disable();
        }
        // Zeroing motion and the Speed/IsFalling parameters means re-enabling starts from rest
        // instead of keeping the old fall speed.
        move = Vector3.zero;
        velocity = Vector3.zero;

        if (animator != null)
        {
            animator.SetFloat("Speed", 0f);
            animator.SetBool("IsFalling", false);
        }
    }

    void OnDestroy()
    {
        if (input != null)
        {
            input.Disable();
            // Dispose frees the action asset; clearing the field stops OnDisable from touching it
            // afterwards.
            input.Dispose();
            input = null;
        }
    }


    void Update()
    {
        if (!enabled) return;

        // The order matters: isGrounded has to be current before movement, jumping and attacks
        // read it, and gravity comes after the jump so a launch is reduced by one frame of gravity
        // (6.26 becomes about 6.10 at 60 fps).
        HandleGroundCheck();    // 1) Обновляем isGrounded
        HandleMovement();       // 2) Двигаем и поворачиваем
        HandleJumping();        // 3) Обрабатываем прыжок
        HandleDebuffTimer();    // ⏱️ Таймер дебаффа

        HandleThrowInput();     // много нажатий Q — кролик слетает



        HandleComboInput();     // 🟡 Комбо по J / удар по K


        // 4) Накладываем гравитацию
        ApplyGravity();

        // 5) Передвигаем CharacterController

        if (controller != null)
        {
            // Both parts are in units per second and are scaled by deltaTime once: move (3.5,0,0)
            // with velocity.y -2 at dt 0.02 moves by (0.07,-0.04,0).
            Vector3 finalMove = move + new Vector3(0f, velocity.y, 0f);
            controller.Move(finalMove * Time.deltaTime);
        }

        // 6) Сброс зависшего комбо
        if (isAttacking && comboTimer > comboResetTime)
        {
            ResetCombo();
            if (animator != null)
            {
                animator.SetTrigger("ToLocomotion");
            }
        }
    }

    void LateUpdate()
    {
        if (!enabled) return;

        if (isAttacking)
        {
            // Counts seconds since the current attack started; every new step, air attack or super
            // attack sets it back to 0. At 1.2 the attack is dropped if EndAttack has not advanced
            // it first.
            comboTimer += Time.deltaTime;
            if (comboTimer > comboResetTime)
            {
                ResetCombo(); // авто-сброс по таймеру
                if (animator != null)
                    animator.SetTrigger("ToLocomotion");
            }
        }
    }


    #region Movement

    void HandleMovement()
    {
        // A local copy, so inverting it leaves the stored input unchanged.
        Vector2 inputDir = inputDirection;

        // Жёлтый — инвертируем управление
        if (invertControls)
            inputDir = -inputDir;

        // Input shorter than 0.1 counts as no input.
        float inputMagnitude = inputDir.magnitude;

        // Текущая скорость (бег / ходьба / присед + красный дебафф)
        float currentSpeed = isCrouching ? crouchSpeed : (isRunning ? runSpeed : moveSpeed);
        // For example, running at 6 while slowed by 0.4 gives 2.4.
        if (isSlowed)
            currentSpeed *= slowMultiplier;
        // Нет ввода — стоим
        if (inputMagnitude < 0.1f)
        {
            // With no input the character stops at once and keeps its current facing.
            move = Vector3.zero;

            if (animator != null)
            {
                animator.SetFloat("Speed", 0f);
            }

            return;
        }

        // Stick y maps to the forward (z) axis, so pushing up moves the character away from the
        // camera.
        Vector3 inputDir3 = new Vector3(inputDir.x, 0f, inputDir.y);

        // Камера для дебаффа, если есть, иначе обычная
        Vector3 camForward = cameraTransform != null
            ? Vector3.Scale(cameraTransform.forward, new Vector3(1f, 0f, 1f)).normalized
            : Vector3.forward;

        Vector3 camRight = cameraTransform != null
            ? cameraTransform.right
            : Vector3.right;

        // Flattening keeps camera pitch out of the movement. A camera looking straight down gives
        // a zero forward, because normalizing a zero vector in Unity returns zero.
        camForward.y = 0f;
        camRight.y = 0f;
        camForward.Normalize();
        camRight.Normalize();

        // Направление движения
        Vector3 desiredMoveDir = (camForward * inputDir3.z + camRight * inputDir3.x).normalized;

        // Горизонтальное движение
        move = desiredMoveDir * currentSpeed;

        // Поворот в сторону движения
        if (desiredMoveDir.sqrMagnitude > 0.0001f)
        {
            // The guard above skips LookRotation for a zero direction, for example pure forward
            // input while the camera looks straight down.
            Quaternion targetRot = Quaternion.LookRotation(desiredMoveDir);
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                targetRot,
                rotationSpeed * Time.deltaTime
            );
        }

        // Аниматор
        if (animator != null)
        {
            // The 0.1 s damping smooths the parameter; it receives the real speed, so crouching or
            // being slowed lowers it.
            animator.SetFloat(
                "Speed",
                move.magnitude,
                0.1f,
                Time.deltaTime
            );
        }
    }

    #endregion

    #region Jumping + Gravity + Анимации

    void HandleJumping()
    {
        if (animator != null)
            animator.SetBool("IsGrounded", isGrounded);

        if (isGrounded)
        {
            // A small downward speed keeps the controller pressed onto the ground, so
            // controller.isGrounded stays true while walking.
            if (velocity.y < 0f)
                velocity.y = -2f; // прижимает к земле

            // For example, after a jump at 10.0 with a cooldown of 0.5, the next jump is possible
            // from 10.5.
            if (jumpPressed && Time.time - lastJumpTime >= jumpCooldown)
            {
                // The speed needed to reach jumpHeight is sqrt(2*|g|*h); with h = 2 and g = -9.81
                // this is about 6.26.
                velocity.y = Mathf.Sqrt(jumpHeight * -2f * gravity);

                if (animator != null)
                {

                    animator.ResetTrigger("Jump");
                    animator.SetTrigger("Jump");
                    animator.SetBool("IsFalling", false);
                }

                lastJumpTime = Time.time;

                Debug.Log("[ThirdPersonControl] Jump triggered!");
            }
            else if (animator != null)
            {
                animator.SetBool("IsFalling", false);
            }
        }
        else
        {
            // The -0.1 threshold leaves the rising part of a jump unflagged; walking off a ledge
            // starts at -2, so it is flagged at once.
            if (velocity.y < -0.1f && animator != null)
            {
                animator.SetBool("IsFalling", true);
            }
        }

        // The press is used up here whether or not it led to a jump.
        jumpPressed = false;

        // отправляем вертикальную скорость в аниматор
        if (animator != null)
        {
            animator.SetFloat("VerticalVelocity", velocity.y);
        }
    }

    void ApplyGravity()
    {
        // On the ground gravity applies only while rising, so a launch set this frame still
        // decays; otherwise velocity.y stays at the -2 set in HandleJumping.
        if (!isGrounded || velocity.y > 0f)
        {
            velocity.y += gravity * Time.deltaTime;
        }
    }

    #endregion

    #region Анимации земли

    // 🔍 Проверка "на земле" (Без ошибки NullReference)
    bool CheckIfGrounded()
    {
        if (controller == null) return false;
        bool isGroundedByController = controller.isGrounded;

        Vector3 checkPos;
        if (groundCheck != null)
        {
            checkPos = groundCheck.position;
        }
        else
        {
            // With no groundCheck assigned the point is below the transform: height 2 and radius
            // 0.5 put it 0.55 below. controller.center is not taken into account.
            checkPos = transform.position + Vector3.down * (controller.height * 0.5f - controller.radius + 0.05f);
        }

        // An unset mask (value 0) would match nothing, so every layer but the player's own is tested
        // instead; the sphere at the feet would always find the player's own controller.
        int maskValue = (groundMask.value == 0) ? ~(1 << gameObject.layer) : groundMask.value;

        // Trigger colliders never count as ground.
        bool isGroundedBySphere = Physics.CheckSphere(
            checkPos,
            groundCheckRadius,
            maskValue,
            QueryTriggerInteraction.Ignore
        );

        // Either source is enough; controller.isGrounded reflects the most recent Move call.
        return isGroundedByController || isGroundedBySphere;
    }

    void HandleGroundCheck()
    {
        // The previous value is kept to detect the single frame of landing.
        bool wasGrounded = isGrounded;
        isGrounded = CheckIfGrounded();

        if (isGrounded && !wasGrounded)
        {
            hasAirAttacked = false;
            if (animator != null)
            {
                animator.SetBool("IsFalling", false);
                animator.ResetTrigger("Jump");
            }
            // Replaces whatever fall speed there was at landing, so no leftover downward speed
            // carries into the next frame.
            velocity.y = -2f; // нужно для прилипания к земле
        }
    }

    #endregion

    #region Crouch / Block

    void ToggleCrouch()
    {
        // The flag alone changes speed in HandleMovement; the animator gets both the bool and a
        // one-shot trigger.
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

    #endregion

    #region Attack / Combo

    void HandleComboInput()
    {
        // Обычная атака j
        if (Keyboard.current != null && Keyboard.current.jKey.wasPressedThisFrame)
        {
            // On the ground presses are queued; in the air one attack is allowed per airborne
            // period and no queue is used.
            if (isGrounded)
            {
                // A combo has maxCombo steps (Attack1..Attack5); presses past the last step are
                // ignored.
                if (comboQueue.Count < maxCombo && nextComboStepCounter <= maxCombo)
                {
                    // Step numbers rise with each queued press until ResetCombo sets them back to 1.
                    comboQueue.Enqueue(nextComboStepCounter);
                    Debug.Log($"Queued attack {nextComboStepCounter}");
                    nextComboStepCounter++;
                }
                else
                {
                    // Reached once step 5 has been queued since the last reset. For example, six
                    // quick presses play step 1 at once, queue 2 to 5, and drop the sixth.
                    Debug.Log("Max combo reached.");
                }
            }
            else
            {
                // игрок в воздухе во время атаки
                if (!isAttacking && !hasAirAttacked)
                {
                    if (animator != null)
                        animator.SetTrigger("AirAttack");

                    // Cleared by EndAttack or by the comboTimer timeout, which also brings
                    // nextComboStepCounter back to 1.
                    isAttacking = true;
                    hasAirAttacked = true;

                    comboQueue.Clear(); // чтобы нельзя было продолжить наземное комбо
                    comboTimer = 0f;
                }
            }

        }



        // Запуск комбо, если не в атаке и есть элементы в очереди
        if (!isAttacking && comboQueue.Count > 0 && isGrounded)
        {
            // The enqueue above runs first, so the first press on the ground starts its step in
            // that same frame.
            int step = comboQueue.Dequeue();
            currentCombo = step;
            TriggerAttack(step);
            isAttacking = true;
            comboTimer = 0f;
        }


        // Суперудар k
        if (Keyboard.current != null && Keyboard.current.kKey.wasPressedThisFrame && isGrounded && !isAttacking)
        {
            // Allowed only on the ground and while idle. It empties the queue but leaves
            // nextComboStepCounter as it is until the next ResetCombo.
            TriggerSuperAttack();
            isAttacking = true;
            comboQueue.Clear();
            comboTimer = 0f;
        }
    }


    void TriggerAttack(int comboStep)
    {
        // Without an animator nothing plays, but callers still set isAttacking, so only the
        // timeout or EndAttack releases it.
        if (animator == null) return;

        // The step number selects the trigger, for example step 3 gives "Attack3".
        string trigger = "Attack" + comboStep;
        animator.ResetTrigger(trigger);
        animator.SetTrigger(trigger);

        animator.SetBool("isAttacking", true);
        Debug.Log($"Triggered combo attack {comboStep}");
    }

    void TriggerSuperAttack()
    {
        if (animator == null) return;

        animator.ResetTrigger("SuperAttack");
        animator.SetTrigger("SuperAttack");
        animator.SetBool("isAttacking", true);

        currentCombo = 0; // суперудар не входит в базовую цепочку
        Debug.Log("Triggered SuperAttack");
    }

    private void ResetCombo()
    {
        currentCombo = 0;
        // Setting this back to 1 lets the next J press start a fresh chain at Attack1.
        nextComboStepCounter = 1;
        comboTimer = 0f;
        comboQueue.Clear();
        isAttacking = false;

        if (animator != null)
            animator.SetBool("isAttacking", false);

        Debug.Log("Combo reset.");
    }



    public void EndAttack()
    {
        Debug.Log($"[EndAttack] called. ComboQueue count: {comboQueue.Count}");
        // Plays the next queued step if there is one: with queue [2,3] step 2 starts, [3] remains
        // and comboTimer restarts. An empty queue fully resets the combo.
        isAttacking = false;

        if (animator != null)
            animator.SetBool("isAttacking", false);

        if (comboQueue.Count > 0)
        {
            int nextStep = comboQueue.Dequeue();
            currentCombo = nextStep;
            TriggerAttack(nextStep);
            isAttacking = true;
            comboTimer = 0f;
        }

        else
        {
            // With nothing queued the chain ends, so the next J press starts at step 1 again.
            ResetCombo();
            if (animator != null)
            {
                animator.SetTrigger("ToLocomotion");
            }

        }
    }

    #endregion

    void HandleDebuffTimer()
    {
        // The timer runs only while a bunny is attached.
        if (activeBunny == null) return;

        debuffTimer -= Time.deltaTime;

        // The bunny is destroyed only when time runs out; throwing it keeps it alive.
        if (debuffTimer <= 0f)
        {
            // время вышло — зайца убираем
            ClearBunnyEffect(destroyBunny: true);
        }
    }


    void HandleThrowInput()
    {
        if (activeBunny == null) return;

        // Q presses count only while a bunny is attached, and the count restarts at 0 with each
        // new bunny.
        if (Keyboard.current != null && Keyboard.current.qKey.wasPressedThisFrame)
        {
            qPressCount++;

            if (qPressCount >= qPressesToThrow)
            {
                ThrowOffBunny();
            }
        }
    }


    public bool HasActiveBunny()
    {
        // True while a bunny's effect is active; ClearBunnyEffect sets it back to false.
        return activeBunny != null;
    }

    public void AttachBunny(BunnyDebuff bunny)
    {
        // Если уже испорчен — следующих заек к себе не пускаем
        if (activeBunny != null)
        {
            
            // A second bunny is ignored while one is attached.
            return;
        }

        activeBunny = bunny;
        qPressCount = 0;
        // This also zeroes debuffTimer and restores the normal camera; the timer is set again from
        // the bunny after the switch.
        ResetDebuffState(); // сбрасываем прошлые эффекты у себя, но не зайца

        // Only red and yellow set movement flags and only blue swaps cameras; orange changes
        // nothing but where the bunny sits.
        switch (bunny.type)
        {
            case BunnyType.RedSlow:
                isSlowed = true;
                bunny.AttachTo(headAttachPoint);
                break;

            case BunnyType.YellowInvertControls:
                invertControls = true;
                bunny.AttachTo(headAttachPoint);
                break;

            case BunnyType.BlueCameraShake:
                // дебафф-камера становится живее
                ActivateDebuffCamera(true);
                if (debuffCameraController != null)
                    debuffCameraController.SetShake(true);

                bunny.AttachTo(headAttachPoint);
                break;

            case BunnyType.OrangeBlockView:
                // зайчик у глаз
                if (cameraAttachPoint != null)
                {
                    bunny.AttachTo(cameraAttachPoint);
                }
                else
                {
                    bunny.AttachTo(headAttachPoint); // запасной вариант


                }
                break;
        }

        // запускаем таймер дебаффа
        debuffTimer = bunny.effectDuration;
    }




    void ThrowOffBunny()
    {
        if (activeBunny == null) return;

        // бросаем вперёд по направлению игрока
        Vector3 throwDir = transform.forward;

        // The bunny gets the character's facing as its throw direction; the cleanup below leaves
        // it alive.
        activeBunny.DetachAndThrow(throwDir);

        // снимаем эффект, но зайцу даём жизнь дальше
        ClearBunnyEffect(destroyBunny: false);
    }

    /// <summary>
    /// Used both for timeouts (destroy) and for throws or camera resets (keep); in both cases the
    /// player's debuff flags are reset.
    /// </summary>
    void ClearBunnyEffect(bool destroyBunny)
    {
        if (activeBunny != null)
        {
            // если зайца ещё не отлепили - отлепляем
            if (activeBunny.isAttached)
                activeBunny.Detach();

            // если должен исчезнуть — удалить
            if (destroyBunny)
                Destroy(activeBunny.gameObject);

            // Cleared before ResetDebuffState so that HasActiveBunny is false and a new bunny can
            // attach.
            activeBunny = null;
        }

        // сбрасываем состояние игрока (но только состояние игрока)
        ResetDebuffState();
    }


    void ResetDebuffState()
    {
        // Returns to normal speed, normal input and the normal camera, and zeroes the Q count and
        // the timer.
        isSlowed = false;
        invertControls = false;
        qPressCount = 0;
        debuffTimer = 0f;

        // обычная камера
        ActivateDebuffCamera(false);

        if (debuffCameraController != null)
            debuffCameraController.SetShake(false);
    }

    // 🎥 Переключение камер
    void ActivateDebuffCamera(bool active)
    {
        if (normalCamera != null)
            normalCamera.enabled = !active;

        if (debuffCamera != null)
            debuffCamera.enabled = active;

        // Falls back to normalCamera when there is no debuff camera; if both are null,
        // cameraTransform stays as it was.
        Camera active_cam = (active && debuffCamera != null) ? debuffCamera : normalCamera;
        if (active_cam != null)
            cameraTransform = active_cam.transform;
    }
    public void SwitchToNormalCamera()
    {
        // Besides switching cameras, this also detaches the current bunny without destroying it
        // and clears all debuff flags.
        ClearBunnyEffect(destroyBunny: false);
    }

    void OnDrawGizmosSelected()
    {
        // Only an assigned groundCheck is drawn; the fallback point used in CheckIfGrounded is
        // not.
        if (groundCheck == null) return;

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
    }
}
