/*
 * Moves one or two IK hand targets through a timed smash attack aimed at where the player stood
 * when the attack began. Update checks the player's squared distance from the detection center.
 * When no attack is running and the cooldown has passed, it starts AttackRoutine with the next
 * type in a fixed Right, Left, Both rotation. AttackRoutine builds raised, above and smash points
 * for each hand and plays them in order through MoveGroup. Meanwhile Update eases idle hands back
 * to the world-space poses captured in Awake, and _isAttacking stops attacks from overlapping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HandTargetLastPosition2Hands : MonoBehaviour
{
    public float attackRadius = 6f;

    [Header("References")]
    [Tooltip("Target Constraint / IK target для ПРАВОЙ руки.")]
    public Transform rightIkTarget;

    [Tooltip("Target Constraint / IK target для ЛЕВОЙ руки.")]
    public Transform leftIkTarget;

    [Tooltip("Игрок, чью позицию мы сохраняем.")]
    public Transform player;

    [Header("Detection")]
    [Tooltip("Центр радиуса атаки. Если пусто — берём позицию этого объекта.")]
    public Transform detectionCenter;

    [Header("Attack Shape")]
    [Tooltip("Насколько высоко поднимаем руки относительно их стартовой позиции (по Y).")]
    public float riseHeight = 3f;

    [Tooltip("Сдвиг по Y для точки удара относительно последней позиции игрока.")]
    public float hitHeightOffset = 0f;

    [Header("Both Hands Settings")]
    [Tooltip("Горизонтальный сдвиг при атаке двумя руками (по оси X в мировых координатах). Правая рука сместится +offset/2, левая -offset/2.")]
    public float bothHandsHorizontalOffset = 2f;

    [Header("Timings")]
    [Tooltip("Время медленного подъёма руки(рук).")]
    public float riseDuration = 0.6f;

    [Tooltip("Время подлёта над сохранённой позицией игрока.")]
    public float slideDuration = 0.35f;

    [Tooltip("Время быстрого падения в точку удара.")]
    public float smashDuration = 0.12f;

    [Tooltip("Сколько держать руки в точке удара.")]
    public float holdOnSmashTime = 0.10f;

    [Tooltip("Время подъёма после удара.")]
    public float riseAgainDuration = 0.35f;

    [Tooltip("Кулдаун между атаками.")]
    public float attackCooldown = 1.0f;

    [Header("Idle")]
    [Tooltip("Скорость возврата к дефолтной позиции, когда нет атаки.")]
    public float idleReturnSpeed = 8f;

    private enum AttackType
    {
        Right,   // только правая
        Left,    // только левая
        Both     // обе руки
    }

    private bool _isAttacking;
    /// <summary>
    /// Written only when an attack ends, so the cooldown counts from the end of the previous
    /// attack. Starting at 0, the first attack can begin once Time.time reaches attackCooldown.
    /// </summary>
    private float _lastAttackTime;

    private Vector3 _rightDefaultPos;
    private Quaternion _rightDefaultRot;

    private Vector3 _leftDefaultPos;
    private Quaternion _leftDefaultRot;

    /// <summary>
    /// Index into AttackType. It wraps modulo 3, so attacks cycle Right, Left, Both.
    /// </summary>
    private int _attackIndex = 0;

    void Awake()
    {
        // At least one target is required; with neither, the component disables itself so Update
        // never runs.
        if (!rightIkTarget && !leftIkTarget)
        {
            Debug.LogError($"{name}: HandTargetLastPosition2Hands — ни одна рука не назначена");
            enabled = false;
            return;
        }

        if (rightIkTarget)
        {
            // The default poses are world-space values read once here, and idle easing and every
            // attack phase use these fixed values.
            _rightDefaultPos = rightIkTarget.position;
            _rightDefaultRot = rightIkTarget.rotation;
        }

        if (leftIkTarget)
        {
            _leftDefaultPos = leftIkTarget.position;
            _leftDefaultRot = leftIkTarget.rotation;
        }
    }

    void Update()
    {
        if (!player)
            return;

        Vector3 centerPos = detectionCenter ? detectionCenter.position : transform.position;
        float sqrRadius = attackRadius * attackRadius;
        float sqrDist = (player.position - centerPos).sqrMagnitude;

        // A distance exactly equal to the radius still counts as in range. The rotation advances
        // even if the chosen hand is unassigned; that attack then exits at once and the next type
        // is tried on a later frame.
        if (sqrDist <= sqrRadius && !_isAttacking && Time.time >= _lastAttackTime + attackCooldown)
        {
            AttackType type = GetNextAttackType();
            StartCoroutine(AttackRoutine(type));
        }

        // Idle-возврат только когда нет активной атаки
        if (!_isAttacking)
        {
            if (rightIkTarget)
            {
                // Lerp with t = Time.deltaTime * idleReturnSpeed closes a fixed fraction of the
                // remaining gap each frame. At 60 fps and speed 8 that is about 13 percent. A t
                // above 1 is clamped, so the hand reaches the target without overshooting.
                rightIkTarget.position = Vector3.Lerp(
                    rightIkTarget.position,
                    _rightDefaultPos,
                    Time.deltaTime * idleReturnSpeed
                );
                rightIkTarget.rotation = Quaternion.Slerp(
                    rightIkTarget.rotation,
                    _rightDefaultRot,
                    Time.deltaTime * idleReturnSpeed
                );
            }

            if (leftIkTarget)
            {
                leftIkTarget.position = Vector3.Lerp(
                    leftIkTarget.position,
                    _leftDefaultPos,
                    Time.deltaTime * idleReturnSpeed
                );
                leftIkTarget.rotation = Quaternion.Slerp(
                    leftIkTarget.rotation,
                    _leftDefaultRot,
                    Time.deltaTime * idleReturnSpeed
                );
            }
        }
    }

    AttackType GetNextAttackType()
    {
        AttackType type = (AttackType)_attackIndex;
        _attackIndex = (_attackIndex + 1) % 3;
        return type;
    }

    IEnumerator AttackRoutine(AttackType type)
    {
        _isAttacking = true;

        // Позиция, которую игрок занимал в момент атаки
        Vector3 playerPos = player.position;

        // Список рук, которыми будем атаковать
        List<Transform> hands = new List<Transform>();
        // Filled in step with hands, so index i in both lists refers to the same hand.
        List<Vector3> defaults = new List<Vector3>();

        // правая
        if (type == AttackType.Right || type == AttackType.Both)
        {
            if (rightIkTarget)
            {
                hands.Add(rightIkTarget);
                defaults.Add(_rightDefaultPos);
            }
        }

        // левая
        if (type == AttackType.Left || type == AttackType.Both)
        {
            if (leftIkTarget)
            {
                hands.Add(leftIkTarget);
                defaults.Add(_leftDefaultPos);
            }
        }

        // Reached when the chosen type's hand is unassigned. The flag is cleared and the cooldown
        // timestamp is left unchanged.
        if (hands.Count == 0)
        {
            // ничего не назначено, выходим
            _isAttacking = false;
            yield break;
        }

        int count = hands.Count;

        // Целевые позиции для всех рук
        Vector3[] raisedPos = new Vector3[count];    // строго вверх
        Vector3[] abovePos = new Vector3[count];     // над точкой удара
        Vector3[] smashPos = new Vector3[count];     // точка удара

        for (int i = 0; i < count; i++)
        {
            Vector3 def = defaults[i];

            // Y для подъёма: всегда от стартового положения конкретной руки
            float baseY = def.y;

            // Горизонтальная точка удара определяется по последнему
            // положению игрока
            Vector3 horiz = playerPos;
            // The smash point takes X and Z from the captured player position, and its Y is the
            // player's Y plus hitHeightOffset.
            horiz.y += hitHeightOffset;

            // Сдвиг ТОЛЬКО для атаки двумя руками
            if (type == AttackType.Both)
            {
                // Example for Both with an offset of 2: the right hand aims 1 unit toward +X of
                // the smash point and the left hand 1 unit toward -X. The shift is along world X
                // whatever way the enemy faces.
                float sideSign = (hands[i] == rightIkTarget) ? 1f : -1f;
                horiz.x += sideSign * (bothHandsHorizontalOffset * 0.5f);
            }

            // Поднятие вверх от дефолтной позиции
            raisedPos[i] = def + Vector3.up * riseHeight;

            // Над точкой удара: по Y = высота подъёма, по X/Z = точка удара
            Vector3 above = horiz;
            // The above point keeps the hand at its raised height, so phase 2 is a level slide and
            // phase 3 is a straight drop.
            above.y = baseY + riseHeight;
            abovePos[i] = above;

            // Точка удара
            smashPos[i] = horiz;
        }

        // Стартовые позиции
        Vector3[] startPositions = new Vector3[count];
        // Phase 1 starts from wherever each hand actually is, which may still be partway through
        // idle easing.
        for (int i = 0; i < count; i++)
        {
            startPositions[i] = hands[i].position;
        }

        // 1) Медленный подъём
        yield return MoveGroup(hands, startPositions, raisedPos, riseDuration);

        // 2) Подлетание над точкой удара
        yield return MoveGroup(hands, raisedPos, abovePos, slideDuration);

        // 3) Быстрый удар вниз
        yield return MoveGroup(hands, abovePos, smashPos, smashDuration);

        // 4) Пауза
        if (holdOnSmashTime > 0f)
            yield return new WaitForSeconds(holdOnSmashTime);

        // 5) Возврат и подъём
        yield return MoveGroup(hands, smashPos, abovePos, riseAgainDuration);

        // Phase 5 leaves the hands at the above points. Once _isAttacking clears, idle easing in
        // Update carries them back to their defaults, and the cooldown starts from this moment.
        _lastAttackTime = Time.time;
        _isAttacking = false;
    }

    /// <summary>
    /// Двигает группу трансформов синхронно из from[] в to[] с плавностью.
    /// </summary>
    IEnumerator MoveGroup(List<Transform> transforms, Vector3[] from, Vector3[] to, float duration)
    {
        // A zero or negative duration snaps every transform to its target without waiting a frame.
        if (duration <= 0f)
        {
            for (int i = 0; i < transforms.Count; i++)
            {
                transforms[i].position = to[i];
            }
            yield break;
        }

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            // Smoothstep easing: t of 0.25 gives 0.156, 0.5 gives 0.5 and 0.75 gives 0.844, so
            // motion starts and ends slowly.
            float smooth = t * t * (3f - 2f * t);

            for (int i = 0; i < transforms.Count; i++)
            {
                transforms[i].position = Vector3.LerpUnclamped(from[i], to[i], smooth);
            }

            yield return null;
        }

        for (int i = 0; i < transforms.Count; i++)
        {
            transforms[i].position = to[i];
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Vector3 center = detectionCenter ? detectionCenter.position : transform.position;
        Gizmos.DrawWireSphere(center, attackRadius);
    }
}
