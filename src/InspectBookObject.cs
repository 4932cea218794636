/*
 * Interacting pushes a new PlayerInspectState onto the player's state stack, built from this
 * object's camera point and transition duration; two helpers toggle an optional recipe UI object.
 */
using UnityEngine;

public class InspectBookObject : MonoBehaviour, IInteractable
{
    public Transform cameraPoint;
    public float transitionDuration = 0.6f;
    public GameObject recipeUI;

    public void Interact(PlayerStateMachine player)
    {
        player.PushState(new PlayerInspectState(player, cameraPoint, transitionDuration));
    }

    private void ShowRecipeUI()
    {
        if (recipeUI)
        {
            recipeUI.SetActive(true);
        }
    }

    private void HideRecipeUI()
    {
        if (recipeUI)
        {
            recipeUI.SetActive(false);
        }
    }
}
