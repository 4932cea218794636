/*
 * Locks and hides the cursor and switches off the player's movement, drag and interaction
 * behaviours on the state machine object while this state is active. Enter collects the behaviours
 * it finds, records each one's enabled flag and disables it. Exit writes those recorded flags back
 * and clears the arrays, so a second Exit does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerCombatIntroState : PlayerState
{
    /// <summary>
    /// Parallel arrays: disabledPreviousStates[i] holds the enabled flag that disabledComponents[i]
    /// had on Enter.
    /// </summary>
    private MonoBehaviour[] disabledComponents;
    private bool[] disabledPreviousStates;

    public PlayerCombatIntroState(PlayerStateMachine stateMachine) : base(stateMachine) { }

    public override void Enter()
    {
        Debug.Log("[PlayerCombatIntroState] Enter");
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        DisableGameplayComponents();
    }

    public override void Exit()
    {
        Debug.Log("[PlayerCombatIntroState] Exit");
        RestoreGameplayComponents();
    }

    public override void Update() { }

    private void DisableGameplayComponents()
    {
        var list = new List<MonoBehaviour>();

        TryAddComponent<PlayerMotor>(list);
        // Lookups by type-name string return nothing when no component of that name is attached,
        // and the behaviour is then skipped.
        TryAddComponentByName("PlayerMovement", list);
        TryAddComponentByName("DragSystem", list);
        TryAddComponentByName("PlayerInteractor", list);
        TryAddComponentByName("InteractionRaycaster", list);

        disabledComponents = list.ToArray();
        // The state array is sized to the collected list, so index i matches in both arrays; if
        // nothing was found, both are empty and Exit restores nothing.
        disabledPreviousStates = new bool[disabledComponents.Length];
        for (int i = 0; i < disabledComponents.Length; i++)
        {
            // The null check covers behaviours that are destroyed after being collected.
            if (disabledComponents[i] == null) continue;
            disabledPreviousStates[i] = disabledComponents[i].enabled;
            disabledComponents[i].enabled = false;
        }
    }

    private void RestoreGameplayComponents()
    {
        // Covers an Exit with no matching Enter, or a second Exit after the arrays were already
        // cleared.
        if (disabledComponents == null || disabledPreviousStates == null) return;
        for (int i = 0; i < disabledComponents.Length; i++)
        {
            if (disabledComponents[i] == null) continue;
            // A behaviour that was already off on Enter stays off, because its recorded flag is
            // written back rather than true.
            disabledComponents[i].enabled = disabledPreviousStates[i];
        }
        // Clearing the arrays releases the references and makes a repeated restore a no-op.
        disabledComponents = null;
        disabledPreviousStates = null;
    }

    private void TryAddComponent<T>(List<MonoBehaviour> list) where T : MonoBehaviour
    {
        var comp = stateMachine.GetComponent<T>();
        if (comp != null) list.Add(comp);
    }

    private void TryAddComponentByName(string typeName, List<MonoBehaviour> list)
    {
        var comp = stateMachine.GetComponent(typeName) as MonoBehaviour;
        if (comp != null) list.Add(comp);
    }
}
