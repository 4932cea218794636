/// <summary>
/// Upgrade a fixer offer applies when bought.
/// </summary>
public enum FixerOfferType
{
    AddPreparedCardSlot,
    UpgradeHallComfort,
    UpgradeTrapSystem,
    UpgradeDailyVisitorCapacity
}
