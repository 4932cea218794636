using System.Collections.Generic;

/// <summary>
/// What happened in one battle. CombatManager fills it in and visitor requests read it after the
/// battle. events is created here, so it is never null.
/// </summary>
public class CombatBattleReport
{
    public string enemyName;
    public int enemyLevel;
    public List<string> enemyTags;
    public bool playerWon;

    public int turnsTaken;
    public int playerHitCount;
    public int damageTakenByPlayer;
    public int enemyHitCount;
    public int damageDealtToEnemy;

    public List<string> events = new List<string>();
}
