/*
 * Starts a dialogue when the player interacts with a seat, taking the node from a participant set
 * in the inspector or found on a parent.
 */
using UnityEngine;

public class SeatDialogueInteractable : MonoBehaviour, IInteractable
{
    [Header("Dialogue")]
    public DialogueParticipantSource participant;

    public void Interact(PlayerStateMachine player)
    {
        if (player == null)
            return;

        // A found participant is stored, so the parent lookup only repeats while the field is
        // still empty.
        if (participant == null)
            participant = GetComponentInParent<DialogueParticipantSource>();

        if (participant == null)
            return;

        DialogueNodeSO node = null;

        // Sources are tried in order: first encounter, then seated, then repeat. The first one
        // that returns true starts the dialogue, and if none does, the interaction does nothing.
        if (participant.TryConsumeFirstEncounterNode(out node))
        {
            StartDialogue(player, node);
            return;
        }

        if (participant.TryGetSeatedNode(out node))
        {
            StartDialogue(player, node);
            return;
        }

        if (participant.TryGetRepeatNode(out node))
        {
            StartDialogue(player, node);
            return;
        }
    }

    void StartDialogue(PlayerStateMachine player, DialogueNodeSO node)
    {
        player.PushState(new PlayerDialogueState(
            player,
            null,
            0f,
            node,
            participant,
            false,
            true,
            1f,
            0.05f,
            true
        ));
    }
}
