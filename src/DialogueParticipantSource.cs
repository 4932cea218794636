/*
 * Per-visitor dialogue source that picks the node a conversation starts from and supplies the
 * voice cue played on each node. It reads visitor data from a VisitorActor in its parents, and it
 * asks VisitorProgressManager whether the visitor is a cultist and whether its first encounter has
 * been used. The first-encounter node is returned only when the manager's TryConsumeFirstEncounter
 * succeeds, and a cultist-specific node takes precedence over the shared one. The repeat and
 * seated nodes are returned on every call. When enabled, it also starts the seated dialogue
 * through DialogueRunner once the actor's state becomes Seated.
 */
using UnityEngine;

public class DialogueParticipantSource : MonoBehaviour
{
    [Header("References")]
    public VisitorActor visitorActor;

    [Header("Dialogue nodes")]
    public DialogueNodeSO firstEncounterNode;
    public DialogueNodeSO repeatEncounterNode;
    public DialogueNodeSO seatedNode;

    [Header("Voice")]
    public SoundCue dialogueVoiceCue;

    [Header("Auto triggers")]
    public bool autoStartSeatedDialogue = false;

    /// <summary>
    /// Only ever set to true, so the automatic seated dialogue is attempted at most once in this
    /// component's lifetime.
    /// </summary>
    private bool seatedDialogueStarted = false;

    private void Awake()
    {
        if (visitorActor == null)
            visitorActor = GetComponentInParent<VisitorActor>();
    }

    private void Update()
    {
        if (!autoStartSeatedDialogue)
            return;

        if (seatedDialogueStarted)
            return;

        if (visitorActor != null && visitorActor.state == VisitorActor.ActorState.Seated)
        {
            StartSeatedDialogue();
            // Set even when StartSeatedDialogue returns false, so a failed start is not retried on
            // later frames.
            seatedDialogueStarted = true;
        }
    }

    /// <summary>
    /// Prefers the actor's BaseData and falls back to data, so cultist status and first-encounter
    /// progress are keyed on the base visitor.
    /// </summary>
    private VisitorData GetBaseVisitorData()
    {
        if (visitorActor == null)
            return null;

        if (visitorActor.BaseData != null)
            return visitorActor.BaseData;

        return visitorActor.data;
    }

    private VisitorData GetEffectiveVisitorData()
    {
        if (visitorActor == null)
            return null;

        return visitorActor.data;
    }

    public SoundCue GetDialogueVoiceCue()
    {
        return dialogueVoiceCue;
    }

    public bool HasSeenFirstEncounter()
    {
        VisitorData data = GetBaseVisitorData();
        if (data == null || VisitorProgressManager.Instance == null)
            return false;

        bool isCultist = VisitorProgressManager.Instance.IsCultist(data);
        return VisitorProgressManager.Instance.HasSeenFirstEncounter(data, isCultist);
    }

    public bool TryConsumeDoorFirstEncounterDialogueNode(out DialogueNodeSO node)
    {
        return TryConsumeFirstEncounterNode(out node);
    }

    public bool TryConsumeFirstEncounterNode(out DialogueNodeSO node)
    {
        node = null;

        VisitorData baseData = GetBaseVisitorData();
        VisitorData effectiveData = GetEffectiveVisitorData();

        if (baseData == null || VisitorProgressManager.Instance == null)
            return false;

        // Cultist status is checked on the base data, while the cultist node is read from the
        // effective data and falls back to the shared firstEncounterNode.
        bool isCultist = VisitorProgressManager.Instance.IsCultist(baseData);

        DialogueNodeSO chosenNode = null;

        if (isCultist)
        {
            if (effectiveData != null && effectiveData.cultistFirstEncounterNode != null)
                chosenNode = effectiveData.cultistFirstEncounterNode;
            else
                chosenNode = firstEncounterNode;
        }
        else
        {
            chosenNode = firstEncounterNode;
        }

        if (chosenNode == null)
            return false;

        // The encounter is consumed only after a node has been found, so a visitor with no node
        // assigned keeps its unused first encounter.
        if (!VisitorProgressManager.Instance.TryConsumeFirstEncounter(baseData, isCultist))
            return false;

        node = chosenNode;
        return true;
    }

    public bool TryGetSeatedNode(out DialogueNodeSO node)
    {
        node = seatedNode;
        return node != null;
    }

    public bool TryGetRepeatNode(out DialogueNodeSO node)
    {
        node = repeatEncounterNode;
        return node != null;
    }

    public bool StartSeatedDialogue()
    {
        if (DialogueRunner.Instance == null)
            return false;

        if (!TryGetSeatedNode(out DialogueNodeSO node) || node == null)
            return false;

        DialogueRunner.Instance.StartDialogue(node, this);
        return true;
    }

    public void NotifyDialogueEnded()
    {
    }
}
