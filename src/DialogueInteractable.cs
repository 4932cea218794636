/*
 * Interaction hook that opens a dialogue with the participant on this object or a parent by
 * pushing a PlayerDialogueState onto the player's state stack. It picks one start node in priority
 * order: first the first-encounter node, which the participant hands out only when the progress
 * manager lets it be consumed, then the repeat node, then the seated node. The camera point,
 * transition time and look-softening values come from this component's fields and are the same for
 * all three cases.
 */
using UnityEngine;

public class DialogueInteractable : MonoBehaviour, IInteractable
{
    [Header("Dialogue")]
    public DialogueParticipantSource participant;
    public float transitionDuration = 0.35f;
    public Transform dialogueCameraPoint;

    [Header("Look softness")]
    public float lookLimitDegrees = 0.5f;
    public float lookMultiplier = 0.0008f;

    public void Interact(PlayerStateMachine player)
    {
        if (player == null)
            return;

        // The participant is looked up in the parents only when none is assigned, and the result
        // is cached in the field so later interactions skip the search.
        if (participant == null)
            participant = GetComponentInParent<DialogueParticipantSource>();

        if (participant == null)
            return;

        if (participant.TryConsumeFirstEncounterNode(out DialogueNodeSO firstNode))
        {
            player.PushState(new PlayerDialogueState(
                player,
                dialogueCameraPoint,
                transitionDuration,
                firstNode,
                participant,
                true,
                true,
                lookLimitDegrees,
                lookMultiplier,
                false
            ));
            return;
        }

        // Reached once the first encounter has been consumed or when it isn't available, so an
        // assigned repeat node always shadows the seated node.
        if (participant.TryGetRepeatNode(out DialogueNodeSO repeatNode))
        {
            player.PushState(new PlayerDialogueState(
                player,
                dialogueCameraPoint,
                transitionDuration,
                repeatNode,
                participant,
                true,
                true,
                lookLimitDegrees,
                lookMultiplier,
                false
            ));
            return;
        }

        // If none of the three nodes is available, the interaction does nothing.
        if (participant.TryGetSeatedNode(out DialogueNodeSO seatedNode))
        {
            player.PushState(new PlayerDialogueState(
                player,
                dialogueCameraPoint,
                transitionDuration,
                seatedNode,
                participant,
                true,
                true,
                lookLimitDegrees,
                lookMultiplier,
                false
            ));
        }
    }
}
