/*
 * Shows the end-of-day summary and acts as a gate: Show fills the texts and clears
 * IsReadyToContinue, and the continue button sets it, so a caller can poll the flag to learn when
 * the player has moved on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DaySummaryUI : MonoBehaviour
{
    [Header("Texts")]
    public TextMeshProUGUI dayText;
    public TextMeshProUGUI resultText;
    public TextMeshProUGUI coinsText;
    public TextMeshProUGUI rentText;
    public TextMeshProUGUI profitText;

    [Header("Trap")]
    public TextMeshProUGUI trapContractText;
    public TextMeshProUGUI trapDetailsText;

    [Header("Controls")]
    public Button continueButton;

    public bool IsReadyToContinue { get; private set; }

    void Awake()
    {
        if (continueButton != null)
        {
            // Paired with the removal in OnDestroy so the button does not keep a listener pointing
            // at a destroyed panel.
            continueButton.onClick.AddListener(Continue);
        }
    }

    void OnDestroy()
    {
        if (continueButton != null)
        {
            continueButton.onClick.RemoveListener(Continue);
        }
    }

    public void Show(DayRewardResult result)
    {
        gameObject.SetActive(true);
        // Reset on each Show, so a click from a previous day cannot carry over.
        IsReadyToContinue = false;

        if (dayText != null)
            dayText.text = $"Day {result.dayIndex}";

        if (resultText != null)
            resultText.text = result.playerWon ? "Victory" : "Defeat";

        if (coinsText != null)
            coinsText.text = $"Earned: {result.totalCoinsEarned}";

        if (rentText != null)
            rentText.text = $"Rent: {result.rentToPay}";

        if (profitText != null)
            profitText.text = $"Profit: {result.profitAfterRent}";

        if (trapContractText != null)
        {
            // The format prints a sign on non-zero values: 3 shows as +3, -2 as -2 and 0 as 0.
            trapContractText.text = !string.IsNullOrWhiteSpace(result.trapContractName)
                ? $"Trap contract: {result.trapContractName} ({result.trapDelta:+#;-#;0})"
                : "Trap contract: none";
        }

        if (trapDetailsText != null)
        {
            // Lines are joined one per row; an empty or null list clears the text.
            trapDetailsText.text = result.trapSummaryLines != null && result.trapSummaryLines.Count > 0
                ? string.Join("\n", result.trapSummaryLines)
                : "";
        }
    }

    public void Continue()
    {
        IsReadyToContinue = true;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
