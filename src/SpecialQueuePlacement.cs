/// <summary>
/// Where a special visitor (merchant) is placed in the day's queue.
/// </summary>
public enum SpecialQueuePlacement
{
    AfterRegularVisitors,
    /// <summary>
    /// At VisitorData.specialQueueIndex in the day's queue, 0 being the very first.
    /// </summary>
    AbsoluteIndex
}
