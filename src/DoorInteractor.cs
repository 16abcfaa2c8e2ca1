/*
 * Opens and closes a door by turning a pivot between two local rotations cached in Awake, when
 * another component calls Interact through IInteractable. Calls that arrive while a swing is still
 * running are ignored.
 */
using System.Collections;
using UnityEngine;

public class DoorInteractor : MonoBehaviour, IInteractable
{
    [Header("Door Setup")]
    public Transform doorPivot;              // pivot для поворота двери
    public Vector3 openEuler = new Vector3(0f, 90f, 0f);
    public float animTime = 0.25f;

    [Header("Options")]
    public bool startOpen = false;
    public bool locked = false;

    private bool isOpen = false;
    private bool isBusy = false;

    private Quaternion closedRot;
    private Quaternion openRot;

    void Awake()
    {
        if (doorPivot == null)
            doorPivot = transform;

        closedRot = doorPivot.localRotation;
        // The open pose is taken relative to the closed pose, so (0,90,0) turns the door 90
        // degrees about its own local Y axis.
        openRot = closedRot * Quaternion.Euler(openEuler);

        isOpen = startOpen;
        doorPivot.localRotation = isOpen ? openRot : closedRot;
    }

    public void Interact(GameObject interactor)
    {
        if (locked || isBusy) return;

        isOpen = !isOpen;
        StopAllCoroutines();
        StartCoroutine(RotateDoor(isOpen ? openRot : closedRot));
    }

    public string GetPrompt()
    {
        if (locked) return "Locked";
        return isOpen ? "Press E to Close" : "Press E to Open";
    }

    private IEnumerator RotateDoor(Quaternion target)
    {
        isBusy = true;
        Quaternion start = doorPivot.localRotation;
        float t = 0f;

        while (t < 1f)
        {
            // Progress is scaled by animTime, e.g. 0.25 s at 60 fps adds about 0.067 per frame,
            // and the floor keeps a zero animTime from dividing by zero.
            t += Time.deltaTime / Mathf.Max(0.0001f, animTime);
            doorPivot.localRotation = Quaternion.Slerp(start, target, t);
            yield return null;
        }

        doorPivot.localRotation = target;
        isBusy = false;
    }
}
