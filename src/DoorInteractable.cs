/*
 * Lets the player interact with a door by finding or creating a door UI and pushing a
 * door-interaction player state. That state gets callbacks to show and hide the UI. The door
 * controller comes from the inspector or, failing that, from the first one found in the scene. A
 * UI object placed in the scene takes precedence over the prefab. A prefab copy is created once
 * and reused on later interactions.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DoorInteractable : MonoBehaviour, IInteractable
{
    [Header("References")]
    public DoorController doorController;

    [Header("UI")]
    [Tooltip("Если хочешь назначить UI вручную в сцене — перетащи сюда объект (world-space Canvas).")]
    public GameObject doorUIInstance;
    [Tooltip("Иначе — префаб world-space Canvas будет инстанцирован")]
    public GameObject doorUIPrefab; 
    public Transform uiParent;

    [Header("Camera")]
    public float cameraTransitionDuration = 0.35f;

    private GameObject uiInstance;
    private DoorUI doorUIComponent;

    void Awake()
    {
        AutoAssign();
    }

    /// <summary>
    /// OnValidate also runs in the editor, so an empty reference is filled in while editing.
    /// </summary>
    void OnValidate()
    {
        AutoAssign();
    }

    void AutoAssign()
    {
        if (doorController == null)
            doorController = FindFirstObjectByType<DoorController>();
    }

    public void Interact(PlayerStateMachine player)
    {
        if (player == null) return;

        if (doorController == null)
        {
            Debug.LogError("[DoorInteractable] No DoorController assigned");
            return;
        }

        // The state pushed below needs this point, so the interaction stops here without it.
        if (doorController.interactionCameraPoint == null)
        {
            Debug.LogError("[DoorInteractable] DoorController.interactionCameraPoint not set");
            return;
        }

        // resolve or instantiate UI: prefer scene instance
        if (doorUIInstance != null)
        {
            // The scene instance is resolved and initialized again on every interaction.
            uiInstance = doorUIInstance;
            doorUIComponent = uiInstance.GetComponentInChildren<DoorUI>(true);
            if (doorUIComponent == null)
            {
                Debug.LogError("[DoorInteractable] doorUIInstance does not contain DoorUI component");
            }
            else
            {
                doorUIComponent.Initialize(doorController);
            }
        }
        else
        {
            // Once a copy exists the prefab is no longer needed, so a cached uiInstance passes
            // this check.
            if (doorUIPrefab == null && uiInstance == null)
            {
                Debug.LogError("[DoorInteractable] doorUIPrefab is not assigned and no scene instance provided");
                return;
            }

            if (uiInstance == null)
            {
                Transform parent = uiParent != null ? uiParent : doorController.transform;
                uiInstance = Instantiate(doorUIPrefab, parent);
                // The copy stays hidden until the opened callback runs.
                uiInstance.SetActive(false);
                doorUIComponent = uiInstance.GetComponentInChildren<DoorUI>(true);
                if (doorUIComponent == null)
                {
                    Debug.LogError("[DoorInteractable] doorUIPrefab does not contain DoorUI component");
                }
                else
                {
                    doorUIComponent.Initialize(doorController);
                }
            }
        }

        // prepare callbacks for opening/closing UI
        System.Action onOpenActions = () =>
        {
            if (uiInstance != null) uiInstance.SetActive(true);
            if (doorUIComponent != null)
            {
                doorUIComponent.Refresh();
                doorUIComponent.ForceShowPending();
            }
        };

        System.Action onReturnActions = () =>
        {
            if (uiInstance != null) uiInstance.SetActive(false);
        };

        // Push door interaction state with callbacks
        player.PushState(
            new PlayerDoorInteractionState(
                player,
                doorController.interactionCameraPoint,
                doorController,
                cameraTransitionDuration,
                opened: onOpenActions,
                closed: onReturnActions
            )
        );
    }
}
