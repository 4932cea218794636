/// <summary>
/// Phase of the day flow kept by DayCycleManager. FreeRoam is the default.
/// </summary>
public enum GameFlowState
{
    FreeRoam,
    RewardSequence,
    DaySummary,
    TransitionToNextDay
}
