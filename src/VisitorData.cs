/*
 * Visitor definition asset covering identity, visuals, trap and blood traits, greeting and request
 * text, cultist progression and battle buffs, queue placement, ambient chatter, and merchant or
 * card vendor stock. The same type serves regular visitors, merchants and card vendors, and
 * cultistData can point to another VisitorData that holds the cultist form. Its methods derive a
 * key that identifies the visitor when matching and looking up progress, a slot unlock price with
 * a fallback, and whether the visitor is scheduled outside the regular daily limit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Visitors/VisitorData", fileName = "VisitorData")]
public class VisitorData : ScriptableObject
{
    [Header("Identity")]
    public string visitorId;
    public string displayName;

    [Header("Cultist form data")]
    public VisitorData cultistData;

    [Header("Visuals")]
    public GameObject silhouettePrefab;
    public GameObject cultistSilhouettePrefab;
    public GameObject actorPrefab;
    public GameObject cultistActorPrefab;
    public Sprite uiSilhouetteIcon;

    [Header("Behavior flags")]
    public bool canFly;
    public bool suspicious;

    [Header("Trap traits")]
    public bool hasTail;
    public bool hasHorns;
    public bool hasWings;
    public bool hasExtraEyes;

    [Header("Greeting / Request")]
    [TextArea] public string greetingLine;
    [TextArea] public string requestLines;

    [Tooltip("Дополнительные очки склонения, если ВСЕ просьбы этого визита были выполнены")]
    public int cultistPointsOnAllRequestsSucceeded = 0;

    [Header("Cultist dialogue")]
    public DialogueNodeSO cultistFirstEncounterNode;

    [Header("Special visitor types")]
    public bool isMerchant;
    public bool isCardVendor;
    public bool isFixerMerchant;

    public Sprite handSprite;
    public GameObject handPrefab;

    [Header("Queue behavior")]
    [Tooltip("Если true — этот посетитель не входит в лимит обычных посетителей в день.")]
    public bool excludeFromRegularVisitorLimit = false;

    [Tooltip("Используется если placement = AbsoluteIndex. 0 = самый первый.")]
    public int specialQueueIndex = 0;

    [Header("Fixer merchant")]
    public FixerMerchantProfile fixerProfile;

    [Header("Dagger inspection")]
    public VisitorBloodType bloodType;

    public string GetPersistenceKey()
    {
        // For example, visitorId " guard " gives "guard", while a blank or whitespace-only id
        // falls back to the asset name, so renaming such an asset changes its key.
        if (!string.IsNullOrWhiteSpace(visitorId))
            return visitorId.Trim();

        return this.name;
    }

    public int GetUnlockPriceForSlot(int idx, int fallback = 50)
    {
        // Indices outside the list give the fallback; for example, with prices [100, 200], slot 1
        // costs 200, while slot 2 or slot -1 costs 50 by default.
        if (unlockPricePerSlot != null && idx >= 0 && idx < unlockPricePerSlot.Count)
            return unlockPricePerSlot[idx];
        return fallback;
    }

    public bool IsSpecialScheduledVisitor()
    {
        // Any one of the merchant flags or the explicit exclusion marks the visitor as special,
        // whatever its queue placement value is.
        return isMerchant || isCardVendor || isFixerMerchant || excludeFromRegularVisitorLimit;
    }

    [Header("Ambient chatter")]
    public List<string> ambientChatterLines = new List<string>();
    public Vector2 ambientChatterIntervalRange = new Vector2(4f, 8f);
    public float ambientChatterInitialDelay = 1.5f;
    public float ambientChatterTextLifetime = 2.4f;

    [Header("Reward logic")]
    public float baseRewardMultiplier = 1f;

    public List<VisitorRequest> requests = new List<VisitorRequest>();

    [TextArea]
    public string rewardSatisfiedLine = "You pleased me.";

    [TextArea]
    public string rewardUnsatisfiedLine = "This is disappointing.";

    [Header("Cultist progression")]
    [Tooltip("Сколько очков склонения нужно, чтобы посетитель стал культистом")]
    public int cultistPointsRequired = 3;

    [Header("Cultist battle buffs")]
    public List<CultistBattleBuffData> cultistBattleBuffs = new List<CultistBattleBuffData>();

    [Tooltip("Используется только для торговцев/специальных посетителей.")]
    public SpecialQueuePlacement specialQueuePlacement = SpecialQueuePlacement.AfterRegularVisitors;

    [Header("Merchant/shop config")]
    public int shopSlots = 6;
    public int initialUnlockedSlots = 3;

    [Tooltip("Предметы, которые всегда попадают в ассортимент, если хватает слотов.")]
    public List<ItemData> fixedShopItems = new List<ItemData>();

    [Tooltip("Обычный ежедневный пул торговца. Генерируется заново каждый день.")]
    public List<ItemData> randomShopPool = new List<ItemData>();

    [Tooltip("Отдельный пул уникальных предметов. Они не дублируются в текущем магазине и после покупки исчезают навсегда.")]
    public List<ItemData> oneTimeShopPool = new List<ItemData>();

    [Tooltip("Сколько максимум unique one-time предметов может появиться у торговца за один день.")]
    [Min(0)]
    public int maxOneTimeItemsPerDay = 1;

    /// <summary>
    /// GetUnlockPriceForSlot reads this by slot index, so a list shorter than the slot count leaves
    /// the later slots at the caller's fallback price.
    /// </summary>
    public List<int> unlockPricePerSlot = new List<int>();

    [Header("Card vendor")]
    public List<SpellCardData> cardVendorPool = new List<SpellCardData>();
    public int cardBuyPrice = 50;
    public int cardTradePrice = 20;
    public int cardUpgradePrice = 30;
}
