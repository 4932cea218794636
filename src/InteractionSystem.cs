using UnityEngine;

/// <summary>
/// The player's Interact in free roam: the IInteractable the main camera looks at within reach (the
/// same ray as the centre prompt) gets Interact with the player's state machine.
/// </summary>
public static class InteractionSystem
{
    private const float InteractDistance = 3f;

    public static void TryInteract(Transform playerTransform)
    {
        Camera cam = Camera.main;
        if (cam == null)
            return;

        Ray ray = new Ray(cam.transform.position, cam.transform.forward);
        if (!Physics.Raycast(ray, out RaycastHit hit, InteractDistance, ~0, QueryTriggerInteraction.Ignore))
            return;

        IInteractable interactable = hit.collider.GetComponentInParent<IInteractable>();
        if (interactable == null)
            return;

        Debug.Log("[InteractionSystem] Interact: " + hit.collider.name);
        interactable.Interact(playerTransform.GetComponent<PlayerStateMachine>());
    }
}
