/*
 * Runs a Simon-style memory round. It builds a random sequence from the assigned buttons, plays it
 * back by yielding each button's Flash, then checks the player's presses one by one. State is the
 * shared gate: StartPuzzle leads to ShowingSequence, the playback opens PlayerTurn, and presses
 * lead to Completed then Idle, or to WaitingRetry. The hand raycaster and the interaction zone
 * read State and CanAcceptInput to decide what a click or E does.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class SimonPuzzleManager : MonoBehaviour
{
    [Header("Buttons")]
    [Tooltip("Перетащи сюда ВСЕ SimonButton (9 штук) в любом порядке")]
    [SerializeField] private SimonButton[] buttons;

    [Header("UI / Text")]
    [SerializeField] private TMP_Text statusText;

    [Header("Door")]
    [SerializeField] private DoorController doorController;

    [Header("Hand Raycaster")]
    [SerializeField] private HandRaycaster3D handRaycaster;

    [Header("Timing")]
    [SerializeField] private float showStepDuration      = 0.6f;
    [SerializeField] private float pauseBetweenSteps     = 0.2f;
    [SerializeField] private float delayBeforePlayerTurn = 0.4f;

    [SerializeField] private string idleText      = "Press E to watch and repeat";
    [SerializeField] private string watchText     = "Watch the combination...";
    [SerializeField] private string yourTurnText  = "Your turn: repeat with E / click";
    [SerializeField] private string wrongText     = "Wrong! Press E or click to try again.";
    [SerializeField] private string successText   = "Correct! Door opened.";

    [Header("Sequence Settings")]
    [SerializeField] private int minSequenceLength = 3;
    [SerializeField] private int maxSequenceLength = 5;

    public enum PuzzleState
    {
        Idle,
        ShowingSequence,
        PlayerTurn,
        WaitingRetry,
        Completed
    }

    public PuzzleState State { get; private set; } = PuzzleState.Idle;
    public bool CanAcceptInput => State == PuzzleState.PlayerTurn;

    private readonly List<SimonButton> currentSequence = new List<SimonButton>();
    private int currentInputIndex;

    private void Awake()
    {
        if (handRaycaster != null)
        {
            // Overwrites whatever manager the raycaster had in its own field, so its presses route
            // to this instance.
            handRaycaster.SetManager(this);
        }
    }

    private void Start()
    {
        if (statusText != null)
            statusText.text = idleText;
    }

    /// <summary>
    /// True when at least one slot is non-null; a single assigned button is enough, in which case
    /// every step repeats it.
    /// </summary>
    private bool HasValidButtons()
    {
        if (buttons == null || buttons.Length == 0) return false;

        foreach (var b in buttons)
        {
            if (b != null) return true;
        }
        return false;
    }

    // ------------------------------------------------------------------
    // VISIBLE PUBLIC API (может вызываться снаружи)
    // ------------------------------------------------------------------
    public void StartPuzzle()
    {
        // Ignored while a round is playing back or awaiting input, so re-entering the puzzle keeps
        // the current sequence; from Idle, WaitingRetry or Completed a fresh sequence is built.
        if (State == PuzzleState.ShowingSequence || State == PuzzleState.PlayerTurn)
            return;

        if (!HasValidButtons())
        {
            Debug.LogWarning("SimonPuzzleManager: no valid buttons assigned!");
            return;
        }

        // Cancels a pending success or fail coroutine, for example the 0.8 s success wait, so it
        // cannot later set State to Idle in the middle of a new round.
        StopAllCoroutines();
        GenerateNewSequence();
        StartCoroutine(ShowSequenceRoutine());
    }

    // ------------------------------------------------------------------
    // ИНТЕРНАЯ ЛОГИКА
    // ------------------------------------------------------------------

    private void GenerateNewSequence()
    {
        currentSequence.Clear();

        // Собираем все назначенные (непустые) кнопки
        var pool = new List<SimonButton>();
        foreach (var b in buttons)
        {
            if (b != null) pool.Add(b);
        }

        if (pool.Count == 0)
        {
            Debug.LogWarning("SimonPuzzleManager: button pool is empty!");
            return;
        }

        // The integer Random.Range excludes its maximum, hence the + 1: the defaults 3 and 5 give
        // a length of 3, 4 or 5, and the clamp keeps it within 1 to 100.
        int length = Mathf.Clamp(Random.Range(minSequenceLength, maxSequenceLength + 1), 1, 100);

        // Генерим sequence из случайных кнопок (с повторениями)
        for (int i = 0; i < length; i++)
        {
            var rnd = pool[Random.Range(0, pool.Count)];
            currentSequence.Add(rnd);
        }

        currentInputIndex = 0;
    }

    private IEnumerator ShowSequenceRoutine()
    {
        State = PuzzleState.ShowingSequence;

        if (statusText != null)
            statusText.text = watchText;

        // Все кнопки в idle
        if (buttons != null)
        {
            foreach (var b in buttons)
            {
                if (b != null) b.SetIdle();
            }
        }

        yield return new WaitForSeconds(0.4f);

        for (int i = 0; i < currentSequence.Count; i++)
        {
            var b = currentSequence[i];
            if (b == null) continue;

            // Yielding the IEnumerator runs Flash as a nested step of this coroutine, so the next
            // button waits until the previous one has fully dipped and recovered.
            yield return b.Flash(showStepDuration);
            yield return new WaitForSeconds(pauseBetweenSteps);
        }

        yield return new WaitForSeconds(delayBeforePlayerTurn);

        State = PuzzleState.PlayerTurn;
        currentInputIndex = 0;

        if (statusText != null)
            statusText.text = yourTurnText;
    }

    /// <summary>
    /// Вызывается HandRaycaster после клика/нажатия E по кнопке.
    /// </summary>
    public void RegisterPlayerPress(SimonButton button)
    {
        if (!CanAcceptInput || button == null)
            return;

        if (currentSequence.Count == 0)
            return;

        button.PlayPressed();

        // Верная кнопка
        if (currentSequence[currentInputIndex] == button)
        {
            // Buttons are compared by reference, so a sequence such as A, A, B needs A pressed
            // twice in a row.
            currentInputIndex++;

            // Полная комбинация введена
            if (currentInputIndex >= currentSequence.Count)
            {
                // The coroutine sets Completed before StartCoroutine returns, so no further press
                // registers during its wait.
                StartCoroutine(HandleSuccessRoutine());
            }
        }
        // Ошибка
        else
        {
            // WaitingRetry is set at once in the same way and blocks input until Retry calls
            // StartPuzzle, which builds a new random sequence rather than replaying this one.
            StartCoroutine(HandleFailRoutine());
        }
    }

    private IEnumerator HandleSuccessRoutine()
    {
        State = PuzzleState.Completed;

        if (statusText != null)
            statusText.text = successText;

        if (doorController != null)
        {
            doorController.Open();
        }

        // Маленькая пауза, затем возврат в Idle
        yield return new WaitForSeconds(0.8f);
        // Back in Idle, E or a click no longer reaches Retry; a fresh round starts only when
        // StartPuzzle is called again.
        State = PuzzleState.Idle;

        if (statusText != null)
            statusText.text = idleText;
    }

    private IEnumerator HandleFailRoutine()
    {
        State = PuzzleState.WaitingRetry;

        if (statusText != null)
            statusText.text = wrongText;

        yield return new WaitForSeconds(0.6f);

        if (buttons != null)
        {
            foreach (var b in buttons)
            {
                if (b != null) b.SetIdle();
            }
        }
    }

    // ------------------------------------------------------------------
    // ДОП: Retry при ошибке
    // ------------------------------------------------------------------
    public void Retry()
    {
        if (State != PuzzleState.WaitingRetry) return;
        StartPuzzle();
    }
}
