/*
 * Moves a world-space text to sit over a target each late frame and turns it to share the camera's
 * facing, so it reads flat on screen.
 */
using UnityEngine;

public class RewardFloatingTextBillboard : MonoBehaviour
{
    public Transform followTarget;
    public Camera targetCamera;
    public Vector3 worldOffset = new Vector3(0f, 1.8f, 0f);

    /// <summary>
    /// Last followed position, reused once the target is gone; before any target it stays at the
    /// world origin.
    /// </summary>
    private Vector3 lastWorldPos;

    void LateUpdate()
    {
        if (targetCamera == null)
            targetCamera = Camera.main;

        if (followTarget != null)
        {
            lastWorldPos = followTarget.position + worldOffset;
            transform.position = lastWorldPos;
        }
        else
        {
            // визитёр уже перемещён в коробку / отключён, но текст не должен прыгать обратно
            transform.position = lastWorldPos;
        }

        if (targetCamera != null)
        {
            transform.forward = targetCamera.transform.forward;
        }
    }
}
