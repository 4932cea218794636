/*
 * Makes an object with a collider act as one of the door's buttons in the world. A click goes to
 * the DoorUI handler that matches the chosen action, and hovering enlarges the visual, nudges it
 * along local Z and shows an outline. An interactable flag set from outside gates both hover and
 * click, and the component must also be enabled with its object active. Hover visuals are always
 * computed from the scale and position captured in Awake, so repeated hovers never compound.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DoorWorldActionButton : MonoBehaviour, IWorldHoverTarget
{
    public enum DoorAction
    {
        MainHandle,
        Peek,
        Candle,
        ToggleChain,
        Open,
        Reject,
        Trap,
        Dagger
    }

    [Header("Action")]
    public DoorAction action;
    /// <summary>
    /// When left empty, this is filled from the nearest DoorUI among the parents, including
    /// inactive ones.
    /// </summary>
    public DoorUI doorUI;

    [Header("Visual")]
    [Tooltip("Основной визуал кнопки. Если null — будет использован transform.")]
    public Transform visualRoot;

    [Tooltip("Объект подсветки/рамки. Обычно это дочерний объект, который активен только на hover.")]
    public GameObject hoverOutlineObject;

    [Header("Hover")]
    public float hoverScaleMultiplier = 1.08f;
    public float hoverMoveZ = -0.005f;

    [Header("State")]
    [SerializeField] private bool interactable = true;

    /// <summary>
    /// Rest pose of visualRoot, recorded once in Awake; hover offsets are applied relative to it.
    /// </summary>
    private Vector3 _baseLocalScale;
    private Vector3 _baseLocalPosition;
    private bool _hovered;

    private void Awake()
    {
        // Must be resolved before the rest pose is read below, which would otherwise dereference
        // null.
        if (visualRoot == null)
            visualRoot = transform;

        _baseLocalScale = visualRoot.localScale;
        _baseLocalPosition = visualRoot.localPosition;

        if (hoverOutlineObject != null)
            hoverOutlineObject.SetActive(false);

        AutoAssign();
        ApplyVisualState();
    }

    /// <summary>
    /// Also runs in the editor, so the DoorUI reference shows up in the inspector without entering
    /// play mode.
    /// </summary>
    private void OnValidate()
    {
        AutoAssign();
    }

    private void AutoAssign()
    {
        if (doorUI == null)
            doorUI = GetComponentInParent<DoorUI>(true);

        if (visualRoot == null)
            visualRoot = transform;
    }

    public void SetInteractable(bool value)
    {
        interactable = value;

        // Clearing the hover flag means that, after re-enabling, the button stays unhovered until
        // the next SetHovered(true).
        if (!interactable)
            _hovered = false;

        ApplyVisualState();
    }

    public bool IsInteractable()
    {
        return interactable && isActiveAndEnabled && gameObject.activeInHierarchy;
    }

    public void SetHovered(bool hovered)
    {
        // A hover request on a non-interactable button is treated as an unhover, so it still
        // resets a highlighted button.
        if (!IsInteractable())
            hovered = false;

        if (_hovered == hovered)
            return;

        _hovered = hovered;
        ApplyVisualState();
    }

    public void TryClick()
    {
        if (!IsInteractable())
            return;

        if (doorUI == null)
        {
            Debug.LogWarning("[DoorWorldActionButton] doorUI is missing on " + name);
            return;
        }

        switch (action)
        {
            case DoorAction.Peek:
                doorUI.World_OnPeek();
                break;

            case DoorAction.Candle:
                doorUI.World_OnCandle();
                break;

            case DoorAction.ToggleChain:
                doorUI.World_OnToggleChain();
                break;

            case DoorAction.Open:
                doorUI.World_OnOpen();
                break;

            case DoorAction.Reject:
                doorUI.World_OnReject();
                break;

            case DoorAction.Trap:
                doorUI.World_OnTrap();
                break;

            case DoorAction.Dagger:
                doorUI.World_OnDagger();
                break;

            case DoorAction.MainHandle:
                doorUI.World_OnMainDoorHandle();
                break;
        }
    }

    private void ApplyVisualState()
    {
        if (visualRoot == null)
            return;

        if (_hovered && IsInteractable())
        {
            // With the defaults, a base scale of (1,1,1) becomes (1.08,1.08,1.08) and a base z of
            // 0 moves to -0.005.
            visualRoot.localScale = _baseLocalScale * hoverScaleMultiplier;
            visualRoot.localPosition = _baseLocalPosition + new Vector3(0f, 0f, hoverMoveZ);

            if (hoverOutlineObject != null)
                hoverOutlineObject.SetActive(true);
        }
        else
        {
            visualRoot.localScale = _baseLocalScale;
            visualRoot.localPosition = _baseLocalPosition;

            if (hoverOutlineObject != null)
                hoverOutlineObject.SetActive(false);
        }
    }
}
