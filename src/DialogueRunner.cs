/*
 * Scene-wide singleton that runs one dialogue at a time. It holds the current node, shows it
 * through a bound UI controller, plays the participant's voice cue on each node, and raises events
 * when the dialogue starts, changes node and ends. A choice index either moves to the linked node
 * or ends the dialogue. The runner's own GameObject stays active throughout, and only a UI on a
 * separate object is switched on and off.
 */
using System;
using UnityEngine;

public class DialogueRunner : MonoBehaviour
{
    public static DialogueRunner Instance { get; private set; }

    [Header("UI")]
    public DialogueUIController ui;

    private DialogueParticipantSource currentSource;

    public DialogueNodeSO CurrentNode { get; private set; }
    public bool IsRunning => CurrentNode != null;

    public event Action<DialogueNodeSO> OnNodeChanged;
    public event Action OnDialogueStarted;
    public event Action OnDialogueEnded;

    private void Awake()
    {
        // A second runner destroys its own GameObject, so the first instance keeps the static
        // reference.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        if (ui == null)
        {
            // The search includes inactive objects so that a UI which is currently hidden is still
            // found, and it runs only when no UI was assigned.
            ui = FindFirstObjectByType<DialogueUIController>(FindObjectsInactive.Include);
        }

        if (ui != null)
        {
            ui.Bind(this);

            // IMPORTANT:
            // DO NOT deactivate the runner itself.
            // Only deactivate the UI object if it is separate.
            if (ui.gameObject != gameObject)
            {
                ui.gameObject.SetActive(false);
            }
        }
    }

    public void StartDialogue(DialogueNodeSO startNode, DialogueParticipantSource source = null)
    {
        if (startNode == null)
            return;

        // The source is stored before the voice call below, which reads the cue from it, and a
        // null source means no voice plays.
        currentSource = source;
        CurrentNode = startNode;

        if (ui != null)
        {
            if (ui.gameObject != gameObject)
            {
                ui.gameObject.SetActive(true);
            }

            ui.ShowNode(CurrentNode);
        }

        TryPlayCurrentNodeVoice();

        // Listeners receive OnDialogueStarted before the first OnNodeChanged.
        OnDialogueStarted?.Invoke();
        OnNodeChanged?.Invoke(CurrentNode);
    }

    public void SelectChoice(int index)
    {
        if (CurrentNode == null)
            return;

        if (index < 0 || index >= CurrentNode.choices.Count)
            return;

        DialogueChoiceData choice = CurrentNode.choices[index];

        if (choice == null)
            return;

        // Out-of-range indices and null entries were ignored above; at this point the dialogue
        // ends instead of moving to another node.
        if (choice.closesDialogue || choice.nextNode == null)
        {
            EndDialogue();
            return;
        }

        CurrentNode = choice.nextNode;

        if (ui != null)
        {
            ui.ShowNode(CurrentNode);
        }

        TryPlayCurrentNodeVoice();
        OnNodeChanged?.Invoke(CurrentNode);
    }

    public void EndDialogue()
    {
        // CurrentNode is cleared first so IsRunning already reads false when the UI, the source
        // and the listeners are notified.
        CurrentNode = null;

        if (ui != null)
        {
            ui.Hide();

            // Same rule here:
            // never deactivate the runner itself.
            if (ui.gameObject != gameObject)
            {
                ui.gameObject.SetActive(false);
            }
        }

        currentSource?.NotifyDialogueEnded();
        currentSource = null;

        OnDialogueEnded?.Invoke();
    }

    private void TryPlayCurrentNodeVoice()
    {
        if (currentSource == null)
            return;

        if (AudioManager.Instance == null)
            return;

        SoundCue cue = currentSource.GetDialogueVoiceCue();
        if (cue == null)
            return;

        AudioManager.Instance.PlayCue(cue);
    }
}
