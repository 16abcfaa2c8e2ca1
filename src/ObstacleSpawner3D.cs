using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a fixed row of obstacles ahead of the player for one attempt. It tracks what it spawned
/// so a retry can remove it.
/// </summary>
public class ObstacleSpawner3D : MonoBehaviour
{
    [Header("Prefab")]
    [Tooltip("Префаб пары труб / препятствия.")]
    public GameObject obstaclePrefab;

    [Header("Pattern Settings")]
    [Tooltip("Сколько препятствий создавать за одну попытку.")]
    public int obstacleCount = 10;

    [Tooltip("Расстояние по X от птицы до ПЕРВОГО препятствия.")]
    public float startOffsetX = 8f;

    [Tooltip("Расстояние по X между соседними препятствиями.")]
    public float spacingX = 5f;

    [Header("Vertical Settings")]
    [Tooltip("Минимальное смещение по Y (если используем рандом).")]
    public float minY = -2f;

    [Tooltip("Максимальное смещение по Y (если используем рандом).")]
    public float maxY = 2f;

    [Tooltip("Использовать ли рандомную высоту или фиксированную.")]
    public bool useRandomY = true;

    [Tooltip("Базовая высота, если useRandomY = false.")]
    public float baseY = 0f;

    [Header("Parent")]
    [Tooltip("Все заспавненные препятствия будут дочерними этого объекта (опционально).")]
    public Transform obstaclesParent;

    // Внутренний список инстансов, которые заспавнили именно мы.
    private readonly List<GameObject> spawnedObstacles = new List<GameObject>();

    /// <summary>
    /// Удалить все заспавненные препятствия (при рестарте и т.п.).
    /// </summary>
    public void ClearObstacles()
    {
        // Сначала очищаем список, который сами спавнили
        for (int i = spawnedObstacles.Count - 1; i >= 0; i--)
        {
            // Entries destroyed elsewhere compare equal to null and are skipped.
            if (spawnedObstacles[i] != null)
            {
                Destroy(spawnedObstacles[i]);
            }
        }
        spawnedObstacles.Clear();

        // Дополнительно, если есть родитель — подчищаем вообще всё, что лежит под ним,
        // чтобы не осталось "призрачных" труб из прошлых запусков.
        if (obstaclesParent != null)
        {
            // Sweeps every child of the parent, including objects this spawner did not create.
            // Destroy takes effect at frame end, so the indices stay valid during the loop.
            for (int i = obstaclesParent.childCount - 1; i >= 0; i--)
            {
                Transform child = obstaclesParent.GetChild(i);
                if (child != null)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Спавнит серию препятствий впереди игрока по оси X.
    /// Y может быть рандомной (в пределах minY..maxY) или фиксированной.
    /// Z берём по Z игрока, чтобы не уезжали в сторону.
    /// </summary>
    public void SpawnPattern(Transform player)
    {
        if (obstaclePrefab == null || player == null)
        {
            Debug.LogWarning("[ObstacleSpawner3D] Не задан obstaclePrefab или player, спавн невозможен.");
            return;
        }

        // Перед спавном вычищаем старые препятствия, чтобы не было дублей
        ClearObstacles();

        // Example: player at x -3 with offset 8 and spacing 5 gives ten obstacles at x 5, 10, 15
        // up to 50.
        float baseX = player.position.x + startOffsetX;
        float z = player.position.z; // берём Z игрока

        // A count of zero or less spawns nothing.
        for (int i = 0; i < obstacleCount; i++)
        {
            float x = baseX + i * spacingX;

            float y;
            if (useRandomY)
            {
                // The float overload returns a value between minY and maxY, both included.
                y = Random.Range(minY, maxY);
            }
            else
            {
                y = baseY;
            }

            Vector3 spawnPos = new Vector3(x, y, z);

            Transform parentTransform = obstaclesParent != null ? obstaclesParent : null;

            GameObject obj = Instantiate(
                obstaclePrefab,
                spawnPos,
                Quaternion.identity,
                parentTransform
            );

            spawnedObstacles.Add(obj);
        }
    }
}
