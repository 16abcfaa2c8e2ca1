/*
 * Shakes a Cinemachine FreeLook camera by nudging the tracked-object offset of each rig's
 * composer, reaching everything through reflection and type names. Awake locates the FreeLook,
 * taking the assigned one, one on this object, or one anywhere in the scene. SetupComposers then
 * calls GetRig for indices 0 to 2 and caches each composer, its m_TrackedObjectOffset field and
 * its starting offset. While shaking is on, LateUpdate writes the starting offset plus Perlin
 * noise every frame, and SetShake(false) and OnDisable write the starting offsets back. If a
 * lookup fails, the arrays stay null or keep null slots, and those rigs are left untouched.
 */
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Эффекты камеры для зайцев:
/// - shaking (тряска) камеры через SetShake.
/// - blockAttachPoint: точка перед камерой, куда можно цеплять зайца.
///
/// Работает НЕ напрямую с CinemachineFreeLook,
/// а через его внутренние rig-и (CinemachineComposer.m_TrackedObjectOffset),
/// чтобы не было ошибок компиляции, если пакета Cinemachine нет.
/// </summary>
public class CameraDebuffEffects : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Компонент CinemachineFreeLook (можно оставить пустым — найдём автоматически).")]
    public Component freeLookComponent;

    [Tooltip("Пустышка перед реальной камерой (Main Camera), куда можно цеплять оранжевого зайца.")]
    public Transform blockAttachPoint;

    [Header("Shake Settings")]
    [Tooltip("Сила смещения Tracked Object Offset.")]
    public float shakeAmplitude = 0.5f;

    [Tooltip("Частота изменения смещения.")]
    public float shakeFrequency = 8f;

    // Shake runtime
    bool isShaking = false;
    /// <summary>
    /// Randomised in Awake so separate instances don't shake in step.
    /// </summary>
    float noiseTime = 0f;

    // Внутренние composer-ы и их поля
    Component[] composerComponents;
    /// <summary>
    /// Parallel to composerComponents: index i holds the field and starting offset for rig i.
    /// </summary>
    FieldInfo[] trackedOffsetFields;
    Vector3[] defaultOffsets;

    void Awake()
    {
        if (freeLookComponent == null)
        {
            // Пытаемся найти Cinemachine FreeLook автоматически.
            freeLookComponent = GetComponentByTypeName("CinemachineFreeLook") 
                                ?? FindFreeLookInScene();
        }

        if (freeLookComponent == null)
        {
            Debug.LogWarning("CameraDebuffEffects: CinemachineFreeLook не найден. Назначь его в инспекторе в поле freeLookComponent.");
            return;
        }

        SetupComposers();
        noiseTime = UnityEngine.Random.Range(0f, 1000f);
    }

    Component GetComponentByTypeName(string typeName)
    {
        var list = GetComponents<MonoBehaviour>();
        foreach (var mb in list)
        {
            if (mb == null) continue;
            // Matches the short type name only, so a class with this name in any namespace
            // qualifies.
            if (mb.GetType().Name == typeName) return mb;
        }
        return null;
    }

    Component FindFreeLookInScene()
    {
        // Ищем любой объект на сцене с компонентом CinemachineFreeLook
        var scripts = FindObjectsOfType<MonoBehaviour>();
        // FindObjectsOfType skips inactive objects, and the first match in its returned order
        // wins.
        foreach (var s in scripts)
        {
            if (s == null) continue;
            if (s.GetType().Name == "CinemachineFreeLook") return s;
        }
        return null;
    }

    void SetupComposers()
    {
        Type freeLookType = freeLookComponent.GetType();

        MethodInfo getRigMethod = freeLookType.GetMethod(
            "GetRig",
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        if (getRigMethod == null)
        {
            Debug.LogWarning("CameraDebuffEffects: Не найден метод GetRig у CinemachineFreeLook.");
            return;
        }

        // Sized for rig indices 0 to 2, which are queried below.
        composerComponents = new Component[3];
        trackedOffsetFields = new FieldInfo[3];
        defaultOffsets = new Vector3[3];

        for (int i = 0; i < 3; i++)
        {
            var rigObj = getRigMethod.Invoke(freeLookComponent, new object[] { i }) as Component;
            // The object cast makes this a plain reference check, bypassing Unity's overloaded
            // equality.
            if ((object)rigObj == null) continue;

            // В rig-е ищем компонент с именем CinemachineComposer
            var comps = rigObj.gameObject.GetComponents<Component>();
            foreach (var c in comps)
            {
                if (c == null) continue;
                if (c.GetType().Name != "CinemachineComposer") continue;

                composerComponents[i] = c;

                // Берём поле m_TrackedObjectOffset через рефлексию
                FieldInfo fi = c.GetType().GetField(
                    "m_TrackedObjectOffset",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                // The composer stays recorded, but its field slot remains null, so LateUpdate and
                // the reset skip this rig.
                if (fi == null)
                    break;

                // The offset read here is captured once. Every shake frame and every reset is
                // based on it, so later changes made elsewhere get overwritten.
                trackedOffsetFields[i] = fi;

                // Запоминаем исходный offset
                defaultOffsets[i] = (Vector3)fi.GetValue(c);
                break;
            }
        }
    }

    void LateUpdate()
    {
        if (!isShaking || composerComponents == null || trackedOffsetFields == null || defaultOffsets == null)
            return;

        noiseTime += Time.deltaTime * shakeFrequency;

        for (int i = 0; i < composerComponents.Length; i++)
        {
            var c = composerComponents[i];
            var fieldInfo = trackedOffsetFields[i];

            if (c == null || fieldInfo == null)
                continue;

            // Перлин по двум осям + разный сдвиг для каждого rig-а
            float seed = noiseTime + i * 10f;

            // PerlinNoise returns about 0 to 1, and after recentring and doubling the result spans
            // ±shakeAmplitude, e.g. ±0.5 units by default. The i * 10 seed shift keeps the three
            // rigs from moving identically.
            float nX = (Mathf.PerlinNoise(seed, 0f) - 0.5f) * 2f * shakeAmplitude;
            float nY = (Mathf.PerlinNoise(0f, seed) - 0.5f) * 2f * shakeAmplitude;

            Vector3 baseOffset = defaultOffsets[i];
            // Only X and Y are offset, and Z keeps its starting value.
            Vector3 newOffset = baseOffset + new Vector3(nX, nY, 0f);

            fieldInfo.SetValue(c, newOffset);
        }
    }

    /// <summary>
    /// Включить/выключить shaking для этой камеры.
    /// </summary>
    public void SetShake(bool active)
    {
        isShaking = active;
        if (!active)
        {
            // Restoring the offsets here, not just stopping, keeps the camera from freezing at its
            // last shaken offset.
            ResetOffsetsToDefault();
        }
    }

    void OnDisable()
    {
        // Once disabled, LateUpdate no longer runs, so the offsets are put back here instead of
        // being left shaken.
        ResetOffsetsToDefault();
    }

    void ResetOffsetsToDefault()
    {
        if (composerComponents == null || trackedOffsetFields == null || defaultOffsets == null)
            return;

        for (int i = 0; i < composerComponents.Length; i++)
        {
            var c = composerComponents[i];
            var fieldInfo = trackedOffsetFields[i];
            if (c == null || fieldInfo == null)
                continue;

            fieldInfo.SetValue(c, defaultOffsets[i]);
        }
    }
}
