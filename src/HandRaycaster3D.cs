using UnityEngine;

public class HandRaycaster3D : MonoBehaviour
{
    [Header("Camera")]
    [Tooltip("Door / puzzle camera, looking at buttons")]
    public Camera cam;

    [Header("Hand Visual")]
    [Tooltip("Child with hand mesh; if empty, will auto-grab first child")]
    public Transform handVisual;

    [Header("Puzzle")]
    [Tooltip("Simon puzzle manager for combo logic")]
    public SimonPuzzleManager puzzleManager;

    [Header("Raycast")]
    public float rayDistance     = 5f;
    public LayerMask buttonLayerMask = ~0;

    // Когда луч ни во что не попал:
    public float defaultDistance = 3f; // далёкая дистанция вперёд от камеры

    [Header("Screen-Size Settings")]
    [Tooltip("Distance where hand has its base scale.")]
    public float referenceDistance = 3f;

    private SimonButton currentButton;
    private Vector3 baseScale;

    private void Start()
    {
        // Если handVisual не задан — берём первый дочерний объект
        if (handVisual == null && transform.childCount > 0)
        {
            handVisual = transform.GetChild(0);
        }

        if (handVisual != null)
        {
            baseScale = handVisual.localScale;
        }

        if (referenceDistance < 0.01f)
            referenceDistance = 0.01f;
    }

    /// <summary>
    /// Вызывается из SimonPuzzleManager, чтобы связать руку с менеджером комбинации.
    /// </summary>
    public void SetManager(SimonPuzzleManager manager)
    {
        puzzleManager = manager;
    }

    private void Update()
    {
        // Если нет камеры – ничего не делаем
        if (cam == null || !cam.gameObject.activeInHierarchy)
            return;

        // Если руки не назначено – остаёмся невидимыми
        if (handVisual == null)
            return;

        // Лучик из камеры в мышь (экран = 2D)
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out var hit, rayDistance, buttonLayerMask))
        {
            // --- НАВЕЛИ на что-то: ставим руку ровно в точку попадания ---
            handVisual.position = hit.point + hit.normal * 0.01f;
            handVisual.rotation = Quaternion.LookRotation(-cam.transform.forward, Vector3.up);

            float dist = Vector3.Distance(cam.transform.position, handVisual.position);
            float scaleFactor = dist / referenceDistance;
            handVisual.localScale = baseScale * scaleFactor;

            // --- подсветка кнопок под луч ---
            SimonButton hitButton = hit.collider.GetComponentInParent<SimonButton>();

            if (hitButton != currentButton)
            {
                if (currentButton != null)
                    currentButton.SetHover(false);

                currentButton = hitButton;

                if (currentButton != null)
                    currentButton.SetHover(true);
            }

            // --- Взаимодействия по клику / E, когда подсветили кнопку ---
            if (currentButton != null &&
                (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.E)))
            {
                if (puzzleManager != null)
                {
                    if (puzzleManager.CanAcceptInput)
                    {
                        // Игрок сейчас повторяет комбинацию
                        puzzleManager.RegisterPlayerPress(currentButton);
                    }
                    else if (puzzleManager.State == SimonPuzzleManager.PuzzleState.WaitingRetry)
                    {
                        // После ошибки – новая попытка
                        puzzleManager.Retry();
                    }
                }
                else
                {
                    // Пассивная анимация (без логики Саймона), если менеджер не назначен
                    currentButton.PlayPressed();
                }
            }
        }
        else
        {
            // --- НИКУДА не попали: рука летит вперёд по лучу камеры ---
            handVisual.position = ray.origin + ray.direction * defaultDistance;
            handVisual.rotation = Quaternion.LookRotation(-cam.transform.forward, Vector3.up);

            // чтобы на дефолтной дистанции рука была примерно "бейсline"
            float scaleFactorNoHit = defaultDistance / referenceDistance;
            handVisual.localScale = baseScale * scaleFactorNoHit;

            // сброс подсветки
            if (currentButton != null)
            {
                currentButton.SetHover(false);
                currentButton = null;
            }

            // Даже если не навёл — E / клик может обрабатывать комбинацию (например, нажать Retry)
            if (puzzleManager != null &&
                (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.E)))
            {
                if (puzzleManager.State == SimonPuzzleManager.PuzzleState.WaitingRetry)
                {
                    puzzleManager.Retry();
                }
            }
        }
    }
}
