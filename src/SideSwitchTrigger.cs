/*
 * On trigger entry, switches a cube controller to targetSideIndex. The controller is the inspector
 * override when one is set, or otherwise the nearest one found on the entering collider or its
 * parents. Entries with no controller are ignored. There is no tag check, so any collider under
 * the controller qualifies, and with the override set any collider at all does. Verbose logging
 * only reports what happened. The gizmo shows box and sphere trigger volumes.
 */
using UnityEngine;

/// <summary>
/// Switches the cube to a specific floor side when it enters the trigger.
/// Safe to test from Inspector with many debug logs.
/// </summary>
[RequireComponent(typeof(Collider))]
public class SideSwitchTrigger : MonoBehaviour
{
    [Header("Debug")]
    [Tooltip("If true, logs detailed info about every trigger event.")]
    public bool verboseLogging = true;

    [Tooltip("Side index (0..N-1) to switch to when player enters.")]
    public int targetSideIndex = 0;

    [Header("Optional explicit player reference")]
    [Tooltip("If set, this trigger will always switch THIS controller's side, ignoring which collider entered.\nIf null, the trigger will try to find CubeSides2DController on the entering collider or its parents.")]
    public CubeSides2DController playerControllerOverride;

    private void Reset()
    {
        // Unity calls Reset when the component is added or reset, which makes the collider a
        // trigger so OnTriggerEnter fires.
        GetComponent<Collider>().isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (verboseLogging)
        {
            Debug.Log(
                "[SideSwitchTrigger:" + name + "] OnTriggerEnter\n" +
                "  - Other: '" + other.name + "'\n" +
                "  - Tag: " + other.tag + "\n" +
                "  - Layer: " + LayerMask.LayerToName(other.gameObject.layer) + " (" + other.gameObject.layer + ")\n" +
                "  - IsTrigger: " + other.isTrigger + "\n" +
                "  - Root: " + other.transform.root.name
            );
        }

        // 1) Try explicit override first
        CubeSides2DController controller = playerControllerOverride;
        if (controller != null && verboseLogging)
        {
            Debug.Log("[SideSwitchTrigger:" + name + "] Using playerControllerOverride: " + controller.gameObject.name);
        }

        // 2) If no override, try to find CubeSides2DController
        if (controller == null)
        {
            // The search includes the collider's own GameObject before walking up through its
            // parents.
            controller = other.GetComponentInParent<CubeSides2DController>();

            if (verboseLogging)
            {
                if (controller != null)
                {
                    Debug.Log("[SideSwitchTrigger:" + name + "] Found CubeSides2DController on '" +
                              controller.gameObject.name + "' via GetComponentInParent.");
                }
                else
                {
                    Debug.Log("[SideSwitchTrigger:" + name + "] No CubeSides2DController found on '" +
                              other.name + "' or its parents.");
                }
            }
        }

        if (controller == null)
        {
            return;
        }

        // Read only so the log can show the change.
        int previous = controller.currentSideIndex;
        int newIndex = targetSideIndex;

        if (verboseLogging)
        {
            Debug.Log(
                "[SideSwitchTrigger:" + name + "] Switching side index\n" +
                "  - Controller: " + controller.gameObject.name + "\n" +
                "  - From: " + previous + "\n" +
                "  - To: " + newIndex
            );
        }

        // Re-entering with the same index still calls SetSide; no comparison with the previous
        // side is made here.
        controller.SetSide(newIndex, true);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!verboseLogging)
            return;

        Debug.Log(
            "[SideSwitchTrigger:" + name + "] OnTriggerExit\n" +
            "  - Other: '" + other.name + "'\n" +
            "  - Tag: " + other.tag + "\n" +
            "  - Root: " + other.transform.root.name
        );
    }

    private void OnDrawGizmos()
    {
        var col = GetComponent<Collider>();
        if (col == null) return;

        Gizmos.color = Color.yellow;
        // The local-to-world matrix lets the collider's local center and size be drawn with the
        // object's position, rotation and scale. Other collider types draw nothing.
        Gizmos.matrix = transform.localToWorldMatrix;

        if (col is BoxCollider box)
        {
            Gizmos.DrawWireCube(box.center, box.size);
        }
        else if (col is SphereCollider sphere)
        {
            Gizmos.DrawWireSphere(sphere.center, sphere.radius);
        }
    }
}
