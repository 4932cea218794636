/*
 * Triggers a spider reveal for its room when the player, in exactly the move state, keeps the
 * camera pitched upward and pointed at this zone's collider for holdTime seconds without a break.
 * After each trigger it waits retriggerCooldown seconds before it counts again.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class SpiderCeilingGazeZone : MonoBehaviour
{
    [Header("Gaze")]
    public LayerMask gazeMask = ~0;
    public float gazeDistance = 25f;
    public float holdTime = 1f;
    public float minUpDot = 0.55f;

    [Header("Behavior")]
    public float retriggerCooldown = 2f;

    public SpiderAssistantRoom room;

    private float gazeTimer = 0f;
    private float nextAllowedTriggerTime = 0f;
    private Collider ownCollider;

    private void Awake()
    {
        ownCollider = GetComponent<Collider>();
        // Making it a trigger keeps it from blocking movement; the raycast still hits it because
        // it uses QueryTriggerInteraction.Collide.
        if (ownCollider != null)
            ownCollider.isTrigger = true;
    }

    private void Update()
    {
        var playerState = FindFirstObjectByType<PlayerStateMachine>();
        var currentState = playerState?.CurrentState;

        // The check compares exact types, so any other state, including dialogue or a subclass of
        // PlayerMoveState, resets the timer.
        if (currentState?.GetType() != typeof(PlayerMoveState))
        {
            gazeTimer = 0f;
            return;
        }

        if (Time.time < nextAllowedTriggerTime)
            return;

        Camera cam = Camera.main;
        if (cam == null || ownCollider == null)
            return;

        Vector3 forward = cam.transform.forward;
        // With minUpDot 0.55, the camera must look at least about 33 degrees above horizontal.
        float upDot = Vector3.Dot(forward.normalized, Vector3.up);

        if (upDot < minUpDot)
        {
            gazeTimer = 0f;
            return;
        }

        Ray ray = new Ray(cam.transform.position, forward);

        if (Physics.Raycast(ray, out RaycastHit hit, gazeDistance, gazeMask, QueryTriggerInteraction.Collide))
        {
            // Hits on child colliders of this zone also count.
            bool hitsThisZone = hit.collider == ownCollider || hit.collider.transform.IsChildOf(transform);

            if (hitsThisZone)
            {
                gazeTimer += Time.deltaTime;

                // Example: with holdTime 1 at 60 frames per second, about 60 frames in a row on
                // the zone trigger a reveal.
                if (gazeTimer >= holdTime)
                {
                    gazeTimer = 0f;
                    nextAllowedTriggerTime = Time.time + retriggerCooldown;

                    if (SpiderAssistantManager.Instance != null)
                        SpiderAssistantManager.Instance.RequestReveal(room);
                }

                return;
            }
        }

        // A miss, or a hit on anything else, resets the count, so the gaze has to be unbroken.
        gazeTimer = 0f;
    }
}
