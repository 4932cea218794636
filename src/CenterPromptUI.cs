/*
 * Each frame picks which single center-screen marker to show: a plain dot, an interact prompt, a
 * drag prompt, or none. RefreshPrompt hides everything when a reference is missing, when the
 * player state machine is outside PlayerMoveState, or while any DraggableObject is dragging.
 * Otherwise a camera-forward raycast shows the interact prompt for an IInteractable, the drag
 * prompt for an IDraggable, and the dot when it hits anything else or misses. All changes go
 * through SetVisualState.
 */
using UnityEngine;

public class CenterPromptUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PlayerStateMachine playerStateMachine;
    [SerializeField] private Camera targetCamera;

    [Header("Prompt Objects")]
    [SerializeField] private GameObject defaultDot;
    [SerializeField] private GameObject interactPrompt;
    [SerializeField] private GameObject dragPrompt;

    [Header("Raycast")]
    [SerializeField] private float rayDistance = 3f;
    [SerializeField] private LayerMask rayMask = ~0;
    [SerializeField] private QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.Ignore;

    /// <summary>
    /// Empty references fall back to scene lookups. With no main camera, targetCamera stays null
    /// and the prompt stays hidden. Every marker starts off until the first Update.
    /// </summary>
    private void Awake()
    {
        if (playerStateMachine == null)
            playerStateMachine = FindFirstObjectByType<PlayerStateMachine>();

        if (targetCamera == null && Camera.main != null)
            targetCamera = Camera.main;

        ShowNone();
    }

    private void Update()
    {
        RefreshPrompt();
    }

    private void RefreshPrompt()
    {
        if (playerStateMachine == null || targetCamera == null)
        {
            ShowNone();
            return;
        }

        if (!(playerStateMachine.CurrentState is PlayerMoveState))
        {
            ShowNone();
            return;
        }

        if (IsDraggingSomething())
        {
            ShowNone();
            return;
        }

        Ray ray = new Ray(targetCamera.transform.position, targetCamera.transform.forward);

        RaycastHit hit;
        // By default the ray reaches rayDistance units (3), tests every layer and skips trigger
        // colliders.
        bool didHit = Physics.Raycast(ray, out hit, rayDistance, rayMask, triggerInteraction);

        if (didHit)
        {
            Transform hitTransform = hit.collider.transform;

            // Interactable is tested first, so a hierarchy carrying both interfaces shows the
            // interact prompt.
            IInteractable interactable = FindInterfaceInHierarchy<IInteractable>(hitTransform);
            if (interactable != null)
            {
                ShowInteract();
                return;
            }

            IDraggable draggable = FindInterfaceInHierarchy<IDraggable>(hitTransform);
            if (draggable != null)
            {
                ShowDrag();
                return;
            }
        }

        ShowDotOnly();
    }

    private bool IsDraggingSomething()
    {
        // A single dragging instance is enough to hide the whole prompt.
        DraggableObject[] draggables = FindObjectsByType<DraggableObject>(FindObjectsSortMode.None);

        foreach (DraggableObject draggable in draggables)
        {
            if (draggable != null && draggable.IsDragging)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the nearest T on start or one of its ancestors, or null when there is none.
    /// </summary>
    private T FindInterfaceInHierarchy<T>(Transform start) where T : class
    {
        if (start == null)
            return null;

        // Сначала ищем в самом объекте
        T result = start.GetComponent<T>();
        if (result != null)
            return result;

        // Потом вверх по родителям
        result = start.GetComponentInParent<T>();
        if (result != null)
            return result;

        return null;
    }

    private void ShowDotOnly()
    {
        SetVisualState(true, false, false);
    }

    private void ShowInteract()
    {
        SetVisualState(false, true, false);
    }

    private void ShowDrag()
    {
        SetVisualState(false, false, true);
    }

    private void ShowNone()
    {
        SetVisualState(false, false, false);
    }

    /// <summary>
    /// Toggles only objects whose activeSelf differs from the wanted state, and skips null
    /// references.
    /// </summary>
    private void SetVisualState(bool dot, bool interact, bool drag)
    {
        if (defaultDot != null && defaultDot.activeSelf != dot)
            defaultDot.SetActive(dot);

        if (interactPrompt != null && interactPrompt.activeSelf != interact)
            interactPrompt.SetActive(interact);

        if (dragPrompt != null && dragPrompt.activeSelf != drag)
            dragPrompt.SetActive(drag);
    }
}
