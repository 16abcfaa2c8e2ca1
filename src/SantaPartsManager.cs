/*
 * Tracks which body parts have been collected and shows each one by scaling its bones to a stored
 * default scale, or to zero while the part is missing; per-part overrides take priority over both.
 * The collected set starts from the start-missing flags. In edit mode it is rebuilt on every call
 * so prefab and Inspector views match those flags, while in play mode it is built once and only
 * grows through Collect. Scales are reapplied whenever state changes and, in play mode, every
 * LateUpdate, so other writers such as animation cannot undo them. Other scripts read HasPart, the
 * counts and the multipliers, and can listen to the two events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteAlways] // make selection obey scales even when NOT playing
public class SantaPartsManager : MonoBehaviour
{
    [Serializable]
    public class PartBone
    {
        public SantaPartType part;
        public Transform bone;

        [Tooltip("Default scale to restore when collected (can be ANY value, not only 1,1,1).")]
        public Vector3 defaultScale = Vector3.one;

        [Tooltip("Lock this once you set/filled it. Prevents accidental overwrites.")]
        public bool lockDefaultScale = true;
    }

    [Header("Bones/Objects To Scale (you can add multiple entries per part)")]
    public List<PartBone> parts = new List<PartBone>();

    [Header("Start Missing Parts")]
    public bool startMissingHead = true;
    public bool startMissingLeftHand = true;
    public bool startMissingRightHand = true;
    public bool startMissingLeftLeg = true;
    public bool startMissingRightLeg = true;

    [Header("Force Apply")]
    [Tooltip("If ON, we enforce scales every LateUpdate during Play Mode.")]
    public bool forceEveryFrame = true;

    private readonly HashSet<SantaPartType> collected = new HashSet<SantaPartType>();

    /// <summary>
    /// A scale here replaces the collected or missing scale for every bone of that part until it is
    /// cleared.
    /// </summary>
    private readonly Dictionary<SantaPartType, Vector3> overrideScale = new Dictionary<SantaPartType, Vector3>();

    /// <summary>
    /// Guards the play-mode build so that later Awake, OnEnable or OnValidate calls don't reset
    /// parts collected during play.
    /// </summary>
    private bool initializedPlay;

    public bool debugLogs = false;

    public event Action OnPartsChanged;
    public event Action OnAllPartsCollected;

    public bool HasAllParts =>
        HasPart(SantaPartType.Head) &&
        HasPart(SantaPartType.LeftHand) &&
        HasPart(SantaPartType.RightHand) &&
        HasPart(SantaPartType.LeftLeg) &&
        HasPart(SantaPartType.RightLeg);

    private void Awake()
    {
        InitializeIfNeeded();
        ApplyAllScalesImmediate();
    }

    private void OnEnable()
    {
        InitializeIfNeeded();
        ApplyAllScalesImmediate();
    }

    private void OnValidate()
    {
        // This makes the Inspector/selection show the correct state in prefab mode
        InitializeIfNeeded();
        ApplyAllScalesImmediate();
    }

    private void LateUpdate()
    {
        if (!forceEveryFrame) return;
        if (!Application.isPlaying) return; // in edit mode OnValidate/OnEnable covers it
        ApplyAllScalesImmediate();
    }

    private void InitializeIfNeeded()
    {
        // Edit mode: DO NOT wait for Play. Rebuild missing-start state any time.
        if (!Application.isPlaying)
        {
            collected.Clear();
            // A part starts collected when its start-missing flag is off, so with every flag on
            // the set begins empty.
            SetCollected(SantaPartType.Head, !startMissingHead);
            SetCollected(SantaPartType.LeftHand, !startMissingLeftHand);
            SetCollected(SantaPartType.RightHand, !startMissingRightHand);
            SetCollected(SantaPartType.LeftLeg, !startMissingLeftLeg);
            SetCollected(SantaPartType.RightLeg, !startMissingRightLeg);
            return;
        }

        // Play mode: only initialize once (so picking parts during play stays correct)
        if (initializedPlay) return;

        collected.Clear();
        SetCollected(SantaPartType.Head, !startMissingHead);
        SetCollected(SantaPartType.LeftHand, !startMissingLeftHand);
        SetCollected(SantaPartType.RightHand, !startMissingRightHand);
        SetCollected(SantaPartType.LeftLeg, !startMissingLeftLeg);
        SetCollected(SantaPartType.RightLeg, !startMissingRightLeg);

        initializedPlay = true;
    }

    public bool Collect(SantaPartType part)
    {
        InitializeIfNeeded();

        // An already-held part returns false and raises no events. Because the play-mode set never
        // shrinks after setup, OnAllPartsCollected fires at most once there, and never if all
        // parts start collected.
        if (collected.Contains(part))
            return false;

        collected.Add(part);

        if (debugLogs)
            Debug.Log($"[Parts] Collected: {part}", this);

        // Enforce scales right away
        ApplyAllScalesImmediate();

        OnPartsChanged?.Invoke();
        if (HasAllParts)
            OnAllPartsCollected?.Invoke();

        return true;
    }

    public bool HasPart(SantaPartType part) => collected.Contains(part);

    public int LegsCount =>
        (HasPart(SantaPartType.LeftLeg) ? 1 : 0) +
        (HasPart(SantaPartType.RightLeg) ? 1 : 0);

    public int HandsCount =>
        (HasPart(SantaPartType.LeftHand) ? 1 : 0) +
        (HasPart(SantaPartType.RightHand) ? 1 : 0);

    public bool CanRun => LegsCount >= 2;
    public bool CanAimAndShoot => HandsCount >= 1;

    /// <summary>
    /// Scales with the number of legs held: none gives 0.30, one gives 0.65 and both give 1.0.
    /// </summary>
    public float MoveSpeedMultiplier
    {
        get
        {
            int legs = LegsCount;
            if (legs <= 0) return 0.30f;
            if (legs == 1) return 0.65f;
            return 1.0f;
        }
    }

    public float DamageMultiplier
    {
        get
        {
            // With no hands, damage is cancelled to 0; one hand gives 0.60 and both give 1.0.
            int hands = HandsCount;
            if (hands <= 0) return 0f;
            if (hands == 1) return 0.60f;
            return 1.0f;
        }
    }

    public void SetOverrideScale(SantaPartType part, Vector3 scale)
    {
        overrideScale[part] = scale;
        ApplyAllScalesImmediate();
    }

    public void ClearOverrideScale(SantaPartType part)
    {
        // Only reapplies when an override existed, so clearing an unset part changes nothing.
        if (overrideScale.Remove(part))
            ApplyAllScalesImmediate();
    }

    public void ClearAllOverrides()
    {
        overrideScale.Clear();
        ApplyAllScalesImmediate();
    }

    private void ApplyAllScalesImmediate()
    {
        for (int i = 0; i < parts.Count; i++)
        {
            var p = parts[i];
            if (p.bone == null) continue;

            // An override wins over collected state, even for a missing part, and skips the
            // default-or-zero choice below.
            if (overrideScale.TryGetValue(p.part, out var ov))
            {
                if (p.bone.localScale != ov) p.bone.localScale = ov;
                continue;
            }

            // Every entry is handled, so a part with several bones grows or hides all of them
            // together.
            Vector3 want = collected.Contains(p.part) ? p.defaultScale : Vector3.zero;

            // Unity compares Vector3 values approximately, so a scale already within a tiny
            // distance of the wanted one is not rewritten.
            if (p.bone.localScale != want)
                p.bone.localScale = want;
        }
    }

    private void SetCollected(SantaPartType part, bool hasIt)
    {
        if (hasIt) collected.Add(part);
        else collected.Remove(part);
    }
}
