using UnityEngine;

/// <summary>
/// The player's Interact in free roam: the IInteractable the main camera looks at within reach (the
/// same ray as the centre prompt) gets Interact with the player's state machine.
/// </summary>
public static class InteractionSystem
{
    public const float InteractDistance = 3f;

    public static bool TryInteract(Transform playerTransform)
    {
        PlayerStateMachine player = playerTransform != null ? playerTransform.GetComponent<PlayerStateMachine>() : null;
        Camera cam = Camera.main;
        if (player == null || cam == null)
            return false;

        Ray ray = new Ray(cam.transform.position, cam.transform.forward);
        if (!Physics.Raycast(ray, out RaycastHit hit, InteractDistance, ~0, QueryTriggerInteraction.Ignore))
            return false;

        IInteractable interactable = hit.collider.GetComponentInParent<IInteractable>();
        if (interactable == null)
            return false;

        Debug.Log("[InteractionSystem] Interact: " + hit.collider.name);
        interactable.Interact(player);
        return true;
    }
}
