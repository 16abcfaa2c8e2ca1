using UnityEngine;

/// <summary>
/// Attach to a trigger collider that should respawn into circle / safe state.
/// 
/// - Reacts ONLY on the target object (usually the Player root).
/// - By default uses Player's *current* side via CubeSides2DController.
/// - If forcedSideIndex >= 0, it will always respawn that specific side
///   (useful for "blocks my side").
/// </summary>
[RequireComponent(typeof(Collider))]
public class ObstacleRespawnTrigger : MonoBehaviour
{
    [Header("Target")]
    [Tooltip("Optional explicit target object (e.g. Player root). If set, this trigger only reacts when THIS object or its children enter. If null, it falls back to tag 'Player'.")]
    public Transform targetObject;

    [Tooltip("If -1, respawn on player's current side.\nIf >=0, respawn on that specific side index.")]
    public int forcedSideIndex = -1;

    private void Reset()
    {
        // Reset runs when the component is added or reset in the Inspector. A trigger collider is
        // needed for OnTriggerEnter to fire.
        GetComponent<Collider>().isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("[ObstacleRespawnTrigger:" + name + "] OnTriggerEnter with " + other.name);
        if (LevelProgress.Instance == null)
        {
            Debug.LogWarning("[ObstacleRespawnTrigger] No LevelProgress.Instance found in scene!");
            return;
        }

        // Check if this object is the one we care about
        if (!IsTarget(other))
        {
            Debug.Log("[ObstacleRespawnTrigger:" + name + "] Ignored, " + other.name + " is not the target.");
            return;
        }

        int sideIndex = forcedSideIndex;

        // If forcedSideIndex < 0 → use player's current side
        if (sideIndex < 0)
        {
            // This looks only at the entering collider's own object; child colliders rely on the
            // targetObject lookup below.
            var controller = other.GetComponent<CubeSides2DController>();
            if (controller == null && targetObject != null)
            {
                // Fallback: if targetObject is the player root, try to take it from there
                controller = targetObject.GetComponentInParent<CubeSides2DController>();
            }

            if (controller != null)
            {
                sideIndex = controller.currentSideIndex;
            }
            else
            {
                // If we cannot find controller → fallback to default side from LevelProgress
                sideIndex = LevelProgress.Instance.defaultSideIndex;
            }
        }

        LevelProgress.Instance.RespawnToSide(sideIndex);
    }

    private bool IsTarget(Collider other)
    {
        // If targetObject is set → react ONLY to that object and its children
        if (targetObject != null)
        {
            Transform t = other.transform;

            if (t == targetObject)
                return true;

            // IsChildOf also matches descendants at any depth, not only direct children.
            if (t.IsChildOf(targetObject))
                return true;

            return false;
        }

        // Otherwise (no targetObject) → fallback: require tag "Player"
        return other.CompareTag("Player");
    }
}
