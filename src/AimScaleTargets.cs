/*
 * Grows the right-hand bone and an optional prop while the controller reports aiming, and eases
 * them back afterwards. Each Transform keeps a private smoothed scale that is lerped toward the
 * aim or normal target and written in LateUpdate, after the parts manager has set its own scales
 * for the frame. While the parts manager reports no right hand, both objects are forced to zero
 * scale instead.
 */
using UnityEngine;

[DefaultExecutionOrder(20000)] // runs AFTER SantaPartsManager (design-only)
public class AimScaleTargets : MonoBehaviour
{
    public SantaController controller;
    public SantaPartsManager parts;

    [Header("Right Hand Bone Scale")]
    public Transform rightHandBone;
    public Vector3 rightHandNormalScale = Vector3.one;
    public Vector3 rightHandAimScale = new Vector3(1.25f, 1.25f, 1.25f);
    public float rightHandSmooth = 12f;

    [Header("Optional Object Scale (weapon/prop)")]
    public Transform aimObject;
    public Vector3 objectNormalScale = Vector3.one;
    public Vector3 objectAimScale = Vector3.one;
    public float objectSmooth = 12f;

    /// <summary>
    /// Smoothed scales carried between frames. They start at the normal scales and are left
    /// untouched while the hand is missing, so easing later resumes from the last value rather than
    /// from zero.
    /// </summary>
    private Vector3 handCurrent;
    private Vector3 objCurrent;

    private void Awake()
    {
        if (controller == null) controller = GetComponent<SantaController>();
        if (parts == null) parts = GetComponent<SantaPartsManager>();

        handCurrent = rightHandNormalScale;
        objCurrent = objectNormalScale;
    }

    private void LateUpdate()
    {
        bool aiming = controller != null && controller.IsAiming;

        // If RightHand is missing, keep it hidden and DO NOT fight SantaPartsManager.
        if (parts != null && !parts.HasPart(SantaPartType.RightHand))
        {
            if (rightHandBone) rightHandBone.localScale = Vector3.zero;
            if (aimObject) aimObject.localScale = Vector3.zero;
            return;
        }

        // Right hand aim-scale (design)
        if (rightHandBone != null)
        {
            Vector3 tgtHand = aiming ? rightHandAimScale : rightHandNormalScale;
            // Each frame covers a fraction of the remaining gap. At 60 fps with smoothing 12, t is
            // about 0.2, so going from 1 to 1.25 gives 1.05 after one frame and then keeps closing
            // in without landing exactly.
            handCurrent = Vector3.Lerp(handCurrent, tgtHand, Time.deltaTime * rightHandSmooth);
            rightHandBone.localScale = handCurrent;
        }

        // Extra object aim-scale (design)
        if (aimObject != null)
        {
            Vector3 tgtObj = aiming ? objectAimScale : objectNormalScale;
            objCurrent = Vector3.Lerp(objCurrent, tgtObj, Time.deltaTime * objectSmooth);
            aimObject.localScale = objCurrent;
        }
    }
}
