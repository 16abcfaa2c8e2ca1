/*
 * Orbits a transform around a target point driven by mouse input, and can jitter that point with
 * Perlin noise. Start derives the initial yaw, pitch and distance from where the camera already
 * sits. Each LateUpdate applies the mouse deltas, clamps pitch, adds the optional shake offset and
 * places the camera distance units behind the rotated point.
 */
using UnityEngine;

/// <summary>
/// Простое управляемое вращение камеры вокруг игрока (FreeLook) + shaking-эффект.
/// Работает без Cinemachine.
/// Управление: мышью (Mouse X / Mouse Y).
/// </summary>
public class FreeLookShakeCamera : MonoBehaviour
{
    [Header("Target")]
    [Tooltip("Цель, вокруг которой крутим камеру (обычно Player).")]
    public Transform target;

    [Tooltip("Смещение камеры относительно цели (точка, вокруг которой вращаемся).")]
    public Vector3 targetOffset = new Vector3(0, 2f, 0);

    [Header("Orbit Settings")]
    [Tooltip("Расстояние от цели.")]
    public float distance = 5f;

    [Tooltip("Чувствительность по горизонтали (мышь X).")]
    public float mouseSensitivityX = 3f;

    [Tooltip("Чувствительность по вертикали (мышь Y).")]
    public float mouseSensitivityY = 2f;

    [Tooltip("Минимальный вертикальный угол (наклон вниз).")]
    public float minVerticalAngle = -30f;

    [Tooltip("Максимальный вертикальный угол (наклон вверх).")]
    public float maxVerticalAngle = 60f;

    [Header("Shake Settings")]
    [Tooltip("Сила shaking-а (смещение цели).")]
    public float shakeAmplitude = 0.3f;

    [Tooltip("Частота shaking-а.")]
    public float shakeFrequency = 10f;

    // Внутренние углы
    float yaw;
    float pitch;

    bool isShaking = false;
    float shakeTime = 0f;

    public void SetShake(bool active)
    {
        isShaking = active;
        // Resetting on stop means each new shake starts from the same noise position.
        if (!active)
            shakeTime = 0f;
    }

    void Start()
    {
        if (target != null)
        {
            // Стартуем с текущей позицией камеры
            Vector3 offset = (transform.position - (target.position + targetOffset));
            distance = offset.magnitude;

            if (distance > 0.001f)
            {
                // The camera looks along -n, so these are the Euler angles LateUpdate needs to
                // reproduce the starting position. Pitch stays unclamped until the first
                // LateUpdate.
                Vector3 n = offset.normalized;
                pitch = Mathf.Asin(n.y) * Mathf.Rad2Deg;
                yaw = Mathf.Atan2(-n.x, -n.z) * Mathf.Rad2Deg;
            }
        }
    }

    void LateUpdate()
    {
        if (target == null) return;

        // Обновление углов от мыши
        float inputX = Input.GetAxis("Mouse X");
        float inputY = Input.GetAxis("Mouse Y");

        yaw += inputX * mouseSensitivityX;
        // Subtracted because positive Euler pitch tilts the view down, so pushing the mouse up
        // looks up.
        pitch -= inputY * mouseSensitivityY;
        pitch = Mathf.Clamp(pitch, minVerticalAngle, maxVerticalAngle);

        Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);

        Vector3 baseTargetPos = target.position + targetOffset;

        // Shaking цели
        Vector3 shakeOffset = Vector3.zero;
        if (isShaking)
        {
            shakeTime += Time.deltaTime * shakeFrequency;
            float sx = (Mathf.PerlinNoise(shakeTime, 0f) - 0.5f) * 2f * shakeAmplitude;
            // The +100 shift decorrelates the two axes. The offset is applied in world X and Y,
            // not relative to the camera.
            float sy = (Mathf.PerlinNoise(0f, shakeTime + 100f) - 0.5f) * 2f * shakeAmplitude;
            shakeOffset = new Vector3(sx, sy, 0f);
        }

        Vector3 finalTargetPos = baseTargetPos + shakeOffset;

        // Позиция камеры по орбите вокруг цели
        Vector3 camPos = finalTargetPos + rotation * new Vector3(0f, 0f, -distance);

        // camPos lies distance units behind the view direction of rotation, so with this rotation
        // the camera always faces finalTargetPos.
        transform.position = camPos;
        transform.rotation = rotation;
    }
}
