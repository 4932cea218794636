/*
 * Builds tooltip strings by plain find-and-replace of brace tokens in templates that are
 * serialized, so they can be edited in the Inspector. Status text picks one of two templates,
 * depending on whether power is zero. Vulnerability and resistance titles and descriptions all
 * pass through ReplaceDamageTokens, which fills in a damage name and its lowercase form.
 */
using UnityEngine;

[System.Serializable]
public class CombatTooltipTextSettings
{
    [Header("Status / timed effects")]
    [SerializeField] private string turnsLabel = "Turns";
    [SerializeField] private string powerLabel = "Power";
    [SerializeField] private string statusDescriptionTemplate = "{turnsLabel}: {turns}";
    [SerializeField] private string statusDescriptionWithPowerTemplate = "{turnsLabel}: {turns}\n{powerLabel}: {power}";

    [Header("Vulnerabilities")]
    [SerializeField] private string vulnerabilityTitleTemplate = "{name} Weakness";
    [TextArea]
    [SerializeField] private string vulnerabilityDescriptionTemplate = "Takes increased {nameLower} damage.";

    [Header("Resistances")]
    [SerializeField] private string resistanceTitleTemplate = "{name} Resistance";
    [TextArea]
    [SerializeField] private string resistanceDescriptionTemplate = "Takes reduced {nameLower} damage.";

    /// <summary>
    /// Only a power of exactly zero selects the turns-only template, so negative power still uses
    /// the power variant. For example, turns 3 and power 0 gives "Turns: 3", while turns 3 and
    /// power 2 gives "Turns: 3" then a newline and "Power: 2". Null labels are replaced by empty
    /// strings.
    /// </summary>
    public string BuildStatusDescription(int turns, int power)
    {
        // Default base (turns only)
        if (power == 0)
        {
            return statusDescriptionTemplate
                .Replace("{turnsLabel}", turnsLabel ?? "")
                .Replace("{powerLabel}", powerLabel ?? "")
                .Replace("{turns}", turns.ToString())
                .Replace("{power}", power.ToString());
        }

        // Power variant
        return statusDescriptionWithPowerTemplate
            .Replace("{turnsLabel}", turnsLabel ?? "")
            .Replace("{powerLabel}", powerLabel ?? "")
            .Replace("{turns}", turns.ToString())
            .Replace("{power}", power.ToString());
    }

    public string BuildVulnerabilityTitle(string damageName)
    {
        return ReplaceDamageTokens(vulnerabilityTitleTemplate, damageName);
    }

    public string BuildVulnerabilityDescription(string damageName)
    {
        return ReplaceDamageTokens(vulnerabilityDescriptionTemplate, damageName);
    }

    public string BuildResistanceTitle(string damageName)
    {
        return ReplaceDamageTokens(resistanceTitleTemplate, damageName);
    }

    public string BuildResistanceDescription(string damageName)
    {
        return ReplaceDamageTokens(resistanceDescriptionTemplate, damageName);
    }

    /// <summary>
    /// A null damage name becomes empty and a null template yields an empty string. Lowercasing
    /// uses the invariant culture so the result doesn't change with the player's locale. For
    /// example, "Fire" turns "{name} Weakness" into "Fire Weakness" and "Takes increased
    /// {nameLower} damage." into "Takes increased fire damage."
    /// </summary>
    private string ReplaceDamageTokens(string template, string damageName)
    {
        string name = damageName ?? "";
        string nameLower = name.ToLowerInvariant();

        return (template ?? "")
            .Replace("{name}", name)
            .Replace("{nameLower}", nameLower);
    }
}
