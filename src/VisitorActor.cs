using UnityEngine;

/// <summary>
/// A visitor's body in the hall: shown at the door, let in, and seated. Holds the visitor's base data
/// and the data it acts with (its cultist form once it has become a cultist).
/// </summary>
public class VisitorActor : MonoBehaviour
{
    public enum ActorState
    {
        AtDoor,
        Accepted,
        Seated
    }

    public VisitorData data;
    public ActorState state = ActorState.AtDoor;
    public Rigidbody actorRigidbody;
    public Collider actorCollider;

    public VisitorData BaseData { get; private set; }

    private void Awake()
    {
        if (actorRigidbody == null)
            actorRigidbody = GetComponent<Rigidbody>();
        if (actorCollider == null)
            actorCollider = GetComponent<Collider>();
    }

    public void Initialize(VisitorData visitorData)
    {
        BaseData = visitorData;
        data = VisitorProgressManager.Instance != null ? VisitorProgressManager.Instance.GetEffectiveData(visitorData) : visitorData;
    }
}
