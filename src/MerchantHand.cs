/*
 * Drives the merchant's hand at the door. It shows or hides the hand, toggles a trigger that
 * accepts cards from the player, and holds a card at an anchor in a fixed pose. Cards entering the
 * enabled trigger are passed to the CardVendorController on the parent DoorController, and
 * interacting with the hand opens that door's shop. Holding a card freezes its Rigidbody and
 * parents it to the anchor, while releasing it restores physics and sends it off with a given
 * velocity.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class MerchantHand : MonoBehaviour, IInteractable
{
    [Header("Roots")]
    public GameObject handRoot;

    [Header("Visuals")]
    public GameObject idleVisualRoot;
    public GameObject holdingVisualRoot;

    [Header("Card hold")]
    [Tooltip("Поза карты в руке определяется ТОЛЬКО этим anchor.")]
    public Transform cardHoldAnchor;

    [Header("Trigger")]
    [Tooltip("Trigger collider должен быть на ЭТОМ ЖЕ объекте, что и MerchantHand.")]
    public Collider receiveTrigger;

    /// <summary>
    /// Holds the card currently parented to the anchor, or null. The attach methods overwrite it,
    /// and the release and clear methods reset it.
    /// </summary>
    private CardItem _heldCard;

    public CardItem HeldCard => _heldCard;

    private void Awake()
    {
        // Defaults to this object, so the ShowHand(false) at the end of Awake deactivates the
        // component's own GameObject.
        if (handRoot == null)
            handRoot = gameObject;

        if (receiveTrigger == null)
            receiveTrigger = GetComponent<Collider>();

        if (receiveTrigger == null)
        {
            Debug.LogError("[MerchantHand] No Collider found on same GameObject.");
            return;
        }

        // Forced to be a trigger, so cards pass through and raise OnTriggerEnter instead of
        // colliding.
        receiveTrigger.isTrigger = true;

        SetHoldingVisual(false);
        // The hand starts hidden, in the idle pose, with receiving off; cards are accepted only
        // after SetReceiveEnabled(true).
        SetReceiveEnabled(false);
        ShowHand(false);
    }

    public void ShowHand(bool show)
    {
        if (handRoot != null)
            handRoot.SetActive(show);
    }

    public void SetReceiveEnabled(bool enabled)
    {
        if (receiveTrigger != null)
            receiveTrigger.enabled = enabled;
    }

    public void SetHoldingVisual(bool holding)
    {
        if (idleVisualRoot != null)
            idleVisualRoot.SetActive(!holding);

        if (holdingVisualRoot != null)
            holdingVisualRoot.SetActive(holding);
    }

    public void ClearHeldCardImmediate()
    {
        if (_heldCard != null)
        {
            // Detaches the card while keeping its world pose; its Rigidbody stays as the attach
            // method left it.
            _heldCard.transform.SetParent(null, true);
            _heldCard = null;
        }

        SetHoldingVisual(false);
    }

    public void AttachCard(CardItem cardItem)
    {
        if (cardItem == null)
            return;

        _heldCard = cardItem;

        Rigidbody rb = cardItem.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
            rb.detectCollisions = false;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        Transform parent = cardHoldAnchor != null ? cardHoldAnchor : transform;

        // World scale is read before reparenting. SetParent with worldPositionStays set to false
        // keeps local values, which would rescale the card under a scaled anchor.
        Vector3 desiredWorldScale = cardItem.transform.lossyScale;

        cardItem.transform.SetParent(parent, false);
        cardItem.transform.localPosition = Vector3.zero;
        cardItem.transform.localRotation = Quaternion.identity;

        RestoreWorldScale(cardItem.transform, desiredWorldScale);

        SetHoldingVisual(true);
    }

    public void AttachSpawnedCard(CardItem cardItem)
    {
        if (cardItem == null)
            return;

        _heldCard = cardItem;

        Rigidbody rb = cardItem.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = true;
            rb.useGravity = false;
            rb.detectCollisions = false;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        Transform parent = cardHoldAnchor != null ? cardHoldAnchor : transform;

        Vector3 desiredWorldScale = cardItem.transform.lossyScale;

        cardItem.transform.SetParent(parent, false);
        cardItem.transform.localPosition = Vector3.zero;
        cardItem.transform.localRotation = Quaternion.identity;

        RestoreWorldScale(cardItem.transform, desiredWorldScale);

        // The card is activated only after it is parented and posed, so a spawned card first
        // appears already in the hand.
        if (!cardItem.gameObject.activeSelf)
            cardItem.gameObject.SetActive(true);

        SetHoldingVisual(true);
    }

    public CardItem ReleaseHeldCard(Vector3 worldVelocity)
    {
        if (_heldCard == null)
            return null;

        CardItem released = _heldCard;
        _heldCard = null;

        // Unparented while keeping world position, rotation and scale, so the card leaves from
        // where the hand held it.
        released.transform.SetParent(null, true);

        Rigidbody rb = released.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.useGravity = true;
            rb.detectCollisions = true;
            // Only linear velocity is set here; angular velocity keeps the zero assigned when the
            // card was attached.
            rb.linearVelocity = worldVelocity;
        }

        SetHoldingVisual(false);

        return released;
    }

    private void RestoreWorldScale(Transform target, Vector3 desiredWorldScale)
    {
        if (target == null)
            return;

        Transform parent = target.parent;
        if (parent == null)
        {
            target.localScale = desiredWorldScale;
            return;
        }

        Vector3 parentScale = parent.lossyScale;

        // Per axis, local = desired / parent lossy scale. For example, desired (1,1,1) under a
        // parent of (2,0.5,1) gives (0.5,2,1). A zero parent axis keeps the desired value instead
        // of dividing.
        target.localScale = new Vector3(
            parentScale.x != 0f ? desiredWorldScale.x / parentScale.x : desiredWorldScale.x,
            parentScale.y != 0f ? desiredWorldScale.y / parentScale.y : desiredWorldScale.y,
            parentScale.z != 0f ? desiredWorldScale.z / parentScale.z : desiredWorldScale.z
        );
    }

    public void Interact(PlayerStateMachine player)
    {
        DoorController door = GetComponentInParent<DoorController>();
        if (door == null)
        {
            Debug.LogWarning("[MerchantHand] No DoorController found in parents.");
            return;
        }

        door.OpenShopForCurrentMerchant();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == null || receiveTrigger == null || !receiveTrigger.enabled)
            return;

        // Searched in the parents, so a hit on a card's child collider still finds the card.
        CardItem card = other.GetComponentInParent<CardItem>();
        if (card == null)
            return;

        DoorController door = GetComponentInParent<DoorController>();
        if (door == null)
        {
            Debug.LogWarning("[MerchantHand] No DoorController in parents while receiving card.");
            return;
        }

        CardVendorController vendor = door.GetComponent<CardVendorController>();
        if (vendor == null)
        {
            Debug.LogWarning("[MerchantHand] No CardVendorController attached to DoorController.");
            return;
        }

        // The vendor can refuse the hand-over, and a card that arrives while the vendor is still
        // handling one is ignored.
        if (vendor.ShouldIgnoreHandTrigger())
            return;

        if (vendor.IsHandling)
            return;

        vendor.ReceiveCardFromPlayer(card, this);
    }
}
