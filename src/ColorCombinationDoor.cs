using System.Collections;
using UnityEngine;

public class ColorCombinationDoor : MonoBehaviour
{
    public enum RotationSpaceMode { Local, World }

    [System.Serializable]
    public class DoorPiece
    {
        public Transform target;

        [HideInInspector] public Quaternion closedRot;
        [HideInInspector] public Quaternion openRot;

        [Tooltip("How much to rotate from CLOSED to OPEN (e.g. left: (0,-90,0), right: (0,+90,0)).")]
        public Vector3 openEulerOffset = new Vector3(0, 90, 0);

        [Tooltip("Rotate in Local or World space.")]
        public RotationSpaceMode space = RotationSpaceMode.Local;

        [Tooltip("Small optional delay (seconds) for this piece.")]
        public float openDelay = 0f;
    }

    [Header("Dials in this puzzle (N objects)")]
    [Tooltip("All ColorDial objects that belong to this door puzzle, in order.")]
    public ColorDial[] dials;

    [Header("Solution")]
    [Tooltip("Target color index for each dial, same order as dials[].")]
    public int[] solution;

    [Header("Door Pieces (2 objects recommended)")]
    [Tooltip("Add 2 elements here: Left door + Right door. Each can rotate differently.")]
    public DoorPiece[] doors;

    [Header("Animation")]
    [Tooltip("How fast the door opens. Bigger = faster.")]
    public float openSpeed = 2f;

    [Tooltip("If true, puzzle stops listening after door opened.")]
    public bool lockAfterOpen = true;

    [Header("Behaviour")]
    public bool isOpen;
    private bool isAnimating;

    private void Awake()
    {
        // Если массив не заполнен в инспекторе — создаём дефолт (один дверной блок = этот объект)
        if (doors == null || doors.Length == 0)
        {
            doors = new DoorPiece[1];
            doors[0] = new DoorPiece
            {
                target = transform,
                space = RotationSpaceMode.World, // "как раньше": вращение в мировых координатах
                openEulerOffset = new Vector3(0f, 90f, 0f),
                openDelay = 0f
            };
        }
    }

    private void Start()
    {
        CacheDoorRotations();

        // Подписываем все ручки: когда каждая меняет цвет — пишем в дверь
        for (int i = 0; i < dials.Length; i++)
        {
            if (dials[i] != null)
            {
                dials[i].puzzleDoor = this;
                dials[i].indexInPuzzle = i;
            }
        }

        if (solution == null || solution.Length != dials.Length)
        {
            Debug.LogWarning($"[ColorCombinationDoor] Solution length ({solution?.Length}) " +
                             $"doesn't match dials length ({dials.Length}) on {name}.");
        }
    }

    private void CacheDoorRotations()
    {
        if (doors == null) return;

        for (int i = 0; i < doors.Length; i++)
        {
            var d = doors[i];
            if (d == null || d.target == null) continue;

            // закрытая ориентация
            d.closedRot = (d.space == RotationSpaceMode.Local)
                ? d.target.localRotation
                : d.target.rotation;

            Quaternion delta = Quaternion.Euler(d.openEulerOffset);
            d.openRot = d.closedRot * delta;
        }
    }

    public void OnDialColorChanged(int dialIndex, int currentColorIndex)
    {
        if (isOpen && lockAfterOpen) return;
        if (isAnimating) return;

        if (CheckSolution())
        {
            StartCoroutine(OpenDoor());
        }
    }

    private bool CheckSolution()
    {
        if (solution == null || solution.Length != dials.Length) return false;

        for (int i = 0; i < dials.Length; i++)
        {
            if (dials[i] == null) return false;
            if (dials[i].CurrentIndex != solution[i])
                return false;
        }
        return true;
    }

    private IEnumerator OpenDoor()
    {
        isAnimating = true;
        isOpen = true;

        // Пауза перед открытием (длительность зависит от openSpeed)
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * openSpeed;
            yield return null;
        }

        yield return StartCoroutine(OpenDoor_WithPerDoorDelay());

        isAnimating = false;
    }

    private IEnumerator OpenDoor_WithPerDoorDelay()
    {
        // Продолжительность одна для всех дверей,
        // у каждой двери в начале своя задержка (openDelay), потом синхронная анимация.
        // Если нужно, чтобы одна дверь начала чуть раньше — просто поставь её openDelay = 0, а другой = 0.1

        float maxDelay = 0f;
        for (int i = 0; i < doors.Length; i++)
        {
            if (doors[i] != null && doors[i].openDelay > maxDelay) maxDelay = doors[i].openDelay;
        }

        // старт с текущей ориентации каждой створки: уже открытая дверь не захлопывается
        var fromRot = new Quaternion[doors.Length];
        for (int i = 0; i < doors.Length; i++)
        {
            if (doors[i] != null && doors[i].target != null)
                fromRot[i] = (doors[i].space == RotationSpaceMode.Local) ? doors[i].target.localRotation : doors[i].target.rotation;
        }

        float elapsed = 0f;
        float duration = Mathf.Max(0.0001f, 1f / Mathf.Max(0.01f, openSpeed));
        float totalTime = maxDelay + duration;

        while (elapsed < totalTime)
        {
            elapsed += Time.deltaTime;

            for (int i = 0; i < doors.Length; i++)
            {
                var d = doors[i];
                if (d == null || d.target == null) continue;

                // local показывает, как далеко мы вошли в duration после локальной задержки
                float local = Mathf.Clamp01((elapsed - Mathf.Max(0f, d.openDelay)) / duration);
                Quaternion newRot = Quaternion.Slerp(fromRot[i], d.openRot, local);

                if (d.space == RotationSpaceMode.Local)
                    d.target.localRotation = newRot;
                else
                    d.target.rotation = newRot;
            }

            yield return null;
        }

        // финальная фиксация end-ротации на всех дверях
        for (int i = 0; i < doors.Length; i++)
        {
            var d = doors[i];
            if (d == null || d.target == null) continue;

            if (d.space == RotationSpaceMode.Local)
                d.target.localRotation = d.openRot;
            else
                d.target.rotation = d.openRot;
        }
    }

#if UNITY_EDITOR
    [ContextMenu("TOOLS / Re-Capture Closed Rotations Now")]
    private void ToolRecaptureClosed()
    {
        CacheDoorRotations();
        Debug.Log("[ColorCombinationDoor] Closed rotations captured from current transforms.", this);
    }
#endif
}
