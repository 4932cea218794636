/// <summary>
/// Where a special visitor (merchant) is placed in the day's queue.
/// </summary>
public enum SpecialQueuePlacement
{
    AfterRegularVisitors
}
