/// <summary>
/// Who sits in one seat slot: SeatingManager keeps one per slot, in slot order. occupantId is the
/// seated visitor's VisitorData.visitorId as the actor carries it (its cultist form's id once it
/// has turned), which is what DayRewardBuilder matches against VisitorActor.data.
/// </summary>
[System.Serializable]
public class SeatAssignment
{
    public int slotIndex;
    public bool occupied;
    public string occupantId;
}
