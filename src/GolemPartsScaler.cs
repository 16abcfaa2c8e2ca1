/*
 * Eases chosen bones toward per-part target scales, so that body parts can be shown or hidden by
 * scaling between a default scale and zero. Callers set targets through SetPartVisible or
 * SetPartTargetScale. LateUpdate then moves each bone's cached current scale a fraction toward its
 * target and writes it back, replacing whatever was written earlier in the frame. Both caches are
 * keyed by Transform, so several entries that name the same bone share one current and one target,
 * and the last matching entry's target wins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GolemPartsScaler : MonoBehaviour
{
    [Serializable]
    public class PartBone
    {
        public SantaPartType part;
        public Transform bone;

        public Vector3 defaultScale = Vector3.one;
    }

    [Header("Bones to Scale (add multiple bones per part)")]
    public List<PartBone> bones = new List<PartBone>();

    [Header("Smoothing")]
    public float scaleLerpSpeed = 10f;
    public bool forceEveryLateUpdate = true;

    // Cached per-bone state so we DON'T recompute defaults forever
    private readonly Dictionary<Transform, Vector3> current = new Dictionary<Transform, Vector3>();
    private readonly Dictionary<Transform, Vector3> target  = new Dictionary<Transform, Vector3>();

    private void Awake()
    {
        InitCaches();
    }

    private void OnEnable()
    {
        // Re-enabling reseeds both caches from the bones' present scales, which discards any
        // target set before the component was disabled.
        InitCaches();
    }

    private void InitCaches()
    {
        current.Clear();
        target.Clear();

        // seed from CURRENT scale (after Animator may already have touched it)
        for (int i = 0; i < bones.Count; i++)
        {
            if (bones[i].bone == null) continue;

            current[bones[i].bone] = bones[i].bone.localScale;
            target[bones[i].bone]  = bones[i].bone.localScale;
        }
    }

    private void LateUpdate()
    {
        // With this off, targets are still recorded but this component never changes any bone.
        if (!forceEveryLateUpdate) return;

        for (int i = 0; i < bones.Count; i++)
        {
            var pb = bones[i];
            if (pb.bone == null) continue;

            // Picks up bones added to the list after the caches were built, starting them at rest
            // on their present scale.
            if (!current.ContainsKey(pb.bone))
            {
                current[pb.bone] = pb.bone.localScale;
                target[pb.bone]  = pb.bone.localScale;
            }

            Vector3 cur = current[pb.bone];
            Vector3 tgt = target[pb.bone];

            // At 60 fps and speed 10, t is about 0.17, so a bone being hidden from scale 1 reads
            // 0.83 after one frame and keeps closing 17% of the remaining gap each frame.
            cur = Vector3.Lerp(cur, tgt, Time.deltaTime * scaleLerpSpeed);
            current[pb.bone] = cur;

            if (pb.bone.localScale != cur)
                pb.bone.localScale = cur;
        }
    }

    public void SetPartVisible(SantaPartType part, bool visible)
    {
        if (!visible)
        {
            SetPartTargetScale(part, Vector3.zero);
            return;
        }

        // Each bone back to its own default scale (a part may have several bones).
        for (int i = 0; i < bones.Count; i++)
        {
            if (bones[i].bone != null && bones[i].part == part)
                target[bones[i].bone] = bones[i].defaultScale;
        }
    }

    public void SetPartTargetScale(SantaPartType part, Vector3 scale)
    {
        for (int i = 0; i < bones.Count; i++)
        {
            var pb = bones[i];
            if (pb.bone == null) continue;
            if (pb.part != part) continue;

            target[pb.bone] = scale;
        }
    }

    /// <summary>
    /// Returns the first entry for the part, even one whose bone is unassigned, or one when the
    /// part has no entry.
    /// </summary>
    public Vector3 GetDefaultScale(SantaPartType part)
    {
        for (int i = 0; i < bones.Count; i++)
        {
            if (bones[i].part == part)
                return bones[i].defaultScale;
        }
        return Vector3.one;
    }

    public void RestoreAll()
    {
        // Covers the four limbs only; a Head entry is neither restored nor hidden here.
        SetPartVisible(SantaPartType.LeftHand,  true);
        SetPartVisible(SantaPartType.RightHand, true);
        SetPartVisible(SantaPartType.LeftLeg,   true);
        SetPartVisible(SantaPartType.RightLeg,  true);
    }

    public void HideAll()
    {
        SetPartVisible(SantaPartType.LeftHand,  false);
        SetPartVisible(SantaPartType.RightHand, false);
        SetPartVisible(SantaPartType.LeftLeg,   false);
        SetPartVisible(SantaPartType.RightLeg,  false);
    }
}
