/*
 * Sends the spider assistant a single notification the first time the player enters this trigger
 * collider.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class SpiderStartRoomExitTrigger : MonoBehaviour
{
    private bool triggered;

    private void Awake()
    {
        var col = GetComponent<Collider>();
        // Forcing trigger mode makes OnTriggerEnter fire instead of a physical collision.
        if (col != null)
            col.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (triggered)
            return;

        // Searching parents lets a hit on any child collider of the player count.
        var player = other.GetComponentInParent<PlayerStateMachine>();
        if (player == null)
            return;

        // The flag is set before notifying, so later entries are ignored even when no manager
        // exists.
        triggered = true;

        if (SpiderAssistantManager.Instance != null)
            SpiderAssistantManager.Instance.NotifyPlayerLeftStartRoom();
    }
}
