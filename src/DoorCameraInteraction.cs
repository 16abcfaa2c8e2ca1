/*
 * Switches between the player's view and a fixed door camera while the player stands inside this
 * object's trigger zone. Start puts everything into player mode. Update enters door view on the
 * interact key, but only while the trigger callbacks have set playerInZone, and leaves it on the
 * interact or exit key. EnterDoorView and ExitDoorView mirror each other. Both swap the enabled
 * camera, toggle the listed control scripts and the hand cursor object, and change the cursor
 * lock, all keyed off the single inDoorView flag.
 */
using UnityEngine;

public class DoorCameraInteraction : MonoBehaviour
{
    [Header("Cameras")]
    public Camera mainCamera;
    public Camera doorCamera;

    [Header("Hand Cursor")]
    public GameObject handCursorRoot;

    [Header("Input")]
    public KeyCode interactKey = KeyCode.E;
    public KeyCode exitKey = KeyCode.Escape;

    [Header("Player Control Scripts")]
    [Tooltip("Movement/look scripts to disable while in door view.")]
    public MonoBehaviour[] playerControlScripts;

    private bool playerInZone;
    private bool inDoorView;

    void Start()
    {
        if (mainCamera == null && Camera.main != null)
        {
            mainCamera = Camera.main;
        }

        if (mainCamera != null)
            mainCamera.enabled = true;

        if (doorCamera != null)
            doorCamera.enabled = false;

        if (handCursorRoot != null)
            handCursorRoot.SetActive(false);

        foreach (var script in playerControlScripts)
        {
            if (script != null)
                script.enabled = true;
        }

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Update()
    {
        // Because of the if/else, only one branch handles a key press in a given frame, so the
        // interact key cannot enter and then exit door view in the same frame.
        if (!inDoorView)
        {
            if (playerInZone && Input.GetKeyDown(interactKey))
            {
                EnterDoorView();
            }
        }
        else
        {
            if (Input.GetKeyDown(interactKey) || Input.GetKeyDown(exitKey))
            {
                ExitDoorView();
            }
        }
    }

    void EnterDoorView()
    {
        inDoorView = true;

        if (mainCamera != null)
            mainCamera.enabled = false;
        if (doorCamera != null)
            doorCamera.enabled = true;

        foreach (var script in playerControlScripts)
        {
            if (script != null)
                script.enabled = false;
        }

        if (handCursorRoot != null)
            handCursorRoot.SetActive(true);

        // The system cursor is free to move but stays hidden; the hand cursor object is what the
        // player sees.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = false;
    }

    void ExitDoorView()
    {
        inDoorView = false;

        if (mainCamera != null)
            mainCamera.enabled = true;
        if (doorCamera != null)
            doorCamera.enabled = false;

        foreach (var script in playerControlScripts)
        {
            if (script != null)
                script.enabled = true;
        }

        if (handCursorRoot != null)
            handCursorRoot.SetActive(false);

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
            playerInZone = true;
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerInZone = false;
            // Leaving the zone while in door view restores the player camera and controls, so door
            // view cannot continue once the player is outside the trigger.
            if (inDoorView) ExitDoorView();
        }
    }
}
