using UnityEngine;

/// <summary>
/// Base type for all visitor request objects.
/// Add new requests as ScriptableObjects that subclass this and assign them on VisitorData.
/// </summary>
public abstract class VisitorRequest : ScriptableObject
{
    public string requestName;
    [TextArea]
    public string description;

    /// <summary>
    /// Evaluate the request at the end of the battle.
    /// Return a result that says whether the request succeeded or failed.
    /// </summary>
    public abstract VisitorRequestResult Evaluate(VisitorRequestContext context);

    /// <summary>
    /// Builds a success result. Blank or null lines are dropped, and penaltyDelta and
    /// forceZeroReward keep their defaults.
    /// </summary>
    protected VisitorRequestResult Success(float bonus = 0f, int cultistPoints = 0, params string[] lines)
    {
        VisitorRequestResult result = new VisitorRequestResult
        {
            success = true,
            bonusDelta = bonus,
            cultistPointsDelta = cultistPoints
        };

        // An explicit null passed for the params array leaves the line list empty.
        if (lines != null)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(lines[i]))
                {
                    result.modifierLines.Add(lines[i]);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// A failure never grants bonus or cultist points. Only zeroOutReward can additionally force
    /// the reward to zero.
    /// </summary>
    protected VisitorRequestResult Failure(bool zeroOutReward = false, params string[] lines)
    {
        VisitorRequestResult result = new VisitorRequestResult
        {
            success = false,
            forceZeroReward = zeroOutReward,
            cultistPointsDelta = 0
        };

        if (lines != null)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(lines[i]))
                {
                    result.modifierLines.Add(lines[i]);
                }
            }
        }

        return result;
    }
}
