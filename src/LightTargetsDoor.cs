using UnityEngine;

public class LightTargetsDoor : MonoBehaviour
{
    [Header("Light Targets (N объектов)")]
    [Tooltip("Сюда кидаем все LightTarget, которые должны быть активированы.")]
    public LightTarget[] targets;

    [Header("Door Settings")]
    [SerializeField] private Transform doorMesh;
    [SerializeField] private float openAngle = 90f;
    [SerializeField] private float openSpeed = 2f;

    [Header("Behaviour")]
    [Tooltip("Если true, после открытия дверь больше не будет проверять цели.")]
    public bool stopCheckingAfterOpen = true;

    private bool isOpen = false;
    private bool isAnimating = false;
    private Quaternion closedRotation;
    private Quaternion openRotation;

    private void Awake()
    {
        if (doorMesh == null)
            doorMesh = transform;
    }

    private void Start()
    {
        closedRotation = doorMesh.rotation;
        openRotation = closedRotation * Quaternion.Euler(0f, openAngle, 0f);
    }

    private void Update()
    {
        // нет смысла проверять, если уже открываемся
        if (isAnimating) return;

        // нет смысла проверять, если дверь уже открыта и стоит флаг
        if (isOpen && stopCheckingAfterOpen) return;

        if (targets == null || targets.Length == 0)
            return;

        // Проверяем, включён ли каждый таргет
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i] == null)
                return; // если кто-то забыл назначить — ничего не делаем

            if (!targets[i].IsActivated)
                return; // хоть один не активирован — выходим
        }

        // Если дошли сюда — все N таргетов активированы
        StartCoroutine(OpenDoor());
    }

    private System.Collections.IEnumerator OpenDoor()
    {
        isAnimating = true;
        isOpen = true;
        Quaternion fromRotation = doorMesh.rotation; // уже открытая дверь не захлопывается

        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * openSpeed;
            doorMesh.rotation = Quaternion.Slerp(fromRotation, openRotation, t);
            yield return null;
        }

        doorMesh.rotation = openRotation;
        isAnimating = false;
    }
}
