/*
 * Moves a CharacterController from keyboard input relative to the camera's yaw, with sprinting,
 * jumping and gravity. Update runs three steps in a fixed order: the ground check clamps the
 * falling speed, the jump step sets or adds to verticalVelocity, and the movement step combines
 * that with horizontal speed in a single Move call. The public setters let other code change the
 * speeds and jump height at runtime.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class ThirdPersonControllessr : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform cameraTransform;  // если null – будет поиск MainCamera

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

    /// <summary>
    /// Holds the angular velocity between frames for SmoothDampAngle; both turning paths share it.
    /// </summary>
    private float rotationVelocity; // переменная для SmoothDampAngle
    private bool isGrounded;

    // текущая вертикальная скорость (для прыжка/гравитации)
    private float verticalVelocity;

    void Awake()
    {
        controller = GetComponent<CharacterController>();

        if (cameraTransform == null && Camera.main != null)
            cameraTransform = Camera.main.transform;
    }

    void Update()
    {
        // The ground state comes from the previous frame's Move, so the check has to run before
        // the jump step reads isGrounded.
        GroundCheck();
        HandleJumpAndGravity();
        HandleMovement();
    }

    // ------------ Ground / gravity ----------

    void GroundCheck()
    {
        isGrounded = controller.isGrounded;

        // чтобы "прилипал" к земле
        if (isGrounded && verticalVelocity < 0f)
        {
            // A small fixed downward speed instead of zero keeps the controller pressed against
            // the ground, so it stays grounded from one frame to the next.
            verticalVelocity = -2f;
        }
    }

    void HandleJumpAndGravity()
    {
        // Прыжок по пробелу
        if (isGrounded && Input.GetKeyDown(KeyCode.Space))
        {
            // From v² = 2gh: with a height of 2 and gravity of -9.81 this gives sqrt(39.24), about
            // 6.26 upward; gravity has to be negative or the square root becomes NaN.
            verticalVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);

            if (animator != null)
                animator.SetTrigger(jumpTriggerParam);
        }

        // гравитация
        verticalVelocity += gravity * Time.deltaTime;
    }

    // ------------ Move & rotate ----------

    void HandleMovement()
    {
        // Ввод
        float h = Input.GetAxisRaw("Horizontal"); // A/D
        float v = Input.GetAxisRaw("Vertical");   // W/S

        // Normalizing gives diagonal input the same length as straight input, so (1,0,1) moves at
        // walkSpeed and not about 1.41 times that.
        Vector3 inputDir = new Vector3(h, 0f, v).normalized;

        bool isSprinting = Input.GetKey(KeyCode.LeftShift);
        // With raw axes and normalization the speed is either zero or the full walk or sprint
        // speed.
        float targetSpeed = (isSprinting ? sprintSpeed : walkSpeed) * Mathf.Clamp01(inputDir.magnitude);

        // Направление движения
        Vector3 moveDir = Vector3.zero;

        // Below this threshold the character keeps its current facing, and moveDir stays zero.
        if (inputDir.magnitude >= 0.1f)
        {
            // Есть камера → идём "по камере"
            if (cameraTransform != null)
            {
                // целевой угол = угол ввода + угол камеры
                float targetAngle = Mathf.Atan2(inputDir.x, inputDir.z) * Mathf.Rad2Deg + cameraTransform.eulerAngles.y;

                // плавный поворот тела
                float angle = Mathf.SmoothDampAngle(
                    transform.eulerAngles.y, targetAngle,
                    ref rotationVelocity, rotationSmoothTime);

                transform.rotation = Quaternion.Euler(0f, angle, 0f);

                // The body turns smoothly, but it moves along the full target angle right away;
                // e.g. pressing D with a camera yaw of 0 gives 90 degrees, which is world +X.
                Vector3 dir = Quaternion.Euler(0f, targetAngle, 0f) * Vector3.forward;
                moveDir = dir;
            }
            else
            {
                // камеры нет → просто движемся вперёд в мире
                float targetAngle = Mathf.Atan2(inputDir.x, inputDir.z) * Mathf.Rad2Deg;
                float angle = Mathf.SmoothDampAngle(
                    transform.eulerAngles.y, targetAngle,
                    ref rotationVelocity, rotationSmoothTime);

                transform.rotation = Quaternion.Euler(0f, angle, 0f);
                // Without a camera, movement follows the world axes of the raw input direction.
                moveDir = inputDir;
            }
        }

        // Итоговая горизонтальная скорость
        Vector3 horizontalVelocity = moveDir.normalized * targetSpeed;

        // Вертикальная компонент (гравитация + прыжок)
        Vector3 velocity = horizontalVelocity + Vector3.up * verticalVelocity;

        // Двигаем
        controller.Move(velocity * Time.deltaTime);

        // Аниматор: Speed = скорость по XZ
        if (animator != null)
        {
            // The animator gets the requested speed, not the speed the controller actually moved,
            // so it still reads the walk speed while the character is pushing against a wall.
            float planarSpeed = targetSpeed; // 0..sprintSpeed
            animator.SetFloat(speedParam, planarSpeed);
        }
    }

    // ------------ методы для RPG-параметров ----------

    public void SetWalkSpeed(float value) => walkSpeed = value;
    /// <summary>
    /// These setters assign the value directly, with no clamping or check.
    /// </summary>
    public void SetSprintSpeed(float value) => sprintSpeed = value;
    public void SetJumpHeight(float value) => jumpHeight = value;
}
