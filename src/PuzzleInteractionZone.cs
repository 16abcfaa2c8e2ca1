/*
 * Switches the player between normal third-person play and a puzzle view while they stand inside a
 * trigger with a collider tagged Player. The trigger callbacks track presence and the prompt, and
 * Update reads E to enter or leave puzzle mode. SetPuzzleMode is the single place that swaps
 * cameras, player scripts, the hand raycaster object, cursor state and prompt text. Entering also
 * starts the puzzle manager's round, and leaving is refused while that sequence is being shown.
 */
using UnityEngine;
using TMPro;

public class PuzzleInteractionZone : MonoBehaviour
{
    [Header("Cameras")]
    [SerializeField] private Camera thirdPersonCamera;
    [SerializeField] private Camera puzzleCamera;

    [Header("Player")]
    [SerializeField] private MonoBehaviour[] playerControlScripts;

    [Header("Puzzle")]
    [SerializeField] private SimonPuzzleManager puzzleManager;
    [SerializeField] private HandRaycaster3D handRaycaster;

    [Header("UI")]
    [SerializeField] private TMP_Text promptText;
    [SerializeField] private string interactText = "Press E to interact";
    [SerializeField] private string exitText = "Press E to exit";

    private bool playerInside;
    private bool inPuzzleMode;

    private void Start()
    {
        if (promptText != null)
            promptText.text = string.Empty;

        // Forces the out-of-puzzle state on load, so the puzzle camera and hand object start
        // disabled and the cursor locked, whatever the scene setup.
        SetPuzzleMode(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        playerInside = true;

        if (!inPuzzleMode && promptText != null)
            promptText.text = interactText;
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        playerInside = false;

        if (promptText != null)
            promptText.text = string.Empty;

        // Walking out of the trigger drops puzzle mode so the player's camera and controls come
        // back; nothing is called on the puzzle manager, so its state is kept.
        if (inPuzzleMode)
            SetPuzzleMode(false);
    }

    private void Update()
    {
        if (!playerInside)
            return;

        if (Input.GetKeyDown(KeyCode.E))
        {
            if (!inPuzzleMode)
            {
                SetPuzzleMode(true);
                puzzleManager.StartPuzzle();
            }
            else
            {
                // While the manager is flashing the sequence, E is ignored here; in any other
                // state, PlayerTurn included, E leaves puzzle mode.
                if (inPuzzleMode && puzzleManager.State !=
                    SimonPuzzleManager.PuzzleState.ShowingSequence)
                {
                    SetPuzzleMode(false);
                }
            }
        }
    }

    private void SetPuzzleMode(bool active)
    {
        inPuzzleMode = active;

        if (thirdPersonCamera != null)
            thirdPersonCamera.gameObject.SetActive(!active);

        if (puzzleCamera != null)
            puzzleCamera.gameObject.SetActive(active);

        if (playerControlScripts != null)
        {
            foreach (var script in playerControlScripts)
            {
                if (script != null)
                    script.enabled = !active;
            }
        }

        if (handRaycaster != null)
            handRaycaster.gameObject.SetActive(active);

        if (active)
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        if (promptText != null)
        {
            promptText.text = active ? exitText :
                              playerInside ? interactText : string.Empty;
        }
    }
}
