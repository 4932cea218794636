/*
 * Presents the visitor at a door: a silhouette while the door is closed, a visual-only actor at
 * the grille during inspection, and a visual-only actor at the peek or accepted anchor when the
 * door is ajar or fully open. The chain, the knock and a merchant hand are driven from the same
 * state. BindVisitor and ClearVisitor set up and tear down a visitor. SetDoorState and
 * SetGrilleInspection choose which visual shows, using the shared _state, _visitorData and
 * _grilleInspectionActive fields. AnimateDoorTo only rotates doorPivot and plays a cue; it never
 * changes _state, so callers update the state separately through SetDoorState.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Must live on an active GameObject, because the door animation and the knock loop run as
/// coroutines on this component.
/// </summary>
public class DoorVisualController : MonoBehaviour
{
    /// <summary>
    /// Exactly one of the three chain objects is active, matching the value chosen by
    /// GetDesiredChainState.
    /// </summary>
    public enum ChainVisualState
    {
        FreeHang,
        Taut,
        Removed
    }

    /// <summary>
    /// Selects which local Euler component GetAxisAngle and SetAxisAngle read and write; any other
    /// value falls back to Y.
    /// </summary>
    public enum DoorOpenAxis
    {
        X,
        Y,
        Z
    }

    [Header("Audio")]
    [SerializeField] private SoundCue doorPeekCue;
    [SerializeField] private SoundCue doorOpenCue;
    [SerializeField] private SoundCue doorCloseCue;
    [SerializeField] private SoundCue knockCue;

    [Header("Door parts")]
    public Transform doorPivot;
    public Transform knockLayer;

    [Header("Visitor anchors")]
    public Transform silhouetteAnchor;
    public Transform peekAnchor;
    public Transform acceptedAnchor;
    public Transform grilleInspectionAnchor;

    [Header("Chain objects in scene")]
    public GameObject chainFreeHangObject;
    public GameObject chainTautObject;
    public GameObject chainRemovedObject;

    [Header("Door rotation")]
    public DoorOpenAxis openAxis = DoorOpenAxis.Y;
    /// <summary>
    /// Only the sign is used, and 0 counts as +1. For example, -1 with a target of 75 drives the
    /// pivot to -75 degrees.
    /// </summary>
    public int openDirection = 1;
    [Header("Door angles")]
    public float closedAngle = 0f;
    /// <summary>
    /// Angles are in degrees. PlayDoorMovementCue compares targets against the absolute values of
    /// peekAngle and openAngle.
    /// </summary>
    public float peekAngle = 15f;
    public float openAngle = 75f;
    public float doorAnimDuration = 0.25f;
    /// <summary>
    /// Maps normalized time 0..1 to lerp progress; a null curve gives linear motion.
    /// </summary>
    public AnimationCurve doorEase = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("Knock")]
    public Vector2 knockIntervalRange = new Vector2(2.5f, 4.5f);
    public float knockDuration = 0.11f;
    /// <summary>
    /// Peak offset along the target's right axis. The same wave times 80 gives the tilt in degrees,
    /// so 0.006 peaks at 0.48 degrees.
    /// </summary>
    public float knockStrength = 0.006f;

    [Header("Merchant hand anchors")]
    public Transform merchantHandVisibleAnchor;
    public Transform merchantHandHiddenAnchor;
    /// <summary>
    /// Created only for merchants or card vendors whose visitor data has a handPrefab; it is
    /// destroyed with the visitor.
    /// </summary>
    private MerchantHand _merchantHandInstance;
    public MerchantHand CurrentMerchantHand => _merchantHandInstance;

    public Transform MerchantHandVisibleAnchor => merchantHandVisibleAnchor;
    public Transform MerchantHandHiddenAnchor => merchantHandHiddenAnchor;

    private VisitorData _visitorData;
    private GameObject _silhouetteInstance;
    /// <summary>
    /// Actor shown at the peek or accepted anchor. DetachAcceptedActor hands it off by dropping
    /// this reference without destroying it.
    /// </summary>
    private VisitorActor _previewActor;
    /// <summary>
    /// Stored as a GameObject, unlike _previewActor. GetCurrentDialogueParticipant checks it first.
    /// </summary>
    private GameObject _grilleActorInstance;

    private DoorController.State _state = DoorController.State.Closed;
    private bool _grilleInspectionActive;
    private Coroutine _doorAnimCoroutine;
    private Coroutine _knockLoopCoroutine;
    /// <summary>
    /// Rest pose of the knock target, captured once in Awake and restored by ResetKnockOffset.
    /// </summary>
    private Vector3 _knockBaseLocalPos;
    private Quaternion _knockBaseLocalRot;
    private Vector3 _knockBaseLocalScale;
    /// <summary>
    /// Starts as -1, which matches no real state, so the first RefreshChainVisual always sets the
    /// chain objects.
    /// </summary>
    private ChainVisualState _currentChainState = (ChainVisualState)(-1);
    /// <summary>
    /// While true, the chain hangs or goes taut depending on the door state; when false, it shows
    /// as removed.
    /// </summary>
    private bool _chainLocked = true;
    
    public DoorController.State CurrentState => _state;

    /// <summary>
    /// Captures the knock rest pose before any knock can move it, then syncs the chain objects for
    /// the default Closed, locked state, which is FreeHang.
    /// </summary>
    private void Awake()
    {
        if (knockLayer != null)
        {
            _knockBaseLocalPos = knockLayer.localPosition;
            _knockBaseLocalRot = knockLayer.localRotation;
            _knockBaseLocalScale = knockLayer.localScale;
        }
        else if (doorPivot != null)
        {
            _knockBaseLocalPos = doorPivot.localPosition;
            _knockBaseLocalRot = doorPivot.localRotation;
            _knockBaseLocalScale = doorPivot.localScale;
        }

        RefreshChainVisual();
    }

    /// <summary>
    /// The order matters: the old visitor is cleared, the new data is stored, and then the
    /// silhouette, hand, chain and knock are built from that data.
    /// </summary>
    public void BindVisitor(VisitorData data)
    {
        // Destroys the previous silhouette, actors and hand and stops any knock, so nothing from
        // the last visitor survives.
        ClearVisitor(true);
        _visitorData = data;

        // Always builds the closed-door silhouette, whatever _state currently holds.
        RebuildClosedVisual();
        EnsureMerchantHand();
        RefreshMerchantHandVisual();
        RefreshChainVisual();
        // Starts the loop whenever data is present; the loop itself exits at once unless _state is
        // Closed.
        StartKnockLoopIfNeeded();
    }

    /// <summary>
    /// With destroyActor false, the preview actor's GameObject stays in the scene but this
    /// component stops tracking it.
    /// </summary>
    public void ClearVisitor(bool destroyActor = true)
    {
        StopKnockLoop();

        if (_silhouetteInstance != null)
        {
            Destroy(_silhouetteInstance);
            _silhouetteInstance = null;
        }

        if (_previewActor != null)
        {
            if (destroyActor)
            {
                Destroy(_previewActor.gameObject);
            }

            _previewActor = null;
        }

        if (_grilleActorInstance != null)
        {
            Destroy(_grilleActorInstance);
            _grilleActorInstance = null;
        }

        DestroyMerchantHand();

        _visitorData = null;
        _grilleInspectionActive = false;
    }

    /// <summary>
    /// The flag is stored even when the door is not Closed; it takes effect on the next
    /// SetDoorState(Closed).
    /// </summary>
    public void SetGrilleInspection(bool enabled, VisitorData currentData = null, GameObject fallbackActorPrefab = null)
    {
        _grilleInspectionActive = enabled;

        if (currentData != null)
        {
            _visitorData = currentData;
        }

        if (!enabled)
        {
            if (_grilleActorInstance != null)
            {
                Destroy(_grilleActorInstance);
                _grilleActorInstance = null;
            }

            if (_state == DoorController.State.Closed)
            {
                // Reactivates the existing silhouette if one exists, and otherwise rebuilds it.
                ShowClosedVisual(fallbackActorPrefab);
            }

            return;
        }

        if (_state == DoorController.State.Closed)
        {
            ShowGrilleInspectionVisual(fallbackActorPrefab);
        }
    }

    /// <summary>
    /// Plays at the pivot's world position, or at this object when there is no pivot, and does
    /// nothing without a cue or an AudioManager.
    /// </summary>
    private void PlayCueAtDoor(SoundCue cue)
    {
        if (cue == null || AudioManager.Instance == null)
        {
            return;
        }

        Vector3 worldPosition = doorPivot != null ? doorPivot.position : transform.position;
        AudioManager.Instance.PlayCueAtPoint(cue, worldPosition);
    }

    /// <summary>
    /// Compares absolute angles, so it works for either openDirection. With peek 15 and open 75:
    /// 15→0 plays close, 0→75 plays open, 0→15 plays peek, and any other opening target also plays
    /// open.
    /// </summary>
    private void PlayDoorMovementCue(float fromAngle, float toAngle)
    {
        float from = Mathf.Abs(fromAngle);
        float to = Mathf.Abs(toAngle);

        if (to < from)
        {
            PlayCueAtDoor(doorCloseCue);
            return;
        }

        // A tolerance of 0.01 degrees absorbs float error in the target computed by
        // AnimateDoorCoroutine.
        bool isFullyOpen = Mathf.Abs(to - Mathf.Abs(openAngle)) < 0.01f;
        bool isPeek = Mathf.Abs(to - Mathf.Abs(peekAngle)) < 0.01f;

        if (isFullyOpen)
        {
            PlayCueAtDoor(doorOpenCue);
            return;
        }

        if (isPeek)
        {
            PlayCueAtDoor(doorPeekCue);
            return;
        }

        PlayCueAtDoor(doorOpenCue);
    }

    /// <summary>
    /// The caller takes ownership of the returned actor, which may be null. The merchant hand is
    /// left in place. StopKnockLoop restores the knock pose only if a loop was running.
    /// </summary>
    public VisitorActor DetachAcceptedActor()
    {
        StopKnockLoop();

        if (_silhouetteInstance != null)
        {
            Destroy(_silhouetteInstance);
            _silhouetteInstance = null;
        }

        if (_grilleActorInstance != null)
        {
            Destroy(_grilleActorInstance);
            _grilleActorInstance = null;
        }

        VisitorActor actor = _previewActor;
        _previewActor = null;
        _visitorData = null;
        return actor;
    }

    /// <summary>
    /// _state is set first, so the Show methods, the chain and the hand all read the new state.
    /// </summary>
    public void SetDoorState(DoorController.State newState, VisitorData currentData = null, GameObject fallbackActorPrefab = null)
    {
        _state = newState;
        if (currentData != null)
        {
            _visitorData = currentData;
        }

        if (_state == DoorController.State.Closed)
        {
            if (_grilleInspectionActive)
            {
                ShowGrilleInspectionVisual(fallbackActorPrefab);
            }
            else
            {
                ShowClosedVisual(fallbackActorPrefab);
            }

            // Restarts the knock loop on every entry to Closed, replacing any loop already
            // running.
            StartKnockLoopIfNeeded();
        }
        else if (_state == DoorController.State.Ajar)
        {
            ShowPeekVisual(fallbackActorPrefab);
            StopKnockLoop();
        }
        else if (_state == DoorController.State.FullyOpen)
        {
            ShowAcceptedVisual(fallbackActorPrefab);
            StopKnockLoop();
        }
        else
        {
            // For any other state, only the knock stops and the visuals stay as they were.
            StopKnockLoop();
        }

        RefreshChainVisual();
        RefreshMerchantHandVisual();
    }

    /// <summary>
    /// A new call stops the running animation, so the onComplete callback of the interrupted call
    /// never runs. The door then starts from its current angle.
    /// </summary>
    public void AnimateDoorTo(float targetAngle, System.Action onComplete = null)
    {
        if (_doorAnimCoroutine != null)
        {
            StopCoroutine(_doorAnimCoroutine);
        }

        _doorAnimCoroutine = StartCoroutine(AnimateDoorCoroutine(targetAngle, onComplete));
    }

    /// <summary>
    /// The chain visual changes immediately.
    /// </summary>
    public void SetChainLocked(bool locked, bool animate = false)
    {
        _chainLocked = locked;
        RefreshChainVisual();
    }

    /// <summary>
    /// An unlocked chain shows as Removed whatever the door state is.
    /// </summary>
    public ChainVisualState GetDesiredChainState()
    {
        if (!_chainLocked)
        {
            return ChainVisualState.Removed;
        }
        
        // If the door is opening (Ajar) or fully open, chain becomes taut
        if (_state == DoorController.State.Ajar || _state == DoorController.State.FullyOpen)
        {
            return ChainVisualState.Taut;
        }
        
        return ChainVisualState.FreeHang;
    }

    /// <summary>
    /// Without a pivot, onComplete still runs at once, so callers that wait on it are not stuck.
    /// </summary>
    private IEnumerator AnimateDoorCoroutine(float targetAngle, System.Action onComplete)
    {
        if (doorPivot == null)
        {
            onComplete?.Invoke();
            yield break;
        }

        float elapsed = 0f;
        // localEulerAngles returns values from 0 to 360. Normalizing, for example, 345 to -15 lets
        // the lerp toward -75 take the short way instead of sweeping from 345.
        float from = NormalizeAngle(GetAxisAngle(doorPivot.localEulerAngles));
        float to = targetAngle * Mathf.Sign(openDirection == 0 ? 1 : openDirection);

        // The floor of 0.0001 keeps a zero duration from dividing by zero; the loop then finishes
        // in one frame.
        float dur = Mathf.Max(0.0001f, doorAnimDuration);
        PlayDoorMovementCue(from, to);
        while (elapsed < dur)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / dur);
            if (doorEase != null)
            {
                t = doorEase.Evaluate(t);
            }

            float angle = Mathf.Lerp(from, to, t);
            doorPivot.localEulerAngles = SetAxisAngle(doorPivot.localEulerAngles, angle);
            yield return null;
        }

        // Sets the exact target after the loop so the final pose does not depend on the last
        // frame's eased value.
        doorPivot.localEulerAngles = SetAxisAngle(doorPivot.localEulerAngles, to);

        // The handle is cleared before the callback, so an onComplete that calls AnimateDoorTo
        // keeps its new handle.
        _doorAnimCoroutine = null;
        onComplete?.Invoke();
    }

    /// <summary>
    /// Prefers the grille actor over the preview actor and searches inactive children too; it
    /// returns null when neither exists.
    /// </summary>
    public DialogueParticipantSource GetCurrentDialogueParticipant()
    {
        if (_grilleActorInstance != null)
        {
            return _grilleActorInstance.GetComponentInChildren<DialogueParticipantSource>(true);
        }

        if (_previewActor != null)
        {
            return _previewActor.GetComponentInChildren<DialogueParticipantSource>(true);
        }

        return null;
    }

    /// <summary>
    /// Creates the actor if needed and places it at acceptedAnchor. Without that anchor, the actor
    /// keeps its current parent. The silhouette and grille actor are hidden rather than destroyed.
    /// </summary>
    public VisitorActor PromoteToAcceptedActor(GameObject fallbackActorPrefab = null)
    {
        if (_visitorData == null)
        {
            return null;
        }

        EnsurePreviewActor(fallbackActorPrefab);

        if (_previewActor == null)
        {
            return null;
        }

        if (acceptedAnchor != null)
        {
            _previewActor.transform.SetParent(acceptedAnchor, false);
            _previewActor.transform.localPosition = Vector3.zero;
            _previewActor.transform.localRotation = Quaternion.identity;
            _previewActor.transform.localScale = Vector3.one;
        }

        _previewActor.gameObject.SetActive(true);

        if (_silhouetteInstance != null)
        {
            _silhouetteInstance.SetActive(false);
        }

        if (_grilleActorInstance != null)
        {
            _grilleActorInstance.SetActive(false);
        }

        return _previewActor;
    }

    /// <summary>
    /// Destroys both actors and any old silhouette, then creates a fresh silhouette if the visitor
    /// data supplies a prefab.
    /// </summary>
    private void RebuildClosedVisual(GameObject fallbackActorPrefab = null)
    {
        if (_visitorData == null)
        {
            return;
        }

        if (_previewActor != null)
        {
            Destroy(_previewActor.gameObject);
            _previewActor = null;
        }

        if (_grilleActorInstance != null)
        {
            Destroy(_grilleActorInstance);
            _grilleActorInstance = null;
        }

        if (_silhouetteInstance != null)
        {
            Destroy(_silhouetteInstance);
        }

        // A cultist silhouette takes priority when one is set; otherwise the regular silhouette is
        // used.
        GameObject silhouettePrefab = GetPreferredSilhouettePrefab();
        if (silhouettePrefab != null)
        {
            Transform parent = silhouetteAnchor != null ? silhouetteAnchor : transform;
            _silhouetteInstance = Instantiate(silhouettePrefab, parent);
            _silhouetteInstance.transform.localPosition = Vector3.zero;
            _silhouetteInstance.transform.localRotation = Quaternion.identity;
            _silhouetteInstance.transform.localScale = Vector3.one;
            _silhouetteInstance.SetActive(true);
        }
    }

    /// <summary>
    /// Clears both actors and then reuses the existing silhouette if there is one, which avoids a
    /// rebuild on each return to Closed.
    /// </summary>
    private void ShowClosedVisual(GameObject fallbackActorPrefab = null)
    {
        if (_visitorData == null)
        {
            return;
        }

        if (_previewActor != null)
        {
            Destroy(_previewActor.gameObject);
            _previewActor = null;
        }

        if (_grilleActorInstance != null)
        {
            Destroy(_grilleActorInstance);
            _grilleActorInstance = null;
        }

        if (_silhouetteInstance != null)
        {
            _silhouetteInstance.SetActive(true);
            return;
        }

        RebuildClosedVisual(fallbackActorPrefab);
    }

    /// <summary>
    /// The silhouette is only hidden, so a later ShowClosedVisual can reactivate it without
    /// instantiating a new one.
    /// </summary>
    private void ShowGrilleInspectionVisual(GameObject fallbackActorPrefab = null)
    {
        if (_visitorData == null)
        {
            return;
        }

        if (_previewActor != null)
        {
            Destroy(_previewActor.gameObject);
            _previewActor = null;
        }

        if (_silhouetteInstance != null)
        {
            _silhouetteInstance.SetActive(false);
        }

        EnsureGrilleActor(fallbackActorPrefab);

        if (_grilleActorInstance != null)
        {
            Transform parent = grilleInspectionAnchor != null ? grilleInspectionAnchor : transform;
            Transform t = _grilleActorInstance.transform;
            t.SetParent(parent, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            _grilleActorInstance.SetActive(true);
        }
    }

    /// <summary>
    /// Reuses the preview actor if one exists, so the same instance can move on to the accepted
    /// anchor later.
    /// </summary>
    private void ShowPeekVisual(GameObject fallbackActorPrefab = null)
    {
        if (_visitorData == null)
        {
            return;
        }

        // Free hidden silhouette/grille actors so the visible visitor can show clean.
        if (_grilleActorInstance != null)
        {
            Destroy(_grilleActorInstance);
            _grilleActorInstance = null;
        }

        if (_silhouetteInstance != null)
        {
            _silhouetteInstance.SetActive(false);
        }

        EnsurePreviewActor(fallbackActorPrefab);

        if (_previewActor != null)
        {
            Transform parent = peekAnchor != null ? peekAnchor : transform;
            Transform t = _previewActor.transform;
            t.SetParent(parent, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            _previewActor.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Same steps as ShowPeekVisual, except the actor is placed at acceptedAnchor.
    /// </summary>
    private void ShowAcceptedVisual(GameObject fallbackActorPrefab = null)
    {
        if (_visitorData == null)
        {
            return;
        }

        // Free hidden silhouette/grille actors when door fully opens.
        if (_grilleActorInstance != null)
        {
            Destroy(_grilleActorInstance);
            _grilleActorInstance = null;
        }

        if (_silhouetteInstance != null)
        {
            _silhouetteInstance.SetActive(false);
        }

        EnsurePreviewActor(fallbackActorPrefab);
        if (_previewActor != null)
        {
            Transform parent = acceptedAnchor != null ? acceptedAnchor : transform;
            Transform t = _previewActor.transform;
            t.SetParent(parent, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            _previewActor.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Does nothing if an actor already exists or there is no data. The actor is created under the
    /// peek anchor, and callers reparent it afterwards.
    /// </summary>
    private void EnsurePreviewActor(GameObject fallbackActorPrefab = null)
    {
        if (_previewActor != null || _visitorData == null)
        {
            return;
        }

        GameObject actorPrefab = GetPreferredActorPrefab(fallbackActorPrefab);

        if (actorPrefab == null)
        {
            return;
        }

        Transform parent = peekAnchor != null ? peekAnchor : transform;
        GameObject actorObject = Instantiate(actorPrefab, parent);
        actorObject.transform.localPosition = Vector3.zero;
        actorObject.transform.localRotation = Quaternion.identity;
        actorObject.transform.localScale = Vector3.one;
        // A prefab without a VisitorActor gets one added, so Initialize and ConfigureAsVisualOnly
        // always have a component to work on.
        _previewActor = actorObject.GetComponent<VisitorActor>();
        if (_previewActor == null)
        {
            _previewActor = actorObject.AddComponent<VisitorActor>();
        }

        _previewActor.Initialize(_visitorData);
        ConfigureAsVisualOnly(_previewActor);
        actorObject.SetActive(true);
    }

    /// <summary>
    /// Mirrors EnsurePreviewActor but keeps only the GameObject and parents it under the grille
    /// anchor.
    /// </summary>
    private void EnsureGrilleActor(GameObject fallbackActorPrefab = null)
    {
        if (_grilleActorInstance != null || _visitorData == null)
        {
            return;
        }

        GameObject actorPrefab = GetPreferredActorPrefab(fallbackActorPrefab);

        if (actorPrefab == null)
        {
            return;
        }

        Transform parent = grilleInspectionAnchor != null ? grilleInspectionAnchor : transform;
        GameObject actorObject = Instantiate(actorPrefab, parent);
        actorObject.transform.localPosition = Vector3.zero;
        actorObject.transform.localRotation = Quaternion.identity;
        actorObject.transform.localScale = Vector3.one;
        _grilleActorInstance = actorObject;

        VisitorActor actor = actorObject.GetComponent<VisitorActor>();
        if (actor == null)
        {
            actor = actorObject.AddComponent<VisitorActor>();
        }

        actor.Initialize(_visitorData);
        ConfigureAsVisualOnly(actor);
        actorObject.SetActive(true);
    }

    /// <summary>
    /// A kinematic body with collisions off, plus a disabled collider, keeps the displayed actor
    /// from falling or pushing anything.
    /// </summary>
    private void ConfigureAsVisualOnly(VisitorActor actor)
    {
        if (actor == null)
        {
            return;
        }

        if (actor.actorRigidbody != null)
        {
            actor.actorRigidbody.isKinematic = true;
            actor.actorRigidbody.detectCollisions = false;
        }

        if (actor.actorCollider != null)
        {
            actor.actorCollider.enabled = false;
        }
    }

    /// <summary>
    /// Creates the hand only once per visitor, and only for a merchant or card vendor whose data
    /// has a handPrefab; any other case leaves it null.
    /// </summary>
    private void EnsureMerchantHand()
    {
        if (_merchantHandInstance != null)
        {
            return;
        }

        if (_visitorData == null)
        {
            return;
        }

        if (!_visitorData.isMerchant && !_visitorData.isCardVendor)
        {
            return;
        }

        if (_visitorData.handPrefab == null)
        {
            return;
        }

        GameObject handObject = Instantiate(_visitorData.handPrefab);
        _merchantHandInstance = handObject.GetComponent<MerchantHand>();

        // A prefab without MerchantHand is logged and destroyed, so _merchantHandInstance stays
        // null.
        if (_merchantHandInstance == null)
        {
            Debug.LogError("[DoorVisual] handPrefab has no MerchantHand component.");
            Destroy(handObject);
            return;
        }

        // The instance has no parent yet, so RestoreWorldScale sets its local scale to the
        // prefab's scale. Reparenting with worldPositionStays then keeps that world size.
        Vector3 worldScale = _visitorData.handPrefab.transform.lossyScale;
        RestoreWorldScale(handObject.transform, worldScale);
        handObject.transform.SetParent(transform, true);
        PositionHandAtAnchor(merchantHandHiddenAnchor != null ? merchantHandHiddenAnchor : merchantHandVisibleAnchor);

        // Starts hidden and not receiving; RefreshMerchantHandVisual decides when to show it.
        _merchantHandInstance.ShowHand(false);
        _merchantHandInstance.SetReceiveEnabled(false);
        _merchantHandInstance.SetHoldingVisual(false);
    }

    private void DestroyMerchantHand()
    {
        if (_merchantHandInstance != null)
        {
            Destroy(_merchantHandInstance.gameObject);
            _merchantHandInstance = null;
        }
    }

    /// <summary>
    /// Shows the hand only for a merchant or card vendor while the door is Ajar; otherwise the hand
    /// is hidden and moved to the hidden anchor. Receiving is disabled in every branch.
    /// </summary>
    private void RefreshMerchantHandVisual()
    {
        if (_merchantHandInstance == null)
        {
            return;
        }

        if (_visitorData == null)
        {
            _merchantHandInstance.ShowHand(false);
            _merchantHandInstance.SetReceiveEnabled(false);
            return;
        }

        bool isDealer = _visitorData.isMerchant || _visitorData.isCardVendor;
        bool isAjar = _state == DoorController.State.Ajar;

        bool shouldShow = isDealer && isAjar;

        if (!shouldShow)
        {
            _merchantHandInstance.ShowHand(false);
            _merchantHandInstance.SetReceiveEnabled(false);
            if (merchantHandHiddenAnchor != null)
            {
                PositionHandAtAnchor(merchantHandHiddenAnchor);
            }
            return;
        }

        if (merchantHandVisibleAnchor != null)
        {
            PositionHandAtAnchor(merchantHandVisibleAnchor);
        }

        _merchantHandInstance.ShowHand(true);
        // The holding visual follows whether the hand currently has a HeldCard.
        _merchantHandInstance.SetHoldingVisual(_merchantHandInstance.HeldCard != null);
        _merchantHandInstance.SetReceiveEnabled(false);
    }

    /// <summary>
    /// Captures the world scale before reparenting and restores it after, so moving between anchors
    /// never changes the hand's size.
    /// </summary>
    private void PositionHandAtAnchor(Transform anchor)
    {
        if (_merchantHandInstance == null || anchor == null)
        {
            return;
        }

        Transform handTransform = _merchantHandInstance.transform;
        Vector3 desiredWorldScale = handTransform.lossyScale;

        handTransform.SetParent(transform, true);
        handTransform.position = anchor.position;
        handTransform.rotation = anchor.rotation;

        RestoreWorldScale(handTransform, desiredWorldScale);
    }

    /// <summary>
    /// Divides each axis of the wanted world scale by the parent's world scale. For example, a
    /// wanted 1 under a parent of 2 gives a local scale of 0.5. A zero parent axis keeps the wanted
    /// value rather than dividing by zero.
    /// </summary>
    private void RestoreWorldScale(Transform target, Vector3 desiredWorldScale)
    {
        if (target == null)
        {
            return;
        }

        Transform parent = target.parent;
        if (parent == null)
        {
            target.localScale = desiredWorldScale;
            return;
        }

        Vector3 parentScale = parent.lossyScale;

        target.localScale = new Vector3(
            parentScale.x != 0f ? desiredWorldScale.x / parentScale.x : desiredWorldScale.x,
            parentScale.y != 0f ? desiredWorldScale.y / parentScale.y : desiredWorldScale.y,
            parentScale.z != 0f ? desiredWorldScale.z / parentScale.z : desiredWorldScale.z
        );
    }

    public MerchantHand GetCurrentMerchantHand()
    {
        return _merchantHandInstance;
    }

    /// <summary>
    /// Replaces any running loop rather than stacking a second one. Without visitor data, an
    /// existing loop is left alone.
    /// </summary>
    private void StartKnockLoopIfNeeded()
    {
        if (_visitorData == null)
        {
            return;
        }

        if (_knockLoopCoroutine != null)
        {
            StopCoroutine(_knockLoopCoroutine);
        }

        _knockLoopCoroutine = StartCoroutine(KnockLoop());
    }

    /// <summary>
    /// The pose is reset only when a loop was running, since without knockLayer it belongs to
    /// doorPivot, which may have been animated open since.
    /// </summary>
    private void StopKnockLoop()
    {
        if (_knockLoopCoroutine != null)
        {
            StopCoroutine(_knockLoopCoroutine);
            _knockLoopCoroutine = null;
            ResetKnockOffset();
        }
    }

    /// <summary>
    /// The conditions are checked again after the wait, because the state or visitor can change
    /// while it waits. On a natural exit the handle is cleared, so StopKnockLoop will not reset the
    /// pose.
    /// </summary>
    private IEnumerator KnockLoop()
    {
        while (_visitorData != null && _state == DoorController.State.Closed)
        {
            float wait = Random.Range(knockIntervalRange.x, knockIntervalRange.y);
            yield return new WaitForSeconds(wait);

            if (_visitorData != null && _state == DoorController.State.Closed)
            {
                yield return KnockOnce();
            }
        }

        _knockLoopCoroutine = null;
    }

    /// <summary>
    /// Same priority as GetPreferredActorPrefab, but with no fallback prefab: it returns null when
    /// neither prefab is set.
    /// </summary>
    private GameObject GetPreferredSilhouettePrefab()
    {
        if (_visitorData == null)
        {
            return null;
        }

        if (VisitorProgressManager.Instance != null &&
            VisitorProgressManager.Instance.IsCultist(_visitorData) &&
            _visitorData.cultistSilhouettePrefab != null)
        {
            return _visitorData.cultistSilhouettePrefab;
        }

        if (_visitorData.silhouettePrefab != null)
        {
            return _visitorData.silhouettePrefab;
        }

        return null;
    }

    /// <summary>
    /// The cue plays even when there is no target to shake. The shake is a sine half-wave from 0 up
    /// to knockStrength and back to 0. With a duration of 0.11, the peak comes at 0.055 seconds.
    /// </summary>
    private IEnumerator KnockOnce()
    {
        PlayCueAtDoor(knockCue);

        Transform target = knockLayer != null ? knockLayer : doorPivot;
        if (target == null)
        {
            yield break;
        }

        // This pose is captured per knock and restored at the end; it is separate from the pose
        // captured in Awake.
        Vector3 basePos = target.localPosition;
        Quaternion baseRot = target.localRotation;
        Vector3 baseScale = target.localScale;

        float t = 0f;
        while (t < knockDuration)
        {
            t += Time.deltaTime;
            float n = Mathf.Clamp01(t / Mathf.Max(0.0001f, knockDuration));
            float wave = Mathf.Sin(n * Mathf.PI) * knockStrength;

            target.localPosition = basePos + (target.right * wave);
            target.localRotation = baseRot * Quaternion.Euler(0f, 0f, wave * 80f);
            target.localScale = baseScale;
            yield return null;
        }

        target.localPosition = basePos;
        target.localRotation = baseRot;
        target.localScale = baseScale;
    }

    /// <summary>
    /// Returns early when the desired state already matches the last one applied, so chain objects
    /// toggled by other code are not corrected until the state changes.
    /// </summary>
    private void RefreshChainVisual()
    {
        ChainVisualState desiredState = GetDesiredChainState();

        if (_currentChainState == desiredState)
        {
            return;
        }

        _currentChainState = desiredState;

        if (chainFreeHangObject != null)
        {
            chainFreeHangObject.SetActive(desiredState == ChainVisualState.FreeHang);
        }

        if (chainTautObject != null)
        {
            chainTautObject.SetActive(desiredState == ChainVisualState.Taut);
        }

        if (chainRemovedObject != null)
        {
            chainRemovedObject.SetActive(desiredState == ChainVisualState.Removed);
        }
    }

    /// <summary>
    /// Restores the pose captured in Awake, not the pose captured at the start of a knock.
    /// </summary>
    private void ResetKnockOffset()
    {
        Transform target = knockLayer != null ? knockLayer : doorPivot;

        if (target != null)
        {
            target.localPosition = _knockBaseLocalPos;
            target.localRotation = _knockBaseLocalRot;
            target.localScale = _knockBaseLocalScale;
        }
    }

    private float GetAxisAngle(Vector3 euler)
    {
        return openAxis switch
        {
            DoorOpenAxis.X => euler.x,
            DoorOpenAxis.Y => euler.y,
            DoorOpenAxis.Z => euler.z,
            _ => euler.y
        };
    }

    private Vector3 SetAxisAngle(Vector3 euler, float angle)
    {
        switch (openAxis)
        {
            case DoorOpenAxis.X: euler.x = angle; break;
            case DoorOpenAxis.Y: euler.y = angle; break;
            case DoorOpenAxis.Z: euler.z = angle; break;
        }

        return euler;
    }

    /// <summary>
    /// Handles only values above 180, which is enough for localEulerAngles in the 0..360 range: 285
    /// becomes -75 and 90 stays 90.
    /// </summary>
    private float NormalizeAngle(float angle)
    {
        if (angle > 180f)
        {
            angle -= 360f;
        }

        return angle;
    }
    
    /// <summary>
    /// Turns inspection on and shows the grille actor without checking the door state.
    /// </summary>
    public void ShowGrilleActorAfterDialogue(GameObject fallbackActorPrefab = null)
    {
        if (_visitorData == null)
        {
            return;
        }

        _grilleInspectionActive = true;
        ShowGrilleInspectionVisual(fallbackActorPrefab);
    }

    /// <summary>
    /// Prefers the cultist actor prefab when the progress manager reports a cultist, then the
    /// visitor's own actor prefab, and finally the prefab passed by the caller.
    /// </summary>
    private GameObject GetPreferredActorPrefab(GameObject fallbackActorPrefab = null)
    {
        if (_visitorData == null)
        {
            return fallbackActorPrefab;
        }

        if (VisitorProgressManager.Instance != null &&
            VisitorProgressManager.Instance.IsCultist(_visitorData) &&
            _visitorData.cultistActorPrefab != null)
        {
            return _visitorData.cultistActorPrefab;
        }

        if (_visitorData.actorPrefab != null)
        {
            return _visitorData.actorPrefab;
        }

        return fallbackActorPrefab;
    }
}
