/*
 * Moves a CharacterController from keyboard input relative to the camera's yaw, with smooth
 * turning, sprint, jump and its own gravity. Each frame Update reads grounding first, then updates
 * the vertical speed kept in verticalVelocity, then turns the body and applies horizontal and
 * vertical motion together in one Move call. Public setters let UI change walk, sprint and jump
 * values at runtime.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class ThirdPersonController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform cameraTransform; // главная камера

    [Header("Movement")]
    [SerializeField] private float walkSpeed = 4f;
    [SerializeField] private float sprintSpeed = 7f;
    [SerializeField] private float rotationSmoothTime = 0.12f;

    [Header("Jump & Gravity")]
    [SerializeField] private float jumpHeight = 2f;
    [SerializeField] private float gravity = -9.81f;

    [Header("Animator (опционально)")]
    [SerializeField] private Animator animator;
    [SerializeField] private string speedParam = "Speed";
    [SerializeField] private string jumpTriggerParam = "Jump";

    private CharacterController controller;
    private float rotationVelocity;
    private bool isGrounded;
    private float verticalVelocity;

    private void Awake()
    {
        controller = GetComponent<CharacterController>();

        if (cameraTransform == null && Camera.main != null)
            cameraTransform = Camera.main.transform;
    }

    private void Update()
    {
        GroundCheck();
        HandleJumpAndGravity();
        HandleMovement();
    }

    private void GroundCheck()
    {
        isGrounded = controller.isGrounded;

        if (isGrounded && verticalVelocity < 0f)
        {
            // A small steady downward speed keeps the controller pressed against the floor, so
            // isGrounded, which reflects the last Move, stays true on the next frame.
            verticalVelocity = -2f; // прижимаем к земле
        }
    }

    private void HandleJumpAndGravity()
    {
        // Прыжок: только если на земле и нажали Space
        if (isGrounded && Input.GetKeyDown(KeyCode.Space))
        {
            // формула из туториалов: v = sqrt(h * -2 * g)
            verticalVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);

            if (animator != null)
                animator.SetTrigger(jumpTriggerParam);
        }

        // Gravity is applied every frame, including the jump frame: with jumpHeight 2 and gravity
        // -9.81 the jump speed is the square root of 39.24, about 6.26 units per second, minus one
        // frame of gravity. gravity must stay negative or the square root above is NaN.
        verticalVelocity += gravity * Time.deltaTime;
    }

    private void HandleMovement()
    {
        float horizontal = Input.GetAxisRaw("Horizontal");
        float vertical = Input.GetAxisRaw("Vertical");

        // Normalizing keeps diagonal input as fast as straight input; the magnitude is then 1 or
        // 0, so targetSpeed is the full walk or sprint speed, or zero.
        Vector3 inputDir = new Vector3(horizontal, 0f, vertical).normalized;

        float targetSpeed = (Input.GetKey(KeyCode.LeftShift) ? sprintSpeed : walkSpeed)
                            * Mathf.Clamp01(inputDir.magnitude);

        Vector3 moveDir = Vector3.zero;

        if (inputDir.magnitude >= 0.1f)
        {
            if (cameraTransform != null)
            {
                // 1) Направление движения относительно камеры по горизонтали
                float targetAngle = Mathf.Atan2(inputDir.x, inputDir.z) * Mathf.Rad2Deg
                                    + cameraTransform.eulerAngles.y;

                // targetAngle is the input direction in degrees (0 for forward, 90 for right) plus
                // the camera's yaw, so right pressed with the camera at yaw 45 gives 135. The body
                // eases toward it over about rotationSmoothTime, with rotationVelocity carried
                // between frames, while movement uses targetAngle directly and does not wait for
                // the turn.
                float smoothAngle = Mathf.SmoothDampAngle(
                    transform.eulerAngles.y,
                    targetAngle,
                    ref rotationVelocity,
                    rotationSmoothTime
                );

                // 2) Поворот персонажа в сторону движения
                transform.rotation = Quaternion.Euler(0f, smoothAngle, 0f);

                // 3) Вектор движения по направлению камеры
                moveDir = Quaternion.Euler(0f, targetAngle, 0f) * Vector3.forward;
            }
            else
            {
                // Фоллбек без камеры: просто двигаемся в мировых осях
                float targetAngle = Mathf.Atan2(inputDir.x, inputDir.z) * Mathf.Rad2Deg;
                float smoothAngle = Mathf.SmoothDampAngle(
                    transform.eulerAngles.y,
                    targetAngle,
                    ref rotationVelocity,
                    rotationSmoothTime
                );

                transform.rotation = Quaternion.Euler(0f, smoothAngle, 0f);
                // Without a camera the raw input is used in world axes, so here too movement does
                // not wait for the turn.
                moveDir = inputDir;
            }
        }

        // With no input moveDir is zero, so only the vertical speed is applied and the character
        // still falls.
        Vector3 velocity = moveDir.normalized * targetSpeed;
        velocity.y = verticalVelocity;

        controller.Move(velocity * Time.deltaTime);

        // Аним-параметр для Walk/Run
        if (animator != null)
        {
            // Receives the target speed rather than the measured one, so it reads 0, walkSpeed or
            // sprintSpeed even while the character is blocked by a wall.
            animator.SetFloat(speedParam, targetSpeed);
        }
    }

    // -------------------------
    //   ПУБЛИЧНЫЕ МЕТОДЫ ДЛЯ UI
    // -------------------------

    public void SetWalkSpeed(float value)
    {
        // New values take effect on the next frame's movement; jumpHeight is read only at the next
        // jump.
        walkSpeed = value;
    }

    public void SetSprintSpeed(float value)
    {
        sprintSpeed = value;
    }

    public void SetJumpHeight(float value)
    {
        jumpHeight = value;
    }
}
