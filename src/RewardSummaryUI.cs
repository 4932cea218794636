/*
 * Scene-singleton panel listing one visitor's reward: name, speech line, breakdown lines, coins
 * and cult points; RewardSequenceDirector fills it for each visitor and hides it between runs.
 */
using UnityEngine;
using TMPro;

public class RewardSummaryUI : MonoBehaviour
{
    public static RewardSummaryUI Instance { get; private set; }

    [Header("Root")]
    public GameObject rootPanel;

    [Header("Texts")]
    public TMP_Text visitorNameText;
    public TMP_Text speechText;
    public TMP_Text detailsText;
    public TMP_Text coinsText;
    public TMP_Text cultPointsText;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Starts hidden, so the panel appears only once a visitor result is shown.
        Hide();
    }

    public void ShowVisitorResult(VisitorRewardResult result)
    {
        // A null result hides the panel instead of leaving stale text.
        if (result == null)
        {
            Hide();
            return;
        }

        if (rootPanel != null)
            rootPanel.SetActive(true);

        if (visitorNameText != null)
            visitorNameText.text = result.visitorData != null ? result.visitorData.displayName : "Visitor";

        if (speechText != null)
            speechText.text = result.speechLine ?? "";

        if (detailsText != null)
        {
            // Each breakdown line goes on its own row, in the order DayRewardBuilder wrote them.
            if (result.modifierLines != null && result.modifierLines.Count > 0)
                detailsText.text = string.Join("\n", result.modifierLines);
            else
                detailsText.text = "";
        }

        if (coinsText != null)
            coinsText.text = $"Coins: {result.coins}";

        if (cultPointsText != null)
            cultPointsText.text = $"Cult points: {result.cultistPointsEarned}";
    }

    public void Hide()
    {
        if (rootPanel != null)
            rootPanel.SetActive(false);
    }
}
