/*
 * Lets a player inside the trigger take over a light pivot: the interact key enters a control mode
 * that disables the listed player scripts and enables the beam. While in it, A/D or the arrows yaw
 * the pivot about world up and, if allowed, W/S tilt it about its local X axis. The interact or
 * exit key, or leaving the trigger, ends the mode and undoes both changes. Enter and exit must
 * stay paired, since exit sets every listed script enabled whatever its earlier state.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class LightRotatorInteraction : MonoBehaviour
{
    [Header("Rotation Target")]
    [Tooltip("Что вращаем (обычно LightPivot). Если пусто, будет вращать этот объект.")]
    public Transform lightPivot;

    [Header("Rotation Settings")]
    [Tooltip("Скорость вращения по горизонтали (в градусах/сек).")]
    public float horizontalSpeed = 60f;

    [Tooltip("Разрешить наклон вверх/вниз (по X).")]
    public bool allowVertical = false;
    public float verticalSpeed = 40f;

    [Header("Keys")]
    public KeyCode interactKey = KeyCode.E;
    public KeyCode exitKey = KeyCode.Escape;

    [Header("Player & Control")]
    public string playerTag = "Player";
    [Tooltip("Скрипты движения/камеры игрока, которые нужно отключать при управлении светом.")]
    public MonoBehaviour[] playerControlScripts;

    [Header("Beam")]
    [Tooltip("Луч, который будет включаться только в режиме управления.")]
    public LightBeamRaycaster beamRaycaster;

    private bool playerInside;
    /// <summary>
    /// Update keeps running while either this or playerInside is set.
    /// </summary>
    private bool inControl;

    private void Start()
    {
        if (lightPivot == null)
            lightPivot = transform;

        // Обязательно триггер
        Collider col = GetComponent<Collider>();
        // Forced to a trigger because OnTriggerEnter and OnTriggerExit set playerInside, and a
        // non-trigger collider does not send those messages.
        if (!col.isTrigger)
        {
            col.isTrigger = true;
            Debug.LogWarning($"[LightRotatorInteraction] На {name} включил IsTrigger автоматически.");
        }

        // В самом начале луч выключен
        if (beamRaycaster != null)
            beamRaycaster.enabled = false;
    }

    private void Update()
    {
        if (!playerInside && !inControl)
            return;

        // Вход в режим управления
        if (!inControl)
        {
            if (playerInside && Input.GetKeyDown(interactKey))
            {
                EnterControlMode();
            }

            // Returning here keeps the E press that entered control mode from also reaching the
            // exit check below in the same frame.
            return;
        }

        // === РЕЖИМ УПРАВЛЕНИЯ ===
        // Горизонталь: A/D/←/→
        float yawInput = 0f;
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) yawInput -= 1f;
        // Holding both directions cancels to 0, so no rotation is applied.
        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) yawInput += 1f;

        if (Mathf.Abs(yawInput) > 0.001f)
        {
            // World-up yaw at horizontalSpeed degrees per second, so a tilted pivot still turns
            // level: 60 at 60 fps is 1 degree per frame.
            lightPivot.Rotate(Vector3.up, yawInput * horizontalSpeed * Time.deltaTime, Space.World);
        }

        // Вертикаль (если нужна): W/S/↑/↓
        if (allowVertical)
        {
            float pitchInput = 0f;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) pitchInput += 1f;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) pitchInput -= 1f;

            // W gives a negative angle about local X and S a positive one, scaled by verticalSpeed
            // and frame time.
            if (Mathf.Abs(pitchInput) > 0.001f)
            {
                // вращаем по X (локально), обратное направление input
                lightPivot.Rotate(Vector3.right, -pitchInput * verticalSpeed * Time.deltaTime, Space.Self);
            }
        }

        // Выход из режима управления: E или Esc
        if (Input.GetKeyDown(interactKey) || Input.GetKeyDown(exitKey))
        {
            ExitControlMode();
        }
    }

    private void EnterControlMode()
    {
        inControl = true;

        // Отключить скрипты игрока (камера/движение)
        foreach (var s in playerControlScripts)
        {
            // Null entries are skipped, but the array itself must be assigned for foreach to run.
            if (s != null) s.enabled = false;
        }

        // Включить луч
        if (beamRaycaster != null)
            beamRaycaster.enabled = true;

        Debug.Log("[LightRotatorInteraction] Control mode ON");
    }

    private void ExitControlMode()
    {
        inControl = false;

        // Включить скрипты игрока
        foreach (var s in playerControlScripts)
        {
            if (s != null) s.enabled = true;
        }

        // Выключить луч
        if (beamRaycaster != null)
            beamRaycaster.enabled = false;

        Debug.Log("[LightRotatorInteraction] Control mode OFF");
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(playerTag))
            playerInside = true;
    }

    private void OnTriggerExit(Collider other)
    {
        // Leaving the trigger while steering also ends control, restoring the player scripts and
        // switching the beam off.
        if (other.CompareTag(playerTag))
        {
            playerInside = false;

            // если вдруг игрок вышел, выкинем из режима управления
            if (inControl)
                ExitControlMode();
        }
    }
}
