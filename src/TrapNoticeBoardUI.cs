/*
 * Shows the current trap contract on a board with two condition rows and two slot indicators,
 * reading everything from the TrapManager singleton. Refresh redraws the whole board. It runs when
 * the board is enabled, on contract and trap-state events, and every frame while refreshEveryFrame
 * is set. Without a manager, without contract use or without a current contract, the board shows
 * an inactive title and hides all rows, checks and slots. Each UI reference is optional and is
 * skipped when unassigned.
 */
using UnityEngine;
using TMPro;

public class TrapNoticeBoardUI : MonoBehaviour
{
    [Header("Texts")]
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI condition1Text;
    public TextMeshProUGUI condition2Text;

    [Header("Checks")]
    public GameObject condition1Check;
    public GameObject condition2Check;

    [Header("Condition rows optional")]
    public GameObject condition1Row;
    public GameObject condition2Row;

    [Header("Slots")]
    public GameObject slot1FilledObject;
    public GameObject slot2FilledObject;

    [Header("Slot visuals optional")]
    public GameObject slot1Object;
    public GameObject slot2Object;

    [Header("Refresh")]
    [SerializeField] private bool refreshEveryFrame = true;

    private void OnEnable()
    {
        if (TrapManager.Instance != null)
        {
            TrapManager.Instance.OnContractChanged += Refresh;
            TrapManager.Instance.OnTrapStateChanged += Refresh;
        }

        Refresh();
    }

    private void OnDisable()
    {
        if (TrapManager.Instance != null)
        {
            TrapManager.Instance.OnContractChanged -= Refresh;
            TrapManager.Instance.OnTrapStateChanged -= Refresh;
        }
    }

    private void Update()
    {
        if (refreshEveryFrame)
            Refresh();
    }

    public void Refresh()
    {
        TrapManager trap = TrapManager.Instance;

        // This guard also protects every later call on the manager and on CurrentContract.
        if (trap == null || !trap.UsesContracts() || trap.CurrentContract == null)
        {
            if (titleText != null)
                titleText.text = "Trap: inactive";

            if (condition1Text != null)
                condition1Text.text = "";

            if (condition2Text != null)
                condition2Text.text = "";

            if (condition1Check != null)
                condition1Check.SetActive(false);

            if (condition2Check != null)
                condition2Check.SetActive(false);

            if (condition1Row != null)
                condition1Row.SetActive(false);

            if (condition2Row != null)
                condition2Row.SetActive(false);

            if (slot1Object != null)
                slot1Object.SetActive(false);

            if (slot2Object != null)
                slot2Object.SetActive(false);

            if (slot1FilledObject != null)
                slot1FilledObject.SetActive(false);

            if (slot2FilledObject != null)
                slot2FilledObject.SetActive(false);

            return;
        }

        // Only the first two conditions and slots have UI, and higher counts still show both.
        int conditionCount = trap.GetActiveConditionCount();
        int maxSlots = trap.GetMaxSlots();
        int filledSlots = trap.GetFilledSlotsCount();

        if (titleText != null)
            titleText.text = trap.CurrentContract.displayName;

        if (condition1Row != null)
            condition1Row.SetActive(conditionCount >= 1);

        if (condition2Row != null)
            condition2Row.SetActive(conditionCount >= 2);

        if (condition1Text != null)
            condition1Text.text = conditionCount >= 1 ? trap.GetConditionDisplayText(0) : "";

        if (condition2Text != null)
            condition2Text.text = conditionCount >= 2 ? trap.GetConditionDisplayText(1) : "";

        // The count test runs first, so IsConditionMatched is never called for an index beyond the
        // active conditions.
        if (condition1Check != null)
            condition1Check.SetActive(conditionCount >= 1 && trap.IsConditionMatched(0));

        if (condition2Check != null)
            condition2Check.SetActive(conditionCount >= 2 && trap.IsConditionMatched(1));

        if (slot1Object != null)
            slot1Object.SetActive(maxSlots >= 1);

        if (slot2Object != null)
            slot2Object.SetActive(maxSlots >= 2);

        // Example: with maxSlots 2 and filledSlots 1, both slot outlines are shown but only the
        // first filled marker.
        if (slot1FilledObject != null)
            slot1FilledObject.SetActive(filledSlots >= 1);

        if (slot2FilledObject != null)
            slot2FilledObject.SetActive(filledSlots >= 2);
    }
}
