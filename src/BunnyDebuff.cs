/*
 * Makes a pickup that latches onto a player on trigger contact and can later be dropped or thrown.
 * OnTriggerEnter finds a ThirdPersonControl among the touching collider's parents and hands itself
 * to that player's AttachBunny, while AttachTo parents it to an attach point. Detach and
 * DetachAndThrow unparent it. The throw moves it along a timed arc in a coroutine, then either
 * destroys it or makes it collectable again. The isAttached and isThrown flags gate pickup and
 * throwing, and the trigger is switched off only during a throw.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class BunnyDebuff : MonoBehaviour
{
    [Header("Debuff")]
    [Tooltip("Тип зайца / дебаффа.")]
    public BunnyType type;

    [Tooltip("Сколько секунд действует эффект после попадания в игрока (используется в ThirdPersonControl).")]
    public float effectDuration = 10f;

    [HideInInspector]
    public bool isAttached = false;

    [Header("Smooth Throw Settings")]
    [Tooltip("На какую дистанцию по земле улетит заяц при броске.")]
    public float throwDistance = 5f;

    [Tooltip("Сколько секунд длится анимация броска.")]
    public float throwDuration = 0.6f;

    [Tooltip("Высота дуги броска.")]
    public float throwArcHeight = 1.5f;

    [Tooltip("Уничтожать ли зайца после броска.")]
    public bool destroyAfterThrow = true;

    // Приватные поля
    private bool isThrown = false;
    /// <summary>
    /// Stays null when the collider is a CharacterController, which disables all trigger-based
    /// pickup in OnTriggerEnter.
    /// </summary>
    private Collider triggerCollider;
    private ThirdPersonControl currentPlayer;
    public bool IsThrown => isThrown;

    private void Awake()
    {
        Collider existingCollider = GetComponent<Collider>();
        // A CharacterController cannot be a trigger, so the component keeps running but never
        // reacts to contacts.
        if (existingCollider is CharacterController)
        {
            Debug.LogWarning($"{name}: BunnyDebuff висит на объекте с CharacterController. CharacterController нельзя сделать триггером. " +
                             "Если нужен триггер для зацепки игрока — добавь отдельный Sphere/Capsule Collider и/или повесь BunnyDebuff на объект с этим триггером.");
            triggerCollider = null;
            return;
        }

        triggerCollider = existingCollider;
        // Forced to a trigger so contacts arrive through OnTriggerEnter instead of blocking
        // movement.
        triggerCollider.isTrigger = true;
        triggerCollider.enabled = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggerCollider == null)
            return;

        // Ignores contacts while already held or in flight, so one bunny cannot be claimed twice.
        if (isAttached || isThrown)
            return;

        // Searches parents too, so touching any child collider of the player counts.
        var player = other.GetComponentInParent<ThirdPersonControl>();
        if (player == null)
            return;

        // Проверяем, у игрока ли уже есть заяц
        if (player.HasActiveBunny())
            return;

        currentPlayer = player;
        player.AttachBunny(this);
    }

    /// <summary>
    /// Вызывается, когда заяц зацепился к игроку.
    /// attachPoint — объект BunnyAttachPoint (где летает заяц).
    /// </summary>
    public void AttachTo(Transform attachPoint)
    {
        if (attachPoint == null)
        {
            Debug.LogWarning($"{name}: AttachTo called with NULL attachPoint — заяц не будет прикреплён.");
            return;
        }

        isAttached = true;
        isThrown = false;

        // Ставим зайца в центр точки крепления
        transform.SetParent(attachPoint, false);
        // These overwrite the kept local values, snapping the bunny to the attach point's centre
        // with unit local scale.
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;

        if (triggerCollider != null)
        {
            triggerCollider.enabled = true;
        }

        Debug.Log($"{name} attached to {attachPoint.name}, localPosition = {transform.localPosition}");
    }

    /// <summary>
    /// Открепляет зайца от игрока без броска.
    /// </summary>
    public void Detach()
    {
        isAttached = false;
        isThrown = false;
        currentPlayer = null;
        transform.SetParent(null);

        if (triggerCollider != null)
        {
            triggerCollider.enabled = true;
        }
    }

    /// <summary>
    /// Плавный бросок зайца.
    /// Под капотом просто двигаем трансформ вдоль горизонтали с дугой по Y.
    /// </summary>
    /// <param name="direction">Направление полёта (используется горизонтальная составляющая).</param>
    public void DetachAndThrow(Vector3 direction)
    {
        // A second throw during a running one is ignored, so the arc in progress is not restarted.
        if (isThrown)
            return;

        isAttached = false;
        isThrown = true;
        currentPlayer = null;

        transform.SetParent(null);

        if (triggerCollider != null)
        {
            // Временно выключаем триггер, чтобы в полёте заяц ни за кого не цеплялся
            triggerCollider.enabled = false;
        }

        Vector3 flatDir = new Vector3(direction.x, 0f, direction.z);
        // A vertical or zero direction has no usable horizontal part, so the bunny's own forward
        // is used instead.
        if (flatDir.sqrMagnitude < 0.0001f)
        {
            flatDir = transform.forward; // запасной вариант
        }

        flatDir.Normalize();

        // Cancels any other coroutine on this component before the arc starts.
        StopAllCoroutines();
        StartCoroutine(SmoothThrowRoutine(flatDir));
    }

    private IEnumerator SmoothThrowRoutine(Vector3 flatDir)
    {
        // Start and end share the launch height, so the arc begins and lands at that height and
        // the bunny does not drop to the ground.
        float baseY = transform.position.y;

        Vector3 startPos = transform.position;
        startPos.y = baseY;

        Vector3 endPos = startPos + flatDir * throwDistance;
        endPos.y = baseY;

        float t = 0f;
        // Clamped to avoid dividing by zero. With 0.6 s at 60 fps, t grows by about 0.028 per
        // frame, so the loop runs roughly 36 frames.
        float dur = Mathf.Max(0.01f, throwDuration);

        while (t < 1f)
        {
            t += Time.deltaTime / dur;
            float clampedT = Mathf.Clamp01(t);

            // Линейное смещение
            Vector3 pos = Vector3.Lerp(startPos, endPos, clampedT);

            // Дуга по Y (синус от 0 до 1 и обратно к 0)
            float arc = Mathf.Sin(Mathf.PI * clampedT) * throwArcHeight;
            // At clampedT 0.5 the sine reaches 1, so the arc peaks at throwArcHeight, e.g. 1.5
            // units above the launch height.
            pos.y = baseY + arc;

            transform.position = pos;

            // Вращение в полёте
            transform.Rotate(0f, 360f * Time.deltaTime, 0f, Space.World);

            yield return null;
        }

        if (destroyAfterThrow)
        {
            Destroy(gameObject);
        }
        else
        {
            // Clearing isThrown and re-enabling the trigger lets a player pick it up again where
            // it landed.
            isThrown = false;
            // Включаем триггер обратно, чтобы зайца снова можно было подхватить
            if (triggerCollider != null)
            {
                triggerCollider.enabled = true;
            }
        }
    }
}
