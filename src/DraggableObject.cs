/*
 * Lets the player carry this object by looking at it and holding Drag. The component hooks the
 * shared PlayerInputReader's DragPressed and DragReleased events. A press casts a ray from the
 * main camera, and a hit on this object's collider hierarchy starts the drag and freezes the
 * Rigidbody. While dragging, Update eases the object toward a point in front of the camera.
 * Release or disable ends it through Drop, which restores the Rigidbody's earlier kinematic state.
 */
using UnityEngine;

/// <summary>
/// A world item the player can carry: pressing Drag while looking at it within reach picks it up, it
/// is held in front of the camera while Drag is held, and releasing Drag drops it.
/// </summary>
public class DraggableObject : MonoBehaviour, IDraggable
{
    [Header("Item")]
    public ItemData itemData;

    [Header("Carry")]
    [SerializeField] private float pickDistance = 3f;
    [SerializeField] private float holdDistance = 1.5f;
    /// <summary>
    /// Rate of the exponential follow in Update: at 15 and a 1/60 s frame, 1 - e^-0.25 ≈ 0.22 of
    /// the remaining gap closes per frame, whatever the frame rate.
    /// </summary>
    [SerializeField] private float followSharpness = 15f;

    /// <summary>
    /// The reader the handlers were added to; it is kept so OnDisable removes them from that same
    /// instance. Null means not subscribed.
    /// </summary>
    private PlayerInputReader subscribedInput;
    private Rigidbody rb;
    /// <summary>
    /// The Rigidbody's isKinematic value from before the pick-up, put back by Drop.
    /// </summary>
    private bool wasKinematic;

    public bool IsDragging { get; private set; }

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void OnEnable()
    {
        Subscribe();
    }

    private void Start()
    {
        // OnEnable can run before PlayerInputReader.Instance exists, so Start tries again;
        // Subscribe's guard keeps the handlers from being added twice.
        Subscribe();
    }

    private void OnDisable()
    {
        // Dropping first restores the Rigidbody before the handlers go away, so a disabled object
        // is never left frozen.
        if (IsDragging)
            Drop();

        if (subscribedInput != null)
        {
            subscribedInput.DragPressed -= OnDragPressed;
            subscribedInput.DragReleased -= OnDragReleased;
            subscribedInput = null;
        }
    }

    private void Subscribe()
    {
        if (subscribedInput != null || PlayerInputReader.Instance == null)
            return;

        subscribedInput = PlayerInputReader.Instance;
        subscribedInput.DragPressed += OnDragPressed;
        subscribedInput.DragReleased += OnDragReleased;
    }

    private void OnDragPressed()
    {
        if (IsDragging || Camera.main == null)
            return;
        if (PauseMenuController.Instance != null && PauseMenuController.Instance.IsOpen)
            return;

        Transform cam = Camera.main.transform;
        // ~0 tests every layer, and trigger colliders are ignored, so a trigger volume in front of
        // the item neither blocks nor counts.
        if (!Physics.Raycast(new Ray(cam.position, cam.forward), out RaycastHit hit, pickDistance, ~0, QueryTriggerInteraction.Ignore))
            return;
        // Every DraggableObject hears the same press; only the one owning the hit collider, found
        // up the parent chain so child colliders count, goes on.
        if (hit.collider.GetComponentInParent<DraggableObject>() != this)
            return;

        IsDragging = true;
        if (rb != null)
        {
            wasKinematic = rb.isKinematic;
            rb.isKinematic = true;
            rb.linearVelocity = Vector3.zero;
        }
        Debug.Log("[DraggableObject] Picked up " + name);
    }

    private void OnDragReleased()
    {
        if (IsDragging)
            Drop();
    }

    private void Update()
    {
        if (!IsDragging || Camera.main == null)
            return;

        Transform cam = Camera.main.transform;
        Vector3 target = cam.position + cam.forward * holdDistance;
        transform.position = Vector3.Lerp(transform.position, target, 1f - Mathf.Exp(-followSharpness * Time.deltaTime));
    }

    private void Drop()
    {
        IsDragging = false;
        if (rb != null)
            rb.isKinematic = wasKinematic;
        Debug.Log("[DraggableObject] Dropped " + name);
    }
}
