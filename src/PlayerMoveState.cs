/*
 * Default exploration state: it locks the cursor, moves the motor each frame from the input
 * relative to the main camera, and passes interact presses to the interaction system. Both
 * movement and interaction stop while the pause menu is open.
 */
using UnityEngine;

public class PlayerMoveState : PlayerState
{
    PlayerMotor motor;
    CameraController camController;
    PlayerInputReader input;

    public PlayerMoveState(PlayerStateMachine stateMachine) : base(stateMachine)
    {
        // The motor and input are looked up once at construction.
        motor = stateMachine.GetComponent<PlayerMotor>();
        camController = CameraController.Instance;
        input = stateMachine.Input;
    }

    public override void Enter()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // Subscribed on Enter and removed on Exit, so interaction works only while this state is
        // active.
        stateMachine.Input.InteractPressed += TryInteract;
    }
    public override void Exit()
    {
        stateMachine.Input.InteractPressed -= TryInteract;
    }

    public override void Update()
    {
        if (PauseMenuController.Instance != null && PauseMenuController.Instance.IsOpen)
        {
            // The motor is stopped every frame the menu is open, so movement does not carry on
            // under the pause menu.
            motor.Stop();
            return;
        }

        // When there is no main camera, a null transform is passed to the motor.
        Transform cam = Camera.main != null ? Camera.main.transform : null;
        motor.Move(input.MoveValue, cam);
    }

    private void TryInteract()
    {
        if (PauseMenuController.Instance != null && PauseMenuController.Instance.IsOpen)
            return;
        InteractionSystem.TryInteract(stateMachine.transform);
    }
}
