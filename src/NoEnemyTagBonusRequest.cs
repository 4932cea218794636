/*
 * Rewards a battle in which no enemy carried the forbidden tag, paying fixed gold and cultist
 * points. It fails on the first matching tag.
 */
using UnityEngine;

[CreateAssetMenu(
    menuName = "Visitor Requests/No Enemy Tag Bonus",
    fileName = "NoEnemyTagBonusRequest"
)]
public class NoEnemyTagBonusRequest : VisitorRequest
{
    [Header("Forbidden enemy tag")]
    public string forbiddenTag = "растение";

    [Header("Reward")]
    public float successBonus = 2f;
    public int cultistPoints = 2;

    public bool zeroRewardOnFailure = false;

    public override VisitorRequestResult Evaluate(VisitorRequestContext context)
    {
        if (context == null || context.battleReport == null)
            return Failure(zeroRewardOnFailure, "No battle context");

        // A null tag list counts as having no forbidden tag, so the reward is paid.
        if (context.battleReport.enemyTags != null)
        {
            for (int i = 0; i < context.battleReport.enemyTags.Count; i++)
            {
                string tag = context.battleReport.enemyTags[i];
                if (string.IsNullOrWhiteSpace(tag))
                    continue;

                // The comparison is ordinal and ignores case, and blank tags are skipped before
                // it. The method returns on the first match, so later tags are not checked.
                if (tag.Equals(forbiddenTag, System.StringComparison.OrdinalIgnoreCase))
                    return Failure(zeroRewardOnFailure, $"Enemy had forbidden tag: {forbiddenTag}");
            }
        }

        return Success(
            successBonus,
            cultistPoints,
            $"Enemy had no '{forbiddenTag}' tag: +{successBonus:0.##}",
            $"Cult points: +{cultistPoints}"
        );
    }
}
