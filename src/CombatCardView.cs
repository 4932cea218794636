/*
 * Drives one card's 3D presentation during combat. ActivateForCombat turns the object into a
 * kinematic, non-draggable card and fills its texts from a CardRuntime. Each frame, Update floats
 * the card around the pose given by SetLayoutPose and dims it when CombatManager says it can't be
 * played. A click plays the card through CombatManager with a push-and-shrink animation, or shakes
 * it if the play is refused. DeactivateAfterCombat restores the collider, rigidbody and draggable
 * settings captured in Awake. The component stays disabled outside combat, and isAnimating keeps
 * the idle pose from fighting the coroutines.
 */
using UnityEngine;
using TMPro;
using System.Collections;

[RequireComponent(typeof(Collider))]
public class CombatCardView : MonoBehaviour
{
    [Header("Data")]
    [SerializeField] private CardRuntime runtime;

    [Header("Texts / Art")]
    public SpriteRenderer artRenderer;
    public TMP_Text titleText;
    public TMP_Text descriptionText;
    public TMP_Text manaText;
    public TMP_Text usesText;

    [Header("Optional animated sub-parts")]
    public Transform manaCrystal;
    public Transform usesCrystal;
    public float manaCrystalSpinZ = 220f;
    public float usesCrystalSpinX = 160f;
    [Header("Sub-part animation")]
    public bool animateCrystalsOnPlay = false;

    [Header("Tint")]
    public Renderer[] tintRenderers;
    [Range(0.15f, 1f)] public float disabledBrightness = 0.45f;

    [Header("Facing fix")]
    public Vector3 rotationFixEuler = new Vector3(0f, 270f, 0f);

    [Header("Idle")]
    public float floatAmplitude = 0.035f;
    public float floatFrequency = 1.8f;
    public float swayAngle = 2.2f;
    public float swayFrequency = 1.3f;

    [Header("Hover")]
    public float hoverForward = 0.14f;
    public float hoverUp = 0.05f;
    public float hoverScaleMultiplier = 1.10f;
    public float hoverTiltX = -6f;
    public float poseLerp = 16f;

    [Header("Play anim")]
    public float playForward = 0.30f;
    public float playUp = 0.08f;
    public float playShrinkMultiplier = 0.82f;
    public float playDuration = 0.14f;
    public float playTwistZ = 10f;
    public float playPitchX = -10f;
    public float rejectShake = 0.04f;

    [Header("Auto Resolve")]
    [SerializeField] private bool autoResolveTextRefs = true;

    /// <summary>
    /// combatModeActive gates Update, clicks, hover and CanPlayNow. isAnimating is set by the
    /// coroutines to pause UpdatePose. seed is a random phase offset so cards in one hand don't bob
    /// in step.
    /// </summary>
    private bool combatModeActive;
    private bool hovered;
    private bool isAnimating;
    private float seed;

    /// <summary>
    /// Set only through SetLayoutPose. The base scale and rotation are taken in ActivateForCombat
    /// and serve both as the pose base and as the reset target in DeactivateAfterCombat.
    /// </summary>
    private Vector3 layoutLocalPosition;
    private Vector3 authoredBaseLocalScale;
    private Quaternion authoredBaseLocalRotation;

    private Quaternion layoutLocalRotation = Quaternion.identity;

    private Quaternion manaCrystalAuthoredRotation;
    private Vector3 manaCrystalAuthoredScale;
    private Quaternion usesCrystalAuthoredRotation;
    private Vector3 usesCrystalAuthoredScale;

    private Collider cachedCollider;
    private Rigidbody cachedRigidbody;
    private DraggableObject cachedDraggableObject;

    /// <summary>
    /// Snapshot taken in Awake, before any combat changes, and written back by
    /// DeactivateAfterCombat.
    /// </summary>
    private bool originalColliderEnabled;
    private bool originalUseGravity;
    private bool originalIsKinematic;
    private bool originalDetectCollisions;
    private RigidbodyInterpolation originalInterpolation;
    private CollisionDetectionMode originalCollisionMode;
    private bool originalDraggableEnabled;

    private Coroutine rejectRoutine;
    private Coroutine playRoutine;

    /// <summary>
    /// Caches components and their physics settings, then disables itself so Update does nothing
    /// until ActivateForCombat turns the component on.
    /// </summary>
    private void Awake()
    {
        cachedCollider = GetComponent<Collider>();
        cachedRigidbody = GetComponent<Rigidbody>();
        cachedDraggableObject = GetComponent<DraggableObject>();

        if (cachedCollider != null)
        {
            originalColliderEnabled = cachedCollider.enabled;
        }

        if (cachedRigidbody != null)
        {
            originalUseGravity = cachedRigidbody.useGravity;
            originalIsKinematic = cachedRigidbody.isKinematic;
            originalDetectCollisions = cachedRigidbody.detectCollisions;
            originalInterpolation = cachedRigidbody.interpolation;
            originalCollisionMode = cachedRigidbody.collisionDetectionMode;
        }

        if (cachedDraggableObject != null)
        {
            originalDraggableEnabled = cachedDraggableObject.enabled;
        }

        if (manaCrystal != null)
        {
            manaCrystalAuthoredRotation = manaCrystal.localRotation;
            manaCrystalAuthoredScale = manaCrystal.localScale;
        }

        if (usesCrystal != null)
        {
            usesCrystalAuthoredRotation = usesCrystal.localRotation;
            usesCrystalAuthoredScale = usesCrystal.localScale;
        }

        if (autoResolveTextRefs)
        {
            ResolveTextReferences();
        }

        seed = Random.Range(0f, 100f);
        combatModeActive = false;
        enabled = false;
    }

    /// <summary>
    /// Fills only fields that are still null, so inspector assignments win. Names must match child
    /// objects exactly.
    /// </summary>
    private void ResolveTextReferences()
    {
        if (titleText == null)
        {
            titleText = FindDirectOrNestedTextByName("Title");
        }

        if (descriptionText == null)
        {
            descriptionText = FindDirectOrNestedTextByName("Description");
        }

        if (manaText == null)
        {
            manaText = FindDirectOrNestedTextByName("Mana");
        }

        if (usesText == null)
        {
            usesText = FindDirectOrNestedTextByName("Uses");
        }

        if (artRenderer == null)
        {
            Transform spriteNode = FindChildRecursive(transform, "Sprite");
            if (spriteNode != null)
            {
                artRenderer = spriteNode.GetComponent<SpriteRenderer>();
            }
        }
    }

    /// <summary>
    /// Prefers a TMP_Text on the named node itself. Otherwise it takes the first one beneath it,
    /// including inactive ones.
    /// </summary>
    private TMP_Text FindDirectOrNestedTextByName(string childName)
    {
        Transform child = FindChildRecursive(transform, childName);
        if (child == null)
        {
            return null;
        }

        TMP_Text direct = child.GetComponent<TMP_Text>();
        if (direct != null)
        {
            return direct;
        }

        return child.GetComponentInChildren<TMP_Text>(true);
    }

    /// <summary>
    /// Depth-first pre-order search that checks the root itself first. The first match in hierarchy
    /// order wins, and null means no match.
    /// </summary>
    private Transform FindChildRecursive(Transform root, string targetName)
    {
        if (root == null)
        {
            return null;
        }

        if (root.name == targetName)
        {
            return root;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = FindChildRecursive(root.GetChild(i), targetName);
            if (child != null)
            {
                return child;
            }
        }

        return null;
    }

    public void ActivateForCombat(CardRuntime data)
    {
        // Activating first lets a card that starts inactive run Awake now, before the setup below,
        // which Awake would otherwise undo.
        gameObject.SetActive(true);
        runtime = data;
        combatModeActive = true;
        hovered = false;
        isAnimating = false;

        if (autoResolveTextRefs)
        {
            ResolveTextReferences();
        }

        // The base is read from the transform as it is now. A call made while the card is
        // hover-scaled or tilted would keep those values as the new base.
        authoredBaseLocalScale = transform.localScale;
        authoredBaseLocalRotation = transform.localRotation;

        if (manaCrystal != null)
        {
            manaCrystalAuthoredRotation = manaCrystal.localRotation;
            manaCrystalAuthoredScale = manaCrystal.localScale;
        }

        if (usesCrystal != null)
        {
            usesCrystalAuthoredRotation = usesCrystal.localRotation;
            usesCrystalAuthoredScale = usesCrystal.localScale;
        }

        if (cachedDraggableObject != null)
        {
            cachedDraggableObject.enabled = false;
        }

        if (cachedRigidbody != null)
        {
            // Velocity is cleared while the body is still dynamic, before it is made kinematic
            // below.
            if (!cachedRigidbody.isKinematic)
            {
                cachedRigidbody.linearVelocity = Vector3.zero;
                cachedRigidbody.angularVelocity = Vector3.zero;
            }

            // Kinematic so physics no longer moves the card, while the collider stays on so mouse
            // clicks and raycasts still reach it.
            cachedRigidbody.useGravity = false;
            cachedRigidbody.isKinematic = true;
            cachedRigidbody.detectCollisions = true;
            cachedRigidbody.interpolation = RigidbodyInterpolation.None;
            cachedRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
        }

        if (cachedCollider != null)
        {
            cachedCollider.enabled = true;
        }

        // Refreshes the texts and tint before enabling, so the first Update starts from a filled
        // card.
        SetRuntime(runtime);
        enabled = true;
    }

    /// <summary>
    /// Stops both coroutines first so they can't overwrite the restored transform. Scale and
    /// rotation are restored; local position is left where it is.
    /// </summary>
    public void DeactivateAfterCombat()
    {
        combatModeActive = false;
        hovered = false;
        isAnimating = false;

        if (rejectRoutine != null)
        {
            StopCoroutine(rejectRoutine);
            rejectRoutine = null;
        }

        if (playRoutine != null)
        {
            StopCoroutine(playRoutine);
            playRoutine = null;
        }

        transform.localScale = authoredBaseLocalScale;
        transform.localRotation = authoredBaseLocalRotation;
        ResetAnimatedSubParts();

        if (cachedCollider != null)
        {
            cachedCollider.enabled = originalColliderEnabled;
        }

        if (cachedRigidbody != null)
        {
            cachedRigidbody.useGravity = originalUseGravity;
            cachedRigidbody.isKinematic = originalIsKinematic;
            cachedRigidbody.detectCollisions = originalDetectCollisions;
            cachedRigidbody.interpolation = originalInterpolation;
            cachedRigidbody.collisionDetectionMode = originalCollisionMode;
            cachedRigidbody.linearVelocity = Vector3.zero;
            cachedRigidbody.angularVelocity = Vector3.zero;
        }

        if (cachedDraggableObject != null)
        {
            cachedDraggableObject.enabled = originalDraggableEnabled;
        }

        enabled = false;
    }

    /// <summary>
    /// Refreshes art, the four texts and the tint from data. With no data or no cardData, it hides
    /// the art, blanks all texts and applies the dimmed tint.
    /// </summary>
    public void SetRuntime(CardRuntime data)
    {
        runtime = data;

        if (autoResolveTextRefs)
        {
            ResolveTextReferences();
        }

        if (runtime == null || runtime.cardData == null)
        {
            if (artRenderer != null)
            {
                artRenderer.enabled = false;
            }

            ApplyTextToNode("Title", "");
            ApplyTextToNode("Description", "");
            ApplyTextToNode("Mana", "");
            ApplyTextToNode("Uses", "");
            UpdateTint(false);
            return;
        }

        SpellCardData cardData = runtime.cardData;

        if (artRenderer != null)
        {
            artRenderer.sprite = cardData.icon;
            artRenderer.enabled = (cardData.icon != null);
        }

        ApplyTextToNode("Title", cardData.displayName ?? "");
        ApplyTextToNode("Description", cardData.description ?? "");
        ApplyTextToNode("Mana", cardData.manaCost.ToString());
        // usesPerBattle of 0 or less means unlimited. Example: usesPerBattle 3 with 1 use left
        // shows "1", and usesPerBattle 0 shows "∞".
        ApplyTextToNode("Uses", cardData.usesPerBattle > 0 ? runtime.usesRemaining.ToString() : "∞");

        UpdateTint(CanPlayNow());
    }

    /// <summary>
    /// Writes the value to the field mapped to nodeName, then again to every TMP_Text under the
    /// first child with that name. A text under that node can therefore be set twice. Unknown names
    /// skip the field step.
    /// </summary>
    private void ApplyTextToNode(string nodeName, string value)
    {
        string safeValue = value ?? "";

        if (nodeName == "Title")
        {
            ApplySingleText(titleText, safeValue);
        }
        else if (nodeName == "Description")
        {
            ApplySingleText(descriptionText, safeValue);
        }
        else if (nodeName == "Mana")
        {
            ApplySingleText(manaText, safeValue);
        }
        else if (nodeName == "Uses")
        {
            ApplySingleText(usesText, safeValue);
        }

        Transform node = FindChildRecursive(transform, nodeName);
        if (node == null)
        {
            return;
        }

        TMP_Text[] texts = node.GetComponentsInChildren<TMP_Text>(true);
        if (texts == null || texts.Length == 0)
        {
            return;
        }

        for (int i = 0; i < texts.Length; i++)
        {
            ApplySingleText(texts[i], safeValue);
        }
    }

    /// <summary>
    /// Reactivates the text object, lifts the visible-character, word and line limits, and forces a
    /// mesh rebuild so the new string shows this frame.
    /// </summary>
    private void ApplySingleText(TMP_Text target, string value)
    {
        if (target == null)
        {
            return;
        }

        if (!target.gameObject.activeSelf)
        {
            target.gameObject.SetActive(true);
        }

        target.enabled = true;
        target.text = value;
        target.havePropertiesChanged = true;
        target.maxVisibleCharacters = 9999;
        target.maxVisibleWords = 9999;
        target.maxVisibleLines = 9999;
        target.ForceMeshUpdate(true, true);
        target.UpdateVertexData();
    }

    public void SetLayoutPose(Vector3 localPosition, Quaternion localRotation)
    {
        layoutLocalPosition = localPosition;
        layoutLocalRotation = localRotation;
    }

    /// <summary>
    /// While a coroutine animates, the pose is left alone but the tint still follows playability
    /// every frame. Hover is dropped as soon as the card can't be played.
    /// </summary>
    private void Update()
    {
        if (!combatModeActive)
        {
            return;
        }

        bool canPlay = CanPlayNow();

        if (!canPlay)
        {
            hovered = false;
        }

        if (!isAnimating)
        {
            UpdatePose(canPlay);
        }

        UpdateTint(canPlay);
    }

    /// <summary>
    /// Eases toward the target using the factor deltaTime × poseLerp, which Lerp and Slerp clamp to
    /// 1. Example: at 60 fps with poseLerp 16, about 27% of the gap closes each frame; below
    /// roughly 16 fps it snaps. Rotation composes layout, authored base, facing fix, and then hover
    /// tilt and sway about the card's own axes.
    /// </summary>
    private void UpdatePose(bool canPlay)
    {
        float t = Time.time + seed;

        float floatOffset = Mathf.Sin(t * floatFrequency) * floatAmplitude;
        float sway = Mathf.Sin(t * swayFrequency) * swayAngle;

        Vector3 targetPos = layoutLocalPosition + new Vector3(0f, floatOffset, 0f);

        if (hovered && canPlay)
        {
            targetPos += new Vector3(0f, hoverUp, hoverForward);
        }

        Quaternion targetRot =
            layoutLocalRotation *
            authoredBaseLocalRotation *
            Quaternion.Euler(rotationFixEuler) *
            Quaternion.Euler(hovered && canPlay ? hoverTiltX : 0f, 0f, sway);

        Vector3 targetScale = authoredBaseLocalScale * (hovered && canPlay ? hoverScaleMultiplier : 1f);

        transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, Time.deltaTime * poseLerp);
        transform.localRotation = Quaternion.Slerp(transform.localRotation, targetRot, Time.deltaTime * poseLerp);
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.deltaTime * poseLerp);
    }

    /// <summary>
    /// Reading r.material gives each renderer its own material instance. RGB is set to the
    /// brightness and alpha is kept, so any authored colour is replaced. Example:
    /// disabledBrightness 0.45 gives grey (0.45, 0.45, 0.45).
    /// </summary>
    private void UpdateTint(bool canPlay)
    {
        if (tintRenderers == null || tintRenderers.Length == 0)
        {
            return;
        }

        float brightness = canPlay ? 1f : disabledBrightness;

        for (int i = 0; i < tintRenderers.Length; i++)
        {
            Renderer r = tintRenderers[i];
            if (r == null)
            {
                continue;
            }

            Material mat = r.material;
            if (mat == null)
            {
                continue;
            }

            if (!mat.HasProperty("_Color"))
            {
                continue;
            }

            Color col = mat.color;
            col.r = brightness;
            col.g = brightness;
            col.b = brightness;
            mat.color = col;
        }
    }

    /// <summary>
    /// All of these must hold: combat mode is on, a combat is running, it is the player's turn, the
    /// card data exists and is usable, and the cost fits. Example: cost 2 with 2 mana is playable,
    /// while cost 2 with 1 mana is not.
    /// </summary>
    private bool CanPlayNow()
    {
        if (!combatModeActive)
        {
            return false;
        }

        if (CombatManager.Instance == null)
        {
            return false;
        }

        if (!CombatManager.Instance.IsInCombat())
        {
            return false;
        }

        if (!CombatManager.Instance.IsPlayerTurn())
        {
            return false;
        }

        if (runtime == null || runtime.cardData == null)
        {
            return false;
        }

        if (!runtime.IsUsable)
        {
            return false;
        }

        return runtime.cardData.manaCost <= CombatManager.Instance.GetCurrentMana();
    }

    /// <summary>
    /// Hover only sticks when the card is playable now. Update clears it again if that changes.
    /// </summary>
    public void SetHovered(bool value)
    {
        if (!combatModeActive)
        {
            return;
        }

        hovered = value && CanPlayNow();
    }

    /// <summary>
    /// Entry point for an external raycast click. OnMouseDown below is the other entry point,
    /// through the required collider, and both lead to TryPlay.
    /// </summary>
    public void OnClickedFromRaycast()
    {
        TryPlay();
    }

    private void OnMouseDown()
    {
        TryPlay();
    }

    /// <summary>
    /// Clicks during any animation are ignored. The card shakes when it isn't playable or when
    /// CombatManager refuses the play, and runs the play animation only after CombatManager
    /// accepts.
    /// </summary>
    private void TryPlay()
    {
        if (!combatModeActive)
        {
            return;
        }

        if (isAnimating)
        {
            return;
        }

        if (runtime == null || runtime.cardData == null)
        {
            return;
        }

        if (CombatManager.Instance == null)
        {
            return;
        }

        if (!CanPlayNow())
        {
            StartRejectRoutine();
            return;
        }

        bool ok = CombatManager.Instance.TryPlayCard(runtime);
        if (!ok)
        {
            StartRejectRoutine();
            return;
        }

        StartPlayRoutine();
    }

    private void StartRejectRoutine()
    {
        if (rejectRoutine != null)
        {
            StopCoroutine(rejectRoutine);
        }

        rejectRoutine = StartCoroutine(RejectRoutine());
    }

    /// <summary>
    /// Shakes along the parent's X axis in three legs: left, then right, then back. At speed 22
    /// each leg lasts about 1/22 s, about 0.14 s in all. Lerp clamps t, so each leg ends exactly on
    /// its point.
    /// </summary>
    private IEnumerator RejectRoutine()
    {
        isAnimating = true;

        Vector3 basePos = transform.localPosition;
        Vector3 left = basePos + Vector3.left * rejectShake;
        Vector3 right = basePos + Vector3.right * rejectShake;

        float speed = 22f;
        float t = 0f;

        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            transform.localPosition = Vector3.Lerp(basePos, left, t);
            yield return null;
        }

        t = 0f;

        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            transform.localPosition = Vector3.Lerp(left, right, t);
            yield return null;
        }

        t = 0f;

        while (t < 1f)
        {
            t += Time.deltaTime * speed;
            transform.localPosition = Vector3.Lerp(right, basePos, t);
            yield return null;
        }

        isAnimating = false;
    }

    private void StartPlayRoutine()
    {
        if (playRoutine != null)
        {
            StopCoroutine(playRoutine);
        }

        playRoutine = StartCoroutine(PlayRoutine());
    }

    /// <summary>
    /// Moves the card along its own forward and up, shrinks it and tilts it over playDuration,
    /// clamped to at least 0.01 s so the divisor is never zero. Example: 0.14 s at 60 fps takes
    /// about 9 frames.
    /// </summary>
    private IEnumerator PlayRoutine()
    {
        isAnimating = true;
        hovered = false;

        Vector3 startPos = transform.localPosition;
        // The card's own axes in its parent's space, as startPos is local.
        Vector3 endPos = startPos + transform.localRotation * (Vector3.forward * playForward + Vector3.up * playUp);

        Vector3 startScale = transform.localScale;
        Vector3 endScale = startScale * playShrinkMultiplier;

        Quaternion startRot = transform.localRotation;
        Quaternion endRot = startRot * Quaternion.Euler(playPitchX, 0f, playTwistZ);

        float t = 0f;

        while (t < 1f)
        {
            t += Time.deltaTime / Mathf.Max(0.01f, playDuration);

            transform.localPosition = Vector3.Lerp(startPos, endPos, t);
            transform.localScale = Vector3.Lerp(startScale, endScale, t);
            transform.localRotation = Quaternion.Slerp(startRot, endRot, t);

            if (animateCrystalsOnPlay)
            {
                if (manaCrystal != null)
                {
                    manaCrystal.localRotation =
                        manaCrystalAuthoredRotation *
                        Quaternion.Euler(0f, 0f, Mathf.Lerp(0f, manaCrystalSpinZ, t));
                    manaCrystal.localScale = manaCrystalAuthoredScale;
                }

                if (usesCrystal != null)
                {
                    usesCrystal.localRotation =
                        usesCrystalAuthoredRotation *
                        Quaternion.Euler(Mathf.Lerp(0f, usesCrystalSpinX, t), 0f, 0f);
                    usesCrystal.localScale = usesCrystalAuthoredScale;
                }
            }

            yield return null;
        }

        // A limited-use card with no uses left is hidden here, and the coroutine ends without
        // resetting the crystals or refreshing the card.
        if (runtime != null && runtime.cardData != null && runtime.cardData.usesPerBattle > 0 && runtime.usesRemaining <= 0)
        {
            gameObject.SetActive(false);
            yield break;
        }

        ResetAnimatedSubParts();
        isAnimating = false;
        // Refreshes the uses text and tint. With isAnimating false, UpdatePose then eases the card
        // back from the end pose.
        SetRuntime(runtime);
    }

    /// <summary>
    /// Restores both crystals to the rotation and scale captured in Awake or ActivateForCombat.
    /// </summary>
    private void ResetAnimatedSubParts()
    {
        if (manaCrystal != null)
        {
            manaCrystal.localRotation = manaCrystalAuthoredRotation;
            manaCrystal.localScale = manaCrystalAuthoredScale;
        }

        if (usesCrystal != null)
        {
            usesCrystal.localRotation = usesCrystalAuthoredRotation;
            usesCrystal.localScale = usesCrystalAuthoredScale;
        }
    }
}
