using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The seats of the hall with the door's seat buttons, what the visitors do once seated
/// (talk, chatter), the visitors a day brings, and the trap: its lever beside the door, its contract
/// and the notice board on the wall. The seats stand left of the way to the door, facing the middle
/// of the hall: the front row at x -2.2 (z 4.5 and 3.5), the back row at x -3.2; the lever stands
/// right of the door at (1.3, 0, 5.7) and the notice board hangs at (2.4, 1.6, 5.9).
/// </summary>
public static partial class Hall
{
    private static readonly List<SeatSlot> seatSlots = new List<SeatSlot>();

    static partial void BuildSeatsAndTrap()
    {
        seatSlots.Clear();

        // Three regular visitors a day (its base), one for each seat.
        Root("DayVisitorCapacityManager").AddComponent<DayVisitorCapacityManager>();
        BuildSeats();
        BuildSeatButtons();
        BuildSeatedVisitors();
        BuildTrap();
    }

    // ---------------- seats ----------------

    /// <summary>
    /// Four slots in two rows; the last slot of the back row has no seat yet.
    /// </summary>
    private static void BuildSeats()
    {
        GameObject root = Root("Seating");
        SeatingManager seating = root.AddComponent<SeatingManager>();

        SeatSlot f1 = Slot(root.transform, "F1", true, new Vector3(-2.2f, 0f, 4.5f), SeatAsset("oak_chair", "Oak Chair", SeatCategory.Chair, 0.5f));
        SeatSlot f2 = Slot(root.transform, "F2", true, new Vector3(-2.2f, 0f, 3.5f), SeatAsset("velvet_armchair", "Velvet Armchair", SeatCategory.Chair, 0.9f));
        SeatSlot b1 = Slot(root.transform, "B1", false, new Vector3(-3.2f, 0f, 4.5f), SeatAsset("long_bench", "Long Bench", SeatCategory.Bench, 0.3f));
        SeatSlot b2 = Slot(root.transform, "B2", false, new Vector3(-3.2f, 0f, 3.5f), null);

        // Neighbours sit side by side in a row.
        f1.neighborSlots = new[] { f2 };
        f2.neighborSlots = new[] { f1 };
        b1.neighborSlots = new[] { b2 };
        b2.neighborSlots = new[] { b1 };

        SceneFile.Set(seating, "slots", new List<SeatSlot>(seatSlots));
    }

    private static SeatData SeatAsset(string id, string displayName, SeatCategory category, float comfort)
    {
        SeatData data = ScriptableObject.CreateInstance<SeatData>();
        data.name = data.seatId = id;
        data.displayName = displayName;
        data.category = category;
        data.comfort = comfort;
        data.icon = Icon(displayName + " Icon");
        return data;
    }

    /// <summary>
    /// A slot facing the middle of the hall (+x), with a blank seat of the given data when there is
    /// one.
    /// </summary>
    private static SeatSlot Slot(Transform parent, string id, bool frontRow, Vector3 position, SeatData seatData)
    {
        GameObject go = Point(parent, "Seat Slot " + id, position, Vector3.right).gameObject;
        SeatSlot slot = go.AddComponent<SeatSlot>();
        slot.slotId = id;
        slot.isFrontRow = frontRow;

        if (seatData != null)
        {
            GameObject seatObject = Child(go.transform, seatData.displayName);
            Box(seatObject, new Vector3(0.6f, 0.9f, 0.6f), new Vector3(0f, 0.45f, 0f));
            SeatObject seat = seatObject.AddComponent<SeatObject>();
            seat.data = seatData;
            seat.sitPoint = Point(seatObject.transform, "Sit Point", new Vector3(0f, 0.45f, 0f));
            slot.placedSeat = seat;
        }

        seatSlots.Add(slot);
        return slot;
    }

    private static Sprite Icon(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    // ---------------- the door's seat buttons ----------------

    /// <summary>
    /// One button per slot on the door panel's seat panel, each with its title, state and icon.
    /// </summary>
    private static void BuildSeatButtons()
    {
        Sprite emptySlot = Icon("Empty Slot Icon");
        Sprite occupied = Icon("Occupied Icon");

        for (int i = 0; i < seatSlots.Count; i++)
        {
            SeatSlot slot = seatSlots[i];
            GameObject go = Panel(doorSeatPanel.transform, "Seat Button " + slot.slotId);
            go.transform.localPosition = new Vector3(-0.45f + 0.3f * i, 0.3f, 0f);
            DoorSeatButtonUI seatButton = go.AddComponent<DoorSeatButtonUI>();
            seatButton.button = Button(go, null);
            seatButton.titleText = Text(go.transform, "Seat Title " + slot.slotId, "");
            seatButton.stateText = Text(go.transform, "Seat State " + slot.slotId, "");
            seatButton.iconImage = Image(go.transform, "Seat Icon " + slot.slotId);
            seatButton.targetSlot = slot;
            seatButton.emptySlotIcon = emptySlot;
            seatButton.occupiedFallbackIcon = occupied;
        }
    }

    // ---------------- seated visitors ----------------

    /// <summary>
    /// The visitors' bodies: talk with E once seated, chatter bubbles over the head, and an icon for
    /// the seat buttons. The Pale Guest starts its
    /// seated line by itself; the Horned Man and the Moth Girl are talked to face to face.
    /// </summary>
    private static void BuildSeatedVisitors()
    {
        GameObject bubblePrefab = UiPrefab("Chatter Bubble");
        bubblePrefab.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        Text(bubblePrefab.transform, "Chatter Text", "");
        WorldChatterBubble bubble = bubblePrefab.AddComponent<WorldChatterBubble>();

        var lines = new Dictionary<string, string[]>
        {
            { "vera", new[] { "These old bones like a fire.", "I once sewed a shroud for a man still breathing." } },
            { "pale_guest", new[] { "Such a quiet house.", "Do you hear the ceiling breathing?" } },
            { "horned_man", new[] { "Low beams in here.", "Hmph." } },
            { "moth_girl", new[] { "So many candles...", "Does the light ever go out?" } },
        };

        foreach (VisitorData data in visitors)
        {
            data.uiSilhouetteIcon = Icon(data.displayName + " Icon");
            if (lines.TryGetValue(data.visitorId, out string[] chatter))
                data.ambientChatterLines = new List<string>(chatter);

            GameObject actor = data.actorPrefab;
            DialogueParticipantSource source = actor.GetComponentInChildren<DialogueParticipantSource>(true);
            if (data.visitorId == "horned_man" || data.visitorId == "moth_girl")
            {
                DialogueInteractable talk = actor.AddComponent<DialogueInteractable>();
                talk.participant = source;
                talk.dialogueCameraPoint = Point(actor.transform, "Talk Camera Point", new Vector3(0f, 1.6f, 1f), Vector3.back);
            }
            else
            {
                actor.AddComponent<SeatDialogueInteractable>().participant = source;
            }

            source.autoStartSeatedDialogue = data.visitorId == "pale_guest";

            VisitorAmbientChatter ambient = actor.AddComponent<VisitorAmbientChatter>();
            ambient.textAnchor = Point(actor.transform, "Chatter Anchor", new Vector3(0f, 2f, 0f));
            ambient.bubblePrefab = bubble;
        }
    }

    // ---------------- the trap ----------------

    /// <summary>
    /// The trap starts at tier 2: one slot and a contract whose first condition is active. Its
    /// lever shows from tier 1, the contract sheet on the board from tier 2.
    /// </summary>
    private static void BuildTrap()
    {
        TrapContractData trapContract = ScriptableObject.CreateInstance<TrapContractData>();
        trapContract.name = trapContract.contractId = "red_and_horned";
        trapContract.displayName = "Contract: Red Blood and Horns";
        trapContract.conditions = new List<TrapConditionData>
        {
            new TrapConditionData { conditionType = TrapConditionType.BloodType, targetBloodType = VisitorBloodType.Red, rewardCoins = 15, penaltyCoins = 5 },
            new TrapConditionData { conditionType = TrapConditionType.HasHorns, rewardCoins = 20, penaltyCoins = 10 },
        };

        GameObject stand = Root("Trap Lever Stand");
        stand.transform.position = new Vector3(1.3f, 0f, 5.7f);
        GameObject lever = Point(stand.transform, "Trap Lever", new Vector3(0f, 1f, 0f)).gameObject;
        TrapController trapLever = lever.AddComponent<TrapController>();
        trapLever.doorController = door;
        trapLever.trapManager = trapManager;
        trapLever.raisedVisual = Child(lever.transform, "Lever Raised");
        trapLever.neutralVisual = Child(lever.transform, "Lever Neutral");
        trapLever.downVisual = Child(lever.transform, "Lever Down");
        SceneFile.Set(doorUI, "trapController", trapLever);

        GameObject board = Root("Trap Notice Board");
        board.AddComponent<RectTransform>();
        board.transform.position = new Vector3(2.4f, 1.6f, 5.9f);
        board.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        TrapNoticeBoardUI trapBoard = board.AddComponent<TrapNoticeBoardUI>();
        trapBoard.titleText = Text(board.transform, "Trap Title", "");
        GameObject sheet = Panel(board.transform, "Contract Sheet");
        trapBoard.condition1Row = Panel(sheet.transform, "Condition 1 Row");
        trapBoard.condition1Text = Text(trapBoard.condition1Row.transform, "Condition 1", "");
        trapBoard.condition1Check = Text(trapBoard.condition1Row.transform, "Condition 1 Check", "[x]").gameObject;
        trapBoard.condition2Row = Panel(sheet.transform, "Condition 2 Row");
        trapBoard.condition2Text = Text(trapBoard.condition2Row.transform, "Condition 2", "");
        trapBoard.condition2Check = Text(trapBoard.condition2Row.transform, "Condition 2 Check", "[x]").gameObject;
        trapBoard.slot1Object = Text(sheet.transform, "Trap Slot 1", "Slot").gameObject;
        trapBoard.slot1FilledObject = Text(trapBoard.slot1Object.transform, "Trap Slot 1 Filled", "Caught").gameObject;
        trapBoard.slot2Object = Text(sheet.transform, "Trap Slot 2", "Slot").gameObject;
        trapBoard.slot2FilledObject = Text(trapBoard.slot2Object.transform, "Trap Slot 2 Filled", "Caught").gameObject;

        SceneFile.Set(trapManager, "trapUpgradeTier", 2);
        SceneFile.Set(trapManager, "contracts", new List<TrapContractData> { trapContract });
        SceneFile.Set(trapManager, "trapLeverRoot", lever);
        SceneFile.Set(trapManager, "contractBoardRoot", sheet);
    }
}
