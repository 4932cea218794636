/*
 * Plain serializable record of one day's outcome; profitAfterRent equals totalCoinsEarned minus
 * rentToPay.
 */
using System.Collections.Generic;

[System.Serializable]
public class DayRewardResult
{
    public int dayIndex;
    public bool playerWon;
    public int totalCoinsEarned;
    public int rentToPay;
    public int profitAfterRent;
    public int trapDelta;
    public string trapContractName;
    public List<string> trapSummaryLines = new List<string>();
    public List<VisitorRewardResult> visitorResults = new List<VisitorRewardResult>();
}
