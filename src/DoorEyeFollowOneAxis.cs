/*
 * Slides an object a short way along one local axis toward a target, which defaults to the main
 * camera. Each LateUpdate, it measures the direction to the target in parent space, takes the
 * chosen axis component and scales it by maxOffset around the starting position. It then eases
 * toward that point. Beyond maxTrackDistance it eases back to the start.
 */
using UnityEngine;

public class DoorEyeFollowOneAxis : MonoBehaviour
{
    public enum FollowAxis
    {
        LocalX,
        LocalY,
        LocalZ
    }

    [Header("Target")]
    [SerializeField] private Transform target;

    [Header("Movement")]
    [SerializeField] private FollowAxis axis = FollowAxis.LocalX;
    [SerializeField] private float maxOffset = 0.03f;
    [SerializeField] private float followSpeed = 8f;

    [Header("Distance")]
    [SerializeField] private float maxTrackDistance = 6f;

    [Header("Optional")]
    [SerializeField] private bool invert = false;

    /// <summary>
    /// Rest position captured in Awake; every offset is measured from it.
    /// </summary>
    private Vector3 startLocalPosition;

    private void Awake()
    {
        startLocalPosition = transform.localPosition;

        if (target == null && Camera.main != null)
        {
            target = Camera.main.transform;
        }
    }

    private void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        Vector3 toTarget = target.position - transform.position;
        if (toTarget.magnitude > maxTrackDistance)
        {
            ReturnToCenter();
            return;
        }

        // A target at the object's own position gives a zero direction, which leaves the object
        // centered.
        Vector3 worldDirection = toTarget.normalized;
        // The direction is converted into parent space, because localPosition is expressed in that
        // space; at the scene root that space is the world.
        Vector3 localDirection = transform.parent != null
            ? transform.parent.InverseTransformDirection(worldDirection)
            : worldDirection;

        float axisValue = 0f;

        switch (axis)
        {
            case FollowAxis.LocalX:
                axisValue = localDirection.x;
                break;
            case FollowAxis.LocalY:
                axisValue = localDirection.y;
                break;
            case FollowAxis.LocalZ:
                axisValue = localDirection.z;
                break;
        }

        if (invert)
        {
            axisValue *= -1f;
        }

        // Example: with the target 45 degrees off the axis, the component is about 0.707, so the
        // default 0.03 offset becomes about 0.021.
        axisValue = Mathf.Clamp(axisValue, -1f, 1f);

        Vector3 targetLocalPosition = startLocalPosition;

        switch (axis)
        {
            case FollowAxis.LocalX:
                targetLocalPosition.x += axisValue * maxOffset;
                break;
            case FollowAxis.LocalY:
                targetLocalPosition.y += axisValue * maxOffset;
                break;
            case FollowAxis.LocalZ:
                targetLocalPosition.z += axisValue * maxOffset;
                break;
        }

        // A factor of followSpeed × deltaTime closes about 13 percent of the gap per frame at 60
        // fps with speed 8. Lerp clamps the factor, so a very long frame snaps straight to the
        // target.
        transform.localPosition = Vector3.Lerp(
            transform.localPosition,
            targetLocalPosition,
            followSpeed * Time.deltaTime
        );
    }

    private void ReturnToCenter()
    {
        transform.localPosition = Vector3.Lerp(
            transform.localPosition,
            startLocalPosition,
            followSpeed * Time.deltaTime
        );
    }
}
