/// <summary>
/// A combat world object that can be clicked. CanClick gates Click.
/// </summary>
public interface IWorldCombatClickable
{
    bool CanClick();
    void Click();
}
