/*
 * Forwards entries by Player-tagged colliders to the level controller, calling HitStart or
 * HitFinish according to triggerType. Repeat entries are filtered by the level controller's own
 * started and finished checks.
 */
using UnityEngine;

/// <summary>
/// Attach to a trigger collider used for START / FINISH.
/// </summary>
[RequireComponent(typeof(Collider))]
public class StartFinishTrigger : MonoBehaviour
{
    public enum TriggerType
    {
        Start,
        Finish
    }

    [Header("Type")]
    public TriggerType triggerType = TriggerType.Start;

    private void Reset()
    {
        GetComponent<Collider>().isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("[StartFinishTrigger:" + name + "] OnTriggerEnter with " + other.name);
        // The tag is read from the entering collider itself, so an untagged child collider of the
        // player is ignored.
        if (!other.CompareTag("Player"))
        {
            Debug.Log("[StartFinishTrigger:" + name + "] Ignored, " + other.name + " is not Player tag.");
            return;
        }

        if (LevelProgress.Instance == null)
        {
            Debug.LogWarning("[StartFinishTrigger] No LevelProgress.Instance found in scene!");
            return;
        }

        // Any value other than Start is treated as Finish.
        if (triggerType == TriggerType.Start)
        {
            Debug.Log("[StartFinishTrigger:" + name + "] Calling HitStart()");
            LevelProgress.Instance.HitStart();
        }
        else
        {
            Debug.Log("[StartFinishTrigger:" + name + "] Calling HitFinish()");
            LevelProgress.Instance.HitFinish();
        }
    }
}
