/*
 * Drives hover tooltips and clicks on world objects during combat. Each Update raycasts from the
 * mouse and walks up from the hit collider to the first component implementing
 * IWorldCombatHoverTarget. It sends exit and enter on change and refreshes the tooltip every
 * frame. A left press casts a second ray and looks for IWorldCombatClickable separately from what
 * is hovered. With requireCombatState set, everything waits until CombatManager reports combat and
 * an unlocked world UI reveal; until then the hover stays cleared.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class WorldCombatUIRaycaster : MonoBehaviour
{
    [SerializeField] private Camera cam;
    [SerializeField] private LayerMask raycastMask = ~0;
    [SerializeField] private float maxDistance = 100f;
    [SerializeField] private WorldCombatTooltip tooltip;
    [SerializeField] private bool requireCombatState = true;

    private IWorldCombatHoverTarget currentHover;

    private void Awake()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }
    }

    private void Update()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        if (cam == null || Mouse.current == null)
        {
            return;
        }

        if (requireCombatState && !IsCombatStateActive())
        {
            ClearHover();
            return;
        }

        UpdateHover();

        if (Mouse.current.leftButton.wasPressedThisFrame)
        {
            TryClick();
        }
    }

    private bool IsCombatStateActive()
    {
        var combat = CombatManager.Instance;
        return combat != null && combat.IsInCombat() && combat.IsWorldUIRevealUnlocked();
    }

    private void UpdateHover()
    {
        Ray ray = cam.ScreenPointToRay(Mouse.current.position.ReadValue());

        IWorldCombatHoverTarget newHover = null;

        if (Physics.Raycast(ray, out RaycastHit hit, maxDistance, raycastMask, QueryTriggerInteraction.Collide))
        {
            newHover = FindInterfaceInParents<IWorldCombatHoverTarget>(hit.collider.transform);
        }

        // Comparing interface-typed values checks references, so exit and enter fire only when the
        // target object itself changes.
        if (newHover != currentHover)
        {
            currentHover?.OnHoverExit();
            currentHover = newHover;
            currentHover?.OnHoverEnter();
        }

        if (tooltip == null)
        {
            return;
        }

        if (currentHover != null)
        {
            // Called every frame while hovering, so the title and description are read again each
            // frame.
            tooltip.Show(currentHover.GetTooltipTitle(), currentHover.GetTooltipDescription());

            // A null anchor makes the tooltip follow the cursor instead of a world transform.
            Transform anchor = currentHover.GetTooltipAnchor();
            if (anchor != null)
            {
                tooltip.FollowWorldTarget(anchor);
            }
            else
            {
                tooltip.FollowScreenPoint(Mouse.current.position.ReadValue());
            }
        }
        else
        {
            tooltip.HideImmediate();
        }
    }

    private void TryClick()
    {
        Ray ray = cam.ScreenPointToRay(Mouse.current.position.ReadValue());

        if (!Physics.Raycast(ray, out RaycastHit hit, maxDistance, raycastMask, QueryTriggerInteraction.Collide))
        {
            return;
        }

        IWorldCombatClickable clickable = FindInterfaceInParents<IWorldCombatClickable>(hit.collider.transform);

        if (clickable != null && clickable.CanClick())
        {
            clickable.Click();
        }
    }

    private void ClearHover()
    {
        currentHover?.OnHoverExit();
        currentHover = null;

        if (tooltip != null)
        {
            tooltip.HideImmediate();
        }
    }

    /// <summary>
    /// Scans each transform's MonoBehaviours in GetComponents order and returns the first that is a
    /// T, moving to the parent only when none match. Returns null once the root has been checked
    /// without a match.
    /// </summary>
    private T FindInterfaceInParents<T>(Transform start) where T : class
    {
        Transform current = start;

        while (current != null)
        {
            MonoBehaviour[] behaviours = current.GetComponents<MonoBehaviour>();

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour is T match)
                {
                    return match;
                }
            }

            current = current.parent;
        }

        return null;
    }
}
