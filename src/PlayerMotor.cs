/*
 * Moves a CharacterController relative to a camera's horizontal facing, applies gravity, and plays
 * footstep sounds on a timer while grounded and moving. Each Move call advances velocity and
 * timers by Time.deltaTime. In order, it builds horizontal velocity, updates vertical velocity,
 * moves the controller, detects a landing and then advances the footstep timer. Stop only resets
 * the step timer.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class PlayerMotor : MonoBehaviour
{
    private CharacterController cc;

    [Header("Movement")]
    public float moveSpeed = 4.5f;
    public float sprintMultiplier = 1.5f;
    public float rotationSmoothTime = 0.12f;

    [Header("Gravity")]
    public float gravity = -9.81f;

    [Header("Footsteps")]
    [SerializeField] private SoundCue footstepCue;

    [SerializeField] private float baseStepInterval = 0.48f;
    [SerializeField] private float minMoveInputForFootsteps = 0.15f;
    [SerializeField] private float minWorldMoveForFootsteps = 0.01f;
    [SerializeField] private float footstepCooldownAfterLanding = 0.08f;

    private float rotationVelocity;
    private float verticalVelocity;

    private float stepTimer;
    private bool wasGroundedLastFrame;
    private float landingSuppressTimer;

    private void Awake()
    {
        cc = GetComponent<CharacterController>();
    }

    public void Move(Vector2 input, Transform cameraTransform)
    {
        Vector3 moveDir = Vector3.zero;

        // Camera forward and right are flattened to the ground plane and normalized, then combined
        // with the input and normalized again. So any input above the dead zone moves at full
        // moveSpeed: input (0.3, 0) still gives 4.5 units per second.
        if (cameraTransform != null && input.sqrMagnitude > 0.001f)
        {
            Vector3 camForward = cameraTransform.forward;
            camForward.y = 0f;
            camForward.Normalize();

            Vector3 camRight = cameraTransform.right;
            camRight.y = 0f;
            camRight.Normalize();

            moveDir = camForward * input.y + camRight * input.x;
            moveDir.Normalize();
        }

        Vector3 horizontal = moveDir * moveSpeed;

        Vector3 velocity = horizontal;

        // While grounded, downward velocity is held at -2 rather than left to keep growing.
        if (cc.isGrounded && verticalVelocity < 0f)
            verticalVelocity = -2f;

        // Example: with gravity -9.81 and deltaTime 0.02, a grounded frame moves at -2 - 0.196 =
        // -2.196 vertically.
        verticalVelocity += gravity * Time.deltaTime;
        velocity.y = verticalVelocity;

        cc.Move(velocity * Time.deltaTime);

        bool isGroundedNow = cc.isGrounded;

        // Landing edge: the first grounded frame after being airborne starts a short window with
        // no footsteps.
        if (!wasGroundedLastFrame && isGroundedNow)
        {
            landingSuppressTimer = footstepCooldownAfterLanding;
        }

        UpdateFootsteps(input, horizontal, isGroundedNow);

        wasGroundedLastFrame = isGroundedNow;
    }

    private void UpdateFootsteps(Vector2 input, Vector3 horizontalVelocity, bool isGroundedNow)
    {
        if (landingSuppressTimer > 0f)
        {
            landingSuppressTimer -= Time.deltaTime;
        }

        // Both thresholds are compared as squared magnitudes, which avoids square roots.
        bool hasMoveInput = input.sqrMagnitude >= (minMoveInputForFootsteps * minMoveInputForFootsteps);
        bool hasWorldMovement = horizontalVelocity.sqrMagnitude >= (minWorldMoveForFootsteps * minWorldMoveForFootsteps);

        if (!isGroundedNow || !hasMoveInput || !hasWorldMovement)
        {
            // Resetting here means the first step after starting to move comes a full interval
            // later.
            stepTimer = 0f;
            return;
        }

        if (landingSuppressTimer > 0f)
        {
            return;
        }

        // Horizontal speed divided by moveSpeed, clamped to 0..1. Because the direction is
        // normalized, this is 1 whenever moving, giving interval 0.48 × 0.75 = 0.36 s with
        // defaults.
        float moveFactor = Mathf.Clamp01(
            horizontalVelocity.magnitude / Mathf.Max(0.01f, moveSpeed)
        );

        float interval = Mathf.Lerp(
            baseStepInterval * 1.15f,
            baseStepInterval * 0.75f,
            moveFactor
        );

        stepTimer += Time.deltaTime;

        if (stepTimer >= interval)
        {
            stepTimer = 0f;
            PlayFootstep();
        }
    }

    private void PlayFootstep()
    {
        if (footstepCue == null || AudioManager.Instance == null)
        {
            return;
        }

        AudioManager.Instance.PlayCueAtPoint(footstepCue, transform.position);
    }

    /// <summary>
    /// Only clears footstep timing; velocities and position are untouched.
    /// </summary>
    public void Stop()
    {
        stepTimer = 0f;
    }
}
