/*
 * Keeps a single HUD showing the player's gold, updated through ShopManager's OnGoldChanged event.
 * The HUD is visible only while the player is in PlayerMoveState or PlayerDoorInteractionState.
 * Visibility is rechecked every frame, and the state machine is looked up again while it is
 * missing.
 */
using TMPro;
using UnityEngine;

public class GoldHUDController : MonoBehaviour
{
    public static GoldHUDController Instance { get; private set; }

    [Header("UI")]
    [SerializeField] private GameObject root;
    [SerializeField] private TextMeshProUGUI goldText;

    [Header("Optional")]
    [SerializeField] private string prefix = "Gold: ";

    private PlayerStateMachine playerStateMachine;

    private void Awake()
    {
        // A second instance destroys its whole GameObject, so the first one stays as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        playerStateMachine = FindFirstObjectByType<PlayerStateMachine>();

        // Subscription is attempted only here; with no ShopManager at Start the text shows the
        // prefix followed by 0.
        if (ShopManager.Instance != null)
            ShopManager.Instance.OnGoldChanged += RefreshGold;

        RefreshGold(ShopManager.Instance != null ? ShopManager.Instance.gold : 0);
        RefreshVisibility();
    }

    private void OnDestroy()
    {
        // Unsubscribing stops the event from calling into a destroyed HUD. A destroyed duplicate
        // leaves Instance unchanged.
        if (ShopManager.Instance != null)
            ShopManager.Instance.OnGoldChanged -= RefreshGold;

        if (Instance == this)
            Instance = null;
    }

    private void Update()
    {
        if (playerStateMachine == null)
            playerStateMachine = FindFirstObjectByType<PlayerStateMachine>();

        RefreshVisibility();
    }

    private void RefreshGold(int amount)
    {
        if (goldText != null)
            goldText.text = $"{prefix}{amount}";
    }

    private void RefreshVisibility()
    {
        if (root == null)
            return;

        if (playerStateMachine == null || playerStateMachine.CurrentState == null)
        {
            root.SetActive(false);
            return;
        }

        bool show =
            playerStateMachine.CurrentState is PlayerMoveState ||
            playerStateMachine.CurrentState is PlayerDoorInteractionState;

        if (root.activeSelf != show)
            root.SetActive(show);
    }
}
