/// <summary>
/// What a trap contract condition checks on the caught visitor.
/// </summary>
public enum TrapConditionType
{
    BloodType,
    HasTail,
    HasHorns,
    HasWings,
    HasExtraEyes,
    IsCultist,
    SpecificVisitor
}
