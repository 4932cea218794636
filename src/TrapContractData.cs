/*
 * Trap contract data: a contract asset lists conditions, and each condition tests a visitor
 * against one trait, its blood type, its cultist status or its identity. Each condition also
 * carries coin reward and penalty values and produces text for display. Matches returns false for
 * a null visitor and for any condition type it doesn't handle.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TrapConditionData
{
    public string label;
    public TrapConditionType conditionType;

    [Header("Optional targets")]
    public VisitorBloodType targetBloodType;
    public VisitorData specificVisitor;

    [Header("Economy")]
    public int rewardCoins = 10;
    public int penaltyCoins = 5;

    public bool Matches(VisitorData visitor)
    {
        if (visitor == null) return false;

        switch (conditionType)
        {
            case TrapConditionType.BloodType:
                return visitor.bloodType == targetBloodType;

            case TrapConditionType.HasTail:
                return visitor.hasTail;

            case TrapConditionType.HasHorns:
                return visitor.hasHorns;

            case TrapConditionType.HasWings:
                return visitor.hasWings;

            case TrapConditionType.HasExtraEyes:
                return visitor.hasExtraEyes;

            case TrapConditionType.IsCultist:
                // Cultist status comes from VisitorProgressManager, so this condition never
                // matches while no manager instance exists.
                return VisitorProgressManager.Instance != null &&
                       VisitorProgressManager.Instance.IsCultist(visitor);

            case TrapConditionType.SpecificVisitor:
                if (specificVisitor == null) return false;
                // Compares persistence keys (the trimmed visitorId, otherwise the asset name), so
                // two different assets that share an id match; for example, the ids " imp " and
                // "imp" both give "imp".
                return visitor.GetPersistenceKey() == specificVisitor.GetPersistenceKey();

            default:
                return false;
        }
    }

    public string GetDisplayText()
    {
        // A non-blank label overrides every generated text, including the specific visitor's name.
        if (!string.IsNullOrWhiteSpace(label))
            return label;

        switch (conditionType)
        {
            case TrapConditionType.BloodType:
                // The blood type enum value is inserted into the text by its name.
                return $"Catch a {targetBloodType} blood creature";

            case TrapConditionType.HasTail:
                return "Catch a creature with a tail";

            case TrapConditionType.HasHorns:
                return "Catch a horned creature";

            case TrapConditionType.HasWings:
                return "Catch a winged creature";

            case TrapConditionType.HasExtraEyes:
                return "Catch a creature with extra eyes";

            case TrapConditionType.IsCultist:
                return "Catch a cultist";

            case TrapConditionType.SpecificVisitor:
                return specificVisitor != null ? $"Catch {specificVisitor.displayName}" : "Catch a specific visitor";

            default:
                return "Unknown condition";
        }
    }
}

[CreateAssetMenu(
    fileName = "TrapContract",
    menuName = "Trap/Trap Contract"
)]
public class TrapContractData : ScriptableObject
{
    public string contractId;
    public string displayName = "Trap Contract";

    public List<TrapConditionData> conditions = new List<TrapConditionData>();
}
