using System.Collections;
using UnityEngine;

/// <summary>
/// The main camera. In free roam it follows the player's head and turns with the look input; the
/// player states move it to points (door, dialogue, battle, reward), let it look around there within
/// a limit, and return it to follow. It also plays the combat intro shots and camera shakes.
/// </summary>
public class CameraController : MonoBehaviour
{
    public static CameraController Instance { get; private set; }

    [Header("Follow")]
    [SerializeField] private Transform followTarget;
    [SerializeField] private float lookSensitivity = 0.1f;
    [SerializeField] private float minPitch = -80f;
    [SerializeField] private float maxPitch = 80f;

    private bool following = true;
    private float yaw;
    private float pitch;
    private Vector3 basePosition;
    private Quaternion baseRotation = Quaternion.identity;

    private bool lookAround;
    private float lookLimitDegrees;
    private float lookMultiplier;
    private Vector2 lookOffset;

    private bool lookAroundBeforeDialogue;
    private float lookLimitBeforeDialogue;
    private float lookMultiplierBeforeDialogue;

    private Coroutine transitionRoutine;
    private bool transitioning;

    private float shakeTimeLeft;
    private float shakeDuration;
    private float shakePosAmplitude;
    private float shakeRotAmplitude;

    /// <summary>
    /// True while a move to a point or back to follow is running.
    /// </summary>
    public bool IsTransitioning => transitioning;

    private void Awake()
    {
        Instance = this;
        Vector3 euler = transform.eulerAngles;
        yaw = euler.y;
        pitch = Mathf.DeltaAngle(0f, euler.x);
        basePosition = transform.position;
        baseRotation = transform.rotation;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    private void LateUpdate()
    {
        PlayerInputReader input = PlayerInputReader.Instance;
        Vector2 look = input != null ? input.LookValue : Vector2.zero;

        // Free look only while roaming: following the head, in the move state, with time running.
        if (following && !transitioning)
        {
            PlayerStateMachine player = input != null ? input.GetComponent<PlayerStateMachine>() : null;
            if (player != null && player.CurrentState is PlayerMoveState && Time.timeScale > 0f)
            {
                yaw += look.x * lookSensitivity;
                pitch = Mathf.Clamp(pitch - look.y * lookSensitivity, minPitch, maxPitch);
            }

            if (followTarget != null)
                basePosition = followTarget.position;
            baseRotation = Quaternion.Euler(pitch, yaw, 0f);
        }
        else if (lookAround && !transitioning)
        {
            lookOffset.x = Mathf.Clamp(lookOffset.x + look.x * lookMultiplier, -lookLimitDegrees, lookLimitDegrees);
            lookOffset.y = Mathf.Clamp(lookOffset.y + look.y * lookMultiplier, -lookLimitDegrees, lookLimitDegrees);
        }

        Vector3 position = basePosition;
        Quaternion rotation = baseRotation * Quaternion.Euler(-lookOffset.y, lookOffset.x, 0f);

        if (shakeTimeLeft > 0f)
        {
            shakeTimeLeft -= Time.deltaTime;
            float fade = Mathf.Clamp01(shakeTimeLeft / shakeDuration);
            position += Random.insideUnitSphere * shakePosAmplitude * fade;
            rotation *= Quaternion.Euler(Random.insideUnitSphere * shakeRotAmplitude * fade);
        }

        transform.SetPositionAndRotation(position, rotation);
    }

    /// <summary>
    /// Leaves follow and moves to the point; with allowLook the view may turn around it within the
    /// limit.
    /// </summary>
    public void MoveToPoint(Transform point, float duration, bool allowLook, float lookLimitDegrees, float lookMultiplier)
    {
        if (point == null)
            return;

        following = false;
        lookAround = allowLook;
        this.lookLimitDegrees = lookLimitDegrees;
        this.lookMultiplier = lookMultiplier;
        lookOffset = Vector2.zero;
        StartTransition(point, duration, false);
    }

    public void MoveToBattlePoint(Transform point, float duration)
    {
        MoveToPoint(point, duration, false, 0f, 0f);
    }

    /// <summary>
    /// Moves back to the head and follows it again once there.
    /// </summary>
    public void ReturnToFollow(float duration)
    {
        lookAround = false;
        lookOffset = Vector2.zero;
        StartTransition(followTarget, duration, true);
    }

    /// <summary>
    /// Look around the current view without moving; a zero multiplier or limit freezes it.
    /// </summary>
    public void BeginDialogueLook(float lookMultiplier, float lookLimitDegrees)
    {
        lookAroundBeforeDialogue = lookAround;
        lookLimitBeforeDialogue = this.lookLimitDegrees;
        lookMultiplierBeforeDialogue = this.lookMultiplier;
        lookAround = true;
        this.lookMultiplier = lookMultiplier;
        this.lookLimitDegrees = lookLimitDegrees;
        lookOffset = Vector2.zero;
    }

    /// <summary>
    /// Gives back the look-around that was in force when the dialogue look began.
    /// </summary>
    public void EndDialogueLook()
    {
        lookAround = lookAroundBeforeDialogue;
        lookLimitDegrees = lookLimitBeforeDialogue;
        lookMultiplier = lookMultiplierBeforeDialogue;
        lookOffset = Vector2.zero;
    }

    /// <summary>
    /// An instant cut to the point.
    /// </summary>
    public void SnapToPoint(Transform point)
    {
        if (point == null)
            return;

        StopTransition();
        following = false;
        lookAround = false;
        lookOffset = Vector2.zero;
        basePosition = point.position;
        baseRotation = point.rotation;
        transform.SetPositionAndRotation(basePosition, baseRotation);
    }

    /// <summary>
    /// Travels from one point to another over travelDuration, facing lookAt when given, reporting the
    /// travel progress 0..1, then holds for holdDuration.
    /// </summary>
    public IEnumerator PlayIntroShotRoutine(Transform from, Transform to, Transform lookAt, float travelDuration, float holdDuration, System.Action<float> progress)
    {
        StopTransition();
        following = false;
        lookAround = false;
        lookOffset = Vector2.zero;

        float t = 0f;
        while (true)
        {
            float k = travelDuration > 0f ? Mathf.Clamp01(t / travelDuration) : 1f;
            float eased = Mathf.SmoothStep(0f, 1f, k);
            basePosition = Vector3.Lerp(from.position, to.position, eased);
            if (lookAt != null && (lookAt.position - basePosition).sqrMagnitude > 0.0001f)
                baseRotation = Quaternion.LookRotation(lookAt.position - basePosition, Vector3.up);
            else
                baseRotation = Quaternion.Slerp(from.rotation, to.rotation, eased);

            progress?.Invoke(k);
            if (k >= 1f)
                break;

            yield return null;
            t += Time.deltaTime;
        }

        if (holdDuration > 0f)
            yield return new WaitForSeconds(holdDuration);
    }

    public void PlayShake(float duration, float posAmplitude, float rotAmplitude)
    {
        shakeDuration = Mathf.Max(0.0001f, duration);
        shakeTimeLeft = duration;
        shakePosAmplitude = posAmplitude;
        shakeRotAmplitude = rotAmplitude;
    }

    private void StartTransition(Transform target, float duration, bool followAtEnd)
    {
        StopTransition();
        transitioning = true;
        transitionRoutine = StartCoroutine(TransitionRoutine(target, duration, followAtEnd));
    }

    private void StopTransition()
    {
        if (transitionRoutine != null)
        {
            StopCoroutine(transitionRoutine);
            transitionRoutine = null;
        }
        transitioning = false;
    }

    private IEnumerator TransitionRoutine(Transform target, float duration, bool followAtEnd)
    {
        following = false;
        Vector3 startPosition = basePosition;
        Quaternion startRotation = baseRotation;

        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            float k = Mathf.SmoothStep(0f, 1f, t / duration);
            basePosition = Vector3.Lerp(startPosition, TargetPosition(target), k);
            baseRotation = Quaternion.Slerp(startRotation, TargetRotation(target, followAtEnd), k);
            yield return null;
        }

        basePosition = TargetPosition(target);
        baseRotation = TargetRotation(target, followAtEnd);
        following = followAtEnd;
        transitioning = false;
        transitionRoutine = null;
    }

    private Vector3 TargetPosition(Transform target)
    {
        return target != null ? target.position : basePosition;
    }

    private Quaternion TargetRotation(Transform target, bool followView)
    {
        if (followView)
            return Quaternion.Euler(pitch, yaw, 0f);
        return target != null ? target.rotation : baseRotation;
    }
}
