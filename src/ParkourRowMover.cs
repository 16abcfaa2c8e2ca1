using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Двигает ряд платформ паркура вверх/вниз/в стороны с разными паттернами.
/// Можно использовать как в Play Mode, так и в режиме редактирования.
/// </summary>
[ExecuteAlways]
public class ParkourRowMover : MonoBehaviour
{
    public enum MoveAxis
    {
        UpDown,    // Вверх/вниз (Y)
        LeftRight, // Влево/вправо (X)
        ForwardBack // Вперёд/назад (Z)
    }

    public enum PatternType
    {
        SineWave,   // Гармоника (синус)
        Fluctuation,// Флуктуация (шум)
        ZigZag      // Зигзаг (треугольный)
    }

    public enum RowAxis
    {
        X,
        Y,
        Z
    }

    public enum RowPattern
    {
        SamePhase,       // Все платформы движутся синхронно
        WaveAlongRow,    // Волна: каждая следующая платформа чуть сдвинута по фазе
        AlternateZigZag  // Соседние платформы движутся в противофазе
    }

    [Header("Targets (Платформы паркура)")]
    [Tooltip("Платформы, которые будут двигаться. Можно заполнить автоматически из детей.")]
    public List<Transform> platforms = new List<Transform>();

    [Tooltip("Если true и список пуст, берём всех детей как платформы.")]
    public bool autoFillFromChildren = true;

    [Header("Movement (Движение)")]
    [Tooltip("По какой оси платформы будут двигаться.")]
    public MoveAxis moveAxis = MoveAxis.UpDown;

    [Tooltip("Тип паттерна движения: гармоника / флуктуация / зигзаг.")]
    public PatternType pattern = PatternType.SineWave;

    [Tooltip("Амплитуда движения (на сколько юнитов отклоняемся от базовой позиции).")]
    [Min(0f)]
    public float amplitude = 1f;

    [Tooltip("Скорость анимации (частота колебаний).")]
    [Min(0f)]
    public float speed = 1f;

    [Header("Row Layout (Ряд)")]
    [Tooltip("По какой оси стоят платформы в ряд (обычно Z для паркура вперёд).")]
    public RowAxis rowAxis = RowAxis.Z;

    [Tooltip("Автоматически расставлять платформы в ряд.")]
    public bool autoArrangeRow = true;

    [Tooltip("Расстояние между платформами в ряду.")]
    public float rowSpacing = 3f;

    [Tooltip("Использовать локальные координаты (localPosition), а не мировые.")]
    public bool useLocalSpace = false;

    [Tooltip("Как распределяется движение вдоль ряда.")]
    public RowPattern rowPattern = RowPattern.WaveAlongRow;

    [Header("Wave / ZigZag Along Row")]
    [Tooltip("Фазовый сдвиг между соседними платформами в градусах для режима WaveAlongRow.")]
    public float phaseOffsetDegrees = 30f;

    // Внутренние данные
    private Vector3[] basePositions;
    private Vector3[] lastPositions; // где платформы стояли при Init, а затем — куда их поставил Update
    private bool initialized = false;

    #region Unity Lifecycle

    private void OnEnable()
    {
        Init();
    }

    private void OnValidate()
    {
        if (autoFillFromChildren)
        {
            // Пополняем список платформ детей, если список пуст
            if (platforms == null || platforms.Count == 0)
            {
                platforms = new List<Transform>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    platforms.Add(transform.GetChild(i));
                }
            }
        }

        Init();
    }

    #endregion

    #region Init & Layout

    private void Init()
    {
        if (platforms == null || platforms.Count == 0)
        {
            initialized = false;
            return;
        }

        // Автоматическая расстановка платформ в ряд
        if (autoArrangeRow)
        {
            Vector3 originPos = useLocalSpace ? Vector3.zero : transform.position;
            Vector3 rowDir = GetRowDirectionVector();

            for (int i = 0; i < platforms.Count; i++)
            {
                Transform t = platforms[i];
                if (t == null) continue;

                Vector3 targetPos = originPos + rowDir * (rowSpacing * i);

                if (useLocalSpace)
                {
                    t.localPosition = targetPos;
                }
                else
                {
                    t.position = targetPos;
                }
            }
        }

        // Кэшируем базовые позиции; платформа, стоящая там, где её оставило движение, сохраняет
        // прежнюю базу (иначе смещение стало бы новой базой и ряд уползал бы при каждом Init)
        Vector3[] oldBasePositions = basePositions;
        Vector3[] oldLastPositions = lastPositions;
        basePositions = new Vector3[platforms.Count];
        lastPositions = new Vector3[platforms.Count];
        for (int i = 0; i < platforms.Count; i++)
        {
            Transform t = platforms[i];
            if (t == null)
            {
                basePositions[i] = Vector3.zero;
            }
            else
            {
                lastPositions[i] = useLocalSpace ? t.localPosition : t.position;
                bool movedOnlyByUs = initialized && i < oldLastPositions.Length && lastPositions[i] == oldLastPositions[i];
                basePositions[i] = movedOnlyByUs ? oldBasePositions[i] : lastPositions[i];
            }
        }

        initialized = true;
    }

    private void Update()
    {
        // На случай, если Init не вызвали вручную
        if (!initialized)
        {
            Init();
        }

        if (!initialized)
            return;

        // Время с запуска (или при редактировании — realtime)
        float t = Application.isPlaying ? Time.time : Time.realtimeSinceStartup;

        // Направление смещения (локальное или мировое в зависимости от настроек)
        Vector3 moveDir = GetMoveDirectionVector();

        for (int i = 0; i < platforms.Count; i++)
        {
            Transform platform = platforms[i];
            if (platform == null) continue;

            // Фаза для конкретной платформы по паттерну ряда
            float phase = t * speed;
            float sign = 1f;

            switch (rowPattern)
            {
                case RowPattern.WaveAlongRow:
                    // Волна: каждая следующая платформа немного сдвинута по фазе
                    phase += (phaseOffsetDegrees * Mathf.Deg2Rad) * i;
                    break;

                case RowPattern.AlternateZigZag:
                    // Соседние платформы движутся "навстречу" друг другу
                    sign = (i % 2 == 0) ? 1f : -1f;
                    break;

                case RowPattern.SamePhase:
                default:
                    // Все платформы синхронно: никаких доп. сдвигов
                    break;
            }

            // Базовое значение для паттерна движения
            float v = 0f;
            float p = phase;

            switch (pattern)
            {
                case PatternType.SineWave:
                {
                    v = Mathf.Sin(p) * amplitude;
                    break;
                }

                case PatternType.Fluctuation:
                {
                    // 2D Perlin движение по (p, i) даёт "живое" независимое покачивание каждой платформы
                    v = (Mathf.PerlinNoise(p, i * 0.37f) - 0.5f) * 2f * amplitude;
                    break;
                }

                case PatternType.ZigZag:
                {
                    v = (Mathf.PingPong(p, 2f) - 1f) * amplitude;
                    break;
                }
            }

            v *= sign;

            // Итоговая позиция
            Vector3 newPos = basePositions[i] + moveDir * v;

            if (useLocalSpace)
            {
                platform.localPosition = newPos;
            }
            else
            {
                platform.position = newPos;
            }
            lastPositions[i] = newPos;
        }
    }

    #endregion

    #region Helpers

    private Vector3 GetRowDirectionVector()
    {
        switch (rowAxis)
        {
            case RowAxis.X: return Vector3.right;
            case RowAxis.Y: return Vector3.up;
            case RowAxis.Z: return Vector3.forward;
            default: return Vector3.forward;
        }
    }

    private Vector3 GetMoveDirectionVector()
    {
        switch (moveAxis)
        {
            case MoveAxis.UpDown:     return Vector3.up;
            case MoveAxis.LeftRight:  return Vector3.right;
            case MoveAxis.ForwardBack:return Vector3.forward;
            default:                  return Vector3.up;
        }
    }

    #endregion
}
