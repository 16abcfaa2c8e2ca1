using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LightBeamRaycaster : MonoBehaviour
{
    [Header("Beam Settings")]
    [SerializeField] private float maxDistance = 20f;
    [SerializeField] private LayerMask hitMask = ~0;

    private LineRenderer line;

    private void Awake()
    {
        line = GetComponent<LineRenderer>();

        // Этот код только задаёт координаты луча; материал и ширина
        // LineRenderer настраиваются на сцене или в префабе.
        if (line != null)
        {
            line.positionCount = 2;
        }
    }

    private void OnEnable()
    {
        if (line != null)
            line.enabled = true;
    }

    private void OnDisable()
    {
        if (line != null)
            line.enabled = false;
    }

    private void Update()
    {
        Vector3 origin = transform.position;
        Vector3 dir = transform.forward;

        // по умолчанию луч длиной maxDistance
        Vector3 endPoint = origin + dir * maxDistance;

        if (Physics.Raycast(origin, dir, out RaycastHit hit, maxDistance, hitMask))
        {
            // Если попали — луч заканчивается ровно в точке хита
            endPoint = hit.point;

            // Проверяем, попали ли в таргет
            var target = hit.collider.GetComponent<LightTarget>();
            if (target != null)
            {
                target.MarkLitThisFrame();
            }
        }

        if (line != null)
        {
            line.SetPosition(0, origin);
            line.SetPosition(1, endPoint);
        }
    }
}
