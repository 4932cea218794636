/*
 * Forwards mouse hover and clicks to world objects only while the player is in
 * PlayerDoorInteractionState. Each Update, it raycasts from the cursor and takes the
 * IWorldHoverTarget on the hit collider or its parents. It moves the hover flag from the old
 * target to the new one and, on a left press, calls TryClick on the current one. In any other
 * state the hover is cleared.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class DoorWorldRaycaster : MonoBehaviour
{
    [Header("References")]
    public Camera cam;
    public PlayerStateMachine playerStateMachine;

    [Header("Raycast")]
    public LayerMask mask = ~0;
    public float maxDistance = 100f;
    public QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.Collide;

    private IWorldHoverTarget currentHovered;

    private void Awake()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        if (playerStateMachine == null)
        {
            playerStateMachine = FindFirstObjectByType<PlayerStateMachine>();
        }
    }

    private void Update()
    {
        // The camera and state machine are looked up again each frame while missing, so ones that
        // appear later are picked up.
        if (cam == null)
        {
            cam = Camera.main;
        }

        if (playerStateMachine == null)
        {
            playerStateMachine = FindFirstObjectByType<PlayerStateMachine>();
        }

        if (cam == null || Mouse.current == null || playerStateMachine == null)
        {
            return;
        }

        if (!(playerStateMachine.CurrentState is PlayerDoorInteractionState))
        {
            ClearHover();
            return;
        }

        UpdateHover();

        if (Mouse.current.leftButton.wasPressedThisFrame)
        {
            currentHovered?.TryClick();
        }
    }

    private void UpdateHover()
    {
        Ray ray = cam.ScreenPointToRay(Mouse.current.position.ReadValue());

        IWorldHoverTarget target = null;

        if (Physics.Raycast(ray, out RaycastHit hit, maxDistance, mask, triggerInteraction))
        {
            target = hit.collider.GetComponentInParent<IWorldHoverTarget>();
        }

        if (!ReferenceEquals(currentHovered, target))
        {
            if (currentHovered != null)
            {
                currentHovered.SetHovered(false);
            }

            currentHovered = target;

            // Interactability is checked only when the hovered target changes. A target that isn't
            // interactable at that moment stays current without the hover flag.
            if (currentHovered != null && currentHovered.IsInteractable())
            {
                currentHovered.SetHovered(true);
            }
        }
    }

    private void ClearHover()
    {
        if (currentHovered != null)
        {
            currentHovered.SetHovered(false);
            currentHovered = null;
        }
    }
}
