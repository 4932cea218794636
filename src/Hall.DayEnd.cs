using TMPro;
using UnityEngine;

/// <summary>
/// The end of the day. The spawn points (the day starts at the start, facing +z), the
/// reward corner right of the start (the player stands at (7,0,0) and looks +x: the visitors'
/// silhouettes walk across at x 10 from z -2 to z 2, the coin box stands at (8.5,0,1)), the reward
/// panel and the day summary with Continue, the day's money (DayRewardBuilder, rent), what the
/// visitors ask for in the fight and the seats (their requests), and Old Vera's cultist form.
/// </summary>
public static partial class Hall
{
    /// <summary>
    /// The rent the hall pays at the end of each day.
    /// </summary>
    private const int DailyRent = 8;

    static partial void BuildDayEnd()
    {
        BuildSpawnPoints();
        dayCycle.rewardSequenceDirector = BuildRewardScene();
        BuildRewardSummaryPanel();
        dayCycle.daySummaryUI = BuildDaySummaryPanel();
        Root("DayRewardBuilder").AddComponent<DayRewardBuilder>().baseRentToPay = DailyRent;

        BuildVisitorRequests();
        BuildCultistForm();
    }

    // ---------------- spawn points ----------------

    private static void BuildSpawnPoints()
    {
        GameObject go = Root("PlayerSpawnManager");
        PlayerSpawnManager spawnPoints = go.AddComponent<PlayerSpawnManager>();
        spawnPoints.dayStartSpawnPoint = Point(go.transform, "Day Start Spawn Point", Vector3.zero);
        spawnPoints.rewardSpawnPoint = Point(go.transform, "Reward Spawn Point", new Vector3(7f, 0f, 0f), Vector3.right);
    }

    // ---------------- the reward corner ----------------

    /// <summary>
    /// The camera looks +x from the reward point at head height; silhouettes walk across its view and
    /// coins drop from above into the box on its left.
    /// </summary>
    private static RewardSequenceDirector BuildRewardScene()
    {
        GameObject go = Root("Reward Sequence Director");
        RewardSequenceDirector rewardDirector = go.AddComponent<RewardSequenceDirector>();
        rewardDirector.rewardCameraPoint = Point(go.transform, "Reward Camera Point", new Vector3(7f, 1.6f, 0f), new Vector3(3f, -0.5f, 0f));

        rewardDirector.silhouettePathStart = Point(go.transform, "Silhouette Path Start", new Vector3(10f, 0f, -2f));
        rewardDirector.silhouettePathEnd = Point(go.transform, "Silhouette Path End", new Vector3(10f, 0f, 2f));
        // The blank silhouettes face the way they walk.
        rewardDirector.silhouetteYawOffset = 0f;
        rewardDirector.rewardSilhouettePrefab = SceneFile.Prefab("Reward Silhouette");

        GameObject box = Root("Coin Box");
        box.transform.position = new Vector3(8.5f, 0f, 1f);
        Box(box, new Vector3(0.6f, 0.1f, 0.6f), new Vector3(0f, 0.05f, 0f));
        rewardDirector.coinBoxPoint = Point(box.transform, "Coin Box Point", new Vector3(0f, 0.1f, 0f));
        rewardDirector.coinSpawnPoint = Point(box.transform, "Coin Spawn Point", new Vector3(0f, 2.2f, 0f));

        GameObject coin = SceneFile.Prefab("Coin");
        Box(coin, new Vector3(0.08f, 0.02f, 0.08f));
        coin.AddComponent<Rigidbody>();
        rewardDirector.coinPrefab = coin;

        GameObject speech = SceneFile.Prefab("Reward Speech");
        speech.AddComponent<RewardFloatingTextBillboard>();
        Child(speech.transform, "Reward Speech Text").AddComponent<TextMeshPro>();
        rewardDirector.floatingTextPrefab = speech;
        return rewardDirector;
    }

    // ---------------- the panels ----------------

    private static void BuildRewardSummaryPanel()
    {
        GameObject canvas = Canvas("Reward Summary");
        RewardSummaryUI rewardSummary = canvas.AddComponent<RewardSummaryUI>();
        GameObject panel = Panel(canvas.transform, "Reward Summary Panel");
        rewardSummary.rootPanel = panel;
        rewardSummary.visitorNameText = Text(panel.transform, "Reward Visitor Name", "");
        rewardSummary.speechText = Text(panel.transform, "Reward Speech Line", "");
        rewardSummary.detailsText = Text(panel.transform, "Reward Details", "");
        rewardSummary.coinsText = Text(panel.transform, "Reward Coins", "");
        rewardSummary.cultPointsText = Text(panel.transform, "Reward Cult Points", "");
    }

    /// <summary>
    /// The summary panel is saved hidden; the day's end shows it.
    /// </summary>
    private static DaySummaryUI BuildDaySummaryPanel()
    {
        GameObject canvas = Canvas("Day Summary");
        GameObject panel = Panel(canvas.transform, "Day Summary Panel");
        DaySummaryUI daySummary = panel.AddComponent<DaySummaryUI>();
        daySummary.dayText = Text(panel.transform, "Summary Day", "");
        daySummary.resultText = Text(panel.transform, "Summary Result", "");
        daySummary.coinsText = Text(panel.transform, "Summary Earned", "");
        daySummary.rentText = Text(panel.transform, "Summary Rent", "");
        daySummary.profitText = Text(panel.transform, "Summary Profit", "");
        daySummary.trapContractText = Text(panel.transform, "Summary Trap Contract", "");
        daySummary.trapDetailsText = Text(panel.transform, "Summary Trap Details", "");
        daySummary.continueButton = Button(panel.transform, "Day Continue Button", "Continue");
        panel.SetActive(false);
        return daySummary;
    }

    // ---------------- what the visitors ask for ----------------

    /// <summary>
    /// Every kind of request is asked by someone: Old Vera wants the front, comfort, the Pale Guest
    /// beside her and a quiet fight; the Pale Guest wants company, rare cards and no costly ones; the
    /// Horned Man wants a loud, hard-hitting win over a strong creature from the back row; the Moth
    /// Girl wants fire, a seat alone, a long fight and no plant creature.
    /// </summary>
    private static void BuildVisitorRequests()
    {
        VisitorData vera = visitors.Find(v => v.visitorId == "vera");
        vera.requests.Add(Request<FrontRowBonusRequest>("Front row", "A seat in the front row."));
        vera.requests.Add(Request<ComfortSeatExtraBonusRequest>("Soft seat", "The softer the seat, the better."));
        SpecificNeighborBonusRequest beside = Request<SpecificNeighborBonusRequest>("Pale company", "To sit beside the Pale Guest.");
        beside.requiredNeighborVisitorId = "pale_guest";
        vera.requests.Add(beside);
        QuietBattleBonusRequest quiet = Request<QuietBattleBonusRequest>("Quiet rite", "A rite without a din.");
        quiet.zeroRewardOnFailure = false;
        vera.requests.Add(quiet);
        vera.rewardSatisfiedLine = "Warm bones, good company. Thank you, dear.";
        vera.rewardUnsatisfiedLine = "My bones ache still, dear.";

        VisitorData pale = visitors.Find(v => v.visitorId == "pale_guest");
        NeighborCountTierBonusRequest company = Request<NeighborCountTierBonusRequest>("Company", "Someone seated beside them.");
        company.tiers.Add(new NeighborBonusTier { minNeighbors = 1, bonus = 1f, cultistPoints = 1 });
        pale.requests.Add(company);
        pale.requests.Add(Request<MaxPlayedCardRarityBonusRequest>("Rare spell", "A spell rarer than common."));
        NoExpensiveCardsBonusRequest thrift = Request<NoExpensiveCardsBonusRequest>("Thrift", "No spell above one mana.");
        thrift.successBonus = 2f;
        pale.requests.Add(thrift);
        pale.rewardSatisfiedLine = "The host is generous indeed.";
        pale.rewardUnsatisfiedLine = "I was told the host was generous.";

        VisitorData horned = visitors.Find(v => v.visitorId == "horned_man");
        horned.requests.Add(Request<BackRowBonusRequest>("Back row", "Room behind for the horns."));
        horned.requests.Add(Request<BattleWonFlatBonusRequest>("Victory", "The creature must fall."));
        horned.requests.Add(Request<EnemyLevelScaledRewardRequest>("Strong prey", "A creature worth watching."));
        EnemyHitCountTierBonusRequest blows = Request<EnemyHitCountTierBonusRequest>("Blows", "Strike it, again and again.");
        blows.tiers.Add(new HitCountBonusTier { minHits = 2, bonus = 1f });
        blows.maxCultPointsFromHits = 2;
        horned.requests.Add(blows);
        horned.requests.Add(Request<NoisyBattleBonusRequest>("Din", "A loud fight."));
        horned.rewardSatisfiedLine = "Hm. A good fight.";
        horned.rewardUnsatisfiedLine = "Hmph.";

        VisitorData moth = visitors.Find(v => v.visitorId == "moth_girl");
        moth.requests.Add(Request<BurningAppliedBonusRequest>("Fire", "Something must burn."));
        moth.requests.Add(Request<NoNeighborsBonusRequest>("Alone", "No one seated beside her."));
        moth.requests.Add(Request<LongBattleTurnBonusRequest>("Long rite", "A fight that lasts."));
        NoEnemyTagBonusRequest noPlant = Request<NoEnemyTagBonusRequest>("No leaves", "No plant creature.");
        noPlant.forbiddenTag = "plant";
        moth.requests.Add(noPlant);
        moth.rewardSatisfiedLine = "Such lovely flames...";
        moth.rewardUnsatisfiedLine = "The light was too dim.";
    }

    private static T Request<T>(string name, string description) where T : VisitorRequest
    {
        T request = ScriptableObject.CreateInstance<T>();
        request.name = request.requestName = name;
        request.description = description;
        return request;
    }

    // ---------------- the cultist form ----------------

    /// <summary>
    /// Old Vera turns at three cult points. As a cultist she comes as Sister Vera: her own silhouette
    /// and body, her first words as a cultist, her request, and one more mana in the fights she watches.
    /// She comes back on the second day.
    /// </summary>
    private static void BuildCultistForm()
    {
        VisitorData vera = visitors.Find(v => v.visitorId == "vera");
        vera.cultistPointsRequired = 3;

        VisitorData sister = ScriptableObject.CreateInstance<VisitorData>();
        sister.name = "vera_cultist";
        sister.visitorId = vera.visitorId;
        sister.displayName = "Sister Vera";
        sister.bloodType = vera.bloodType;
        sister.cultistFirstEncounterNode = Node("vera_cultist_first", "Sister Vera", "The thread has chosen me, dear. Open; the circle is waiting.",
            Reply("Come in."));
        sister.requests.Add(Request<FrontRowBonusRequest>("Front row", "A seat in the front row."));
        sister.rewardSatisfiedLine = "The circle thanks you.";
        sister.rewardUnsatisfiedLine = "The circle remembers this.";
        sister.cultistBattleBuffs.Add(new CultistBattleBuffData { buffType = CultistBattleBuffType.BonusMana, flatValue = 1 });
        vera.cultistData = sister;

        vera.cultistSilhouettePrefab = sister.silhouettePrefab = SceneFile.Prefab("Sister Vera Silhouette");
        GameObject actor = SceneFile.Prefab("Sister Vera");
        actor.AddComponent<VisitorActor>();
        DialogueParticipantSource source = Talker(actor, null,
            Node("vera_cultist_repeat", "Sister Vera", "The circle is patient, dear.", Reply("So am I.")),
            Node("vera_cultist_seated", "Sister Vera", "We watch over your rites now.", Reply("Good.")));
        actor.AddComponent<SeatDialogueInteractable>().participant = source;
        vera.cultistActorPrefab = actor;

        visitorManager.daySchedule[1].fixedVisitors.Add(vera);
    }
}
