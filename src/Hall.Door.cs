/*
 * Builds the daytime half of the hall: the day managers, the gold and door-hint HUD, the dialogue
 * panel and runner, the door with its world-space panel and buttons, the two-day visitor schedule,
 * and the spider assistant with its whispers and trigger volumes. BuildVisitorsAndDoor is the
 * entry point and runs these builders in a fixed order. The static fields keep the created
 * components and data. BuildDayManagers must run before BuildVisitorSchedule, which appends its
 * days to the visitorManager that BuildDayManagers assigns. Visitor records every VisitorData it
 * makes in the visitors list, so later code can look visitors up by visitorId.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The day's managers, the front door with its panel and world buttons, the visitors of the
/// schedule with their dialogue, the spider on the ceiling and the dialogue panel. The door stands
/// ahead of the start on +z (its face at z 5.9); the start room ends at z 3 (the spider's exit
/// trigger), and the spider's ceiling zone spans the ceiling above (y 3.5) between them.
/// </summary>
public static partial class Hall
{
    // What the other parts of the hall hook into.
    private static DoorController door;
    private static DoorUI doorUI;
    /// <summary>
    /// BuildDoorPanel assigns this and also hands it to doorUI.seatPanel, so both refer to the same
    /// hidden object.
    /// </summary>
    private static GameObject doorSeatPanel;
    /// <summary>
    /// Set in BuildDayManagers. The day-end builders later fill its rewardSequenceDirector and
    /// daySummaryUI, so those builders need this to exist first.
    /// </summary>
    private static DayCycleManager dayCycle;
    /// <summary>
    /// Its daySchedule receives two VisitorDay entries from BuildVisitorSchedule: index 0 is the
    /// first day and index 1 the second.
    /// </summary>
    private static VisitorManager visitorManager;
    private static TrapManager trapManager;
    private static ShopManager shopManager;
    /// <summary>
    /// Holds every VisitorData made by Visitor, in creation order. The list is static and outlives
    /// a single build.
    /// </summary>
    private static readonly List<VisitorData> visitors = new List<VisitorData>();

    static partial void BuildVisitorsAndDoor()
    {
        // Without this, a second build would keep the previous run's data, and a Find by id would
        // return the stale entry, which comes first in the list.
        visitors.Clear();

        // This comes first because BuildVisitorSchedule writes into the visitorManager that it
        // creates.
        BuildDayManagers();
        BuildDayHud();
        BuildDialogue();
        BuildDoor();
        BuildVisitorSchedule();
        BuildSpider();
    }

    // ---------------- managers of the day ----------------

    private static void BuildDayManagers()
    {
        SoundCue dayMusic = Cue("Day Music", 60f, AudioBusType.Music);
        // The day music cue is set to loop before it is attached to the DayCycleManager.
        SceneFile.Set(dayMusic, "loop", true);

        dayCycle = Root("DayCycleManager").AddComponent<DayCycleManager>();
        SceneFile.Set(dayCycle, "dayMusicCue", dayMusic);

        // This manager is only added to the scene; no field keeps a reference to it.
        Root("VisitorProgressManager").AddComponent<VisitorProgressManager>();
        trapManager = Root("TrapManager").AddComponent<TrapManager>();
        shopManager = Root("ShopManager").AddComponent<ShopManager>();
        visitorManager = Root("VisitorManager").AddComponent<VisitorManager>();
    }

    private static void BuildDayHud()
    {
        GameObject canvas = Canvas("Day HUD");

        GoldHUDController gold = canvas.AddComponent<GoldHUDController>();
        GameObject goldRoot = Panel(canvas.transform, "Gold");
        SceneFile.Set(gold, "root", goldRoot);
        SceneFile.Set(gold, "goldText", Text(goldRoot.transform, "Gold Text", ""));

        // Hint A is the "Step back" line and hint B is the grille line. Both are stored as
        // GameObjects rather than text components.
        DoorStateHintUI hints = canvas.AddComponent<DoorStateHintUI>();
        SceneFile.Set(hints, "hintObjectA", Text(canvas.transform, "Hint Leave", "[E] Step back").gameObject);
        SceneFile.Set(hints, "hintObjectB", Text(canvas.transform, "Hint Grille", "[Scroll] Look through the grille").gameObject);
    }

    // ---------------- dialogue ----------------

    private static void BuildDialogue()
    {
        GameObject canvas = Canvas("Dialogue UI");
        DialogueUIController ui = canvas.AddComponent<DialogueUIController>();
        GameObject panel = Panel(canvas.transform, "Dialogue Panel");
        ui.rootPanel = panel;
        ui.speakerText = Text(panel.transform, "Speaker", "");
        ui.bodyText = Text(panel.transform, "Line", "");
        // Reply buttons go under the scroll rect's content panel, so a long reply list scrolls
        // instead of overflowing the dialogue panel.
        ui.choicesScrollRect = Panel(panel.transform, "Reply List").AddComponent<ScrollRect>();
        ui.choicesScrollRect.content = (RectTransform)Panel(ui.choicesScrollRect.transform, "Replies").transform;
        // choicesParent and the scroll content are the same RectTransform.
        ui.choicesParent = ui.choicesScrollRect.content;
        // The reply prefab is built with an empty label.
        ui.choiceButtonPrefab = Button(UiPrefab("Reply Button"), "");

        // The runner reaches the panel only through this ui reference.
        Root("DialogueRunner").AddComponent<DialogueRunner>().ui = ui;
    }

    /// <summary>
    /// The asset name and nodeId take the same id. The replies are copied into a new list, so a
    /// node with no replies gets an empty list rather than null.
    /// </summary>
    private static DialogueNodeSO Node(string id, string speaker, string line, params DialogueChoiceData[] replies)
    {
        DialogueNodeSO node = ScriptableObject.CreateInstance<DialogueNodeSO>();
        node.name = node.nodeId = id;
        node.speakerName = speaker;
        node.bodyText = line;
        node.choices = new List<DialogueChoiceData>(replies);
        return node;
    }

    /// <summary>
    /// Both optional arguments have defaults, so with no next node and closes left false, a reply
    /// only carries its label. For example, Reply("Not tonight.", closes: true) has no next node
    /// and closes the dialogue.
    /// </summary>
    private static DialogueChoiceData Reply(string label, DialogueNodeSO next = null, bool closes = false)
    {
        return new DialogueChoiceData { label = label, nextNode = next, closesDialogue = closes };
    }

    // ---------------- the door ----------------

    private static void BuildDoor()
    {
        GameObject root = Root("Door");
        // The box below is 0.2 deep and centred on the root. It is 2.4 tall and lifted by 1.2, so
        // the door stands on the floor at y 0 and reaches y 2.4.
        root.transform.position = new Vector3(0f, 0f, 6f);
        door = root.AddComponent<DoorController>();
        root.AddComponent<CardVendorController>();
        Box(root, new Vector3(1.4f, 2.4f, 0.2f), new Vector3(0f, 1.2f, 0f));
        DoorInteractable interactable = root.AddComponent<DoorInteractable>();
        interactable.doorController = door;
        root.AddComponent<DoorWorldRaycaster>();

        // Both camera points are local to the door root, so they sit in front of it on the
        // player's side. The interaction point is 1.4 back at eye height; the grille point is 0.35
        // back and slightly higher.
        door.interactionCameraPoint = Point(root.transform, "Door Camera Point", new Vector3(0f, 1.6f, -1.4f));
        door.grilleCameraPoint = Point(root.transform, "Grille Camera Point", new Vector3(0f, 1.7f, -0.35f));
        door.fallbackActorPrefab = SceneFile.Prefab("Visitor Body");

        // The leaf turns on its hinge; the knock shakes a layer on it, where the eye sits too.
        GameObject visualsObject = Child(root.transform, "Door Visuals");
        DoorVisualController visuals = visualsObject.AddComponent<DoorVisualController>();
        door.doorVisuals = visuals;
        SceneFile.Set(visuals, "doorPeekCue", Cue("Door Peek", 0.4f, AudioBusType.SFX));
        SceneFile.Set(visuals, "doorOpenCue", Cue("Door Open", 0.6f, AudioBusType.SFX));
        SceneFile.Set(visuals, "doorCloseCue", Cue("Door Close", 0.5f, AudioBusType.SFX));
        SceneFile.Set(visuals, "knockCue", Cue("Knock", 0.3f, AudioBusType.SFX));
        visuals.doorPivot = Child(visualsObject.transform, "Door Leaf").transform;
        // The knock layer is a child of the leaf, and the eye is a child of the knock layer. The
        // eye therefore moves with both the knock shake and the swinging leaf.
        visuals.knockLayer = Child(visuals.doorPivot, "Knock Layer").transform;
        Point(visuals.knockLayer, "Door Eye", new Vector3(0f, 1.85f, -0.12f)).gameObject.AddComponent<DoorEyeFollowOneAxis>();

        // Anchors with positive local z lie beyond the door, away from the start room. The
        // accepted anchor, at -1.2, lies on the player's side.
        visuals.silhouetteAnchor = Point(visualsObject.transform, "Silhouette Anchor", new Vector3(0f, 0f, 0.8f));
        visuals.peekAnchor = Point(visualsObject.transform, "Peek Anchor", new Vector3(0.3f, 0f, 0.6f));
        visuals.grilleInspectionAnchor = Point(visualsObject.transform, "Grille Anchor", new Vector3(0f, 0f, 0.5f));
        visuals.acceptedAnchor = Point(visualsObject.transform, "Accepted Anchor", new Vector3(0f, 0f, -1.2f));
        // The shown hand point, at -0.15, sits just in front of the door face. The hidden one, at
        // 0.5, sits behind it.
        visuals.merchantHandVisibleAnchor = Point(visualsObject.transform, "Merchant Hand Shown", new Vector3(0.3f, 1.2f, -0.15f));
        visuals.merchantHandHiddenAnchor = Point(visualsObject.transform, "Merchant Hand Hidden", new Vector3(0.3f, 1.2f, 0.5f));
        visuals.chainFreeHangObject = Child(visualsObject.transform, "Chain Hanging");
        visuals.chainTautObject = Child(visualsObject.transform, "Chain Taut");
        visuals.chainRemovedObject = Child(visualsObject.transform, "Chain Off");

        Transform candle = Point(root.transform, "Door Candle", new Vector3(-0.8f, 1f, -0.4f));
        GameObject flame = Child(candle, "Candle Light");
        flame.AddComponent<Light>();
        // The candle's light starts off; doorUI receives this same object through BuildDoorPanel.
        flame.SetActive(false);

        Transform dagger = Point(root.transform, "Door Dagger", new Vector3(0.8f, 1f, -0.4f));
        DoorDaggerInspectVisual daggerVisual = dagger.gameObject.AddComponent<DoorDaggerInspectVisual>();
        daggerVisual.defaultKnifeVisual = Child(dagger, "Knife");
        daggerVisual.inspectKnifeVisual = Child(dagger, "Knife Drawn");
        // There is one blood visual for each of the four blood types this file assigns to
        // visitors: red, black, white and green.
        daggerVisual.redBloodVisual = Child(dagger, "Red Blood");
        daggerVisual.blackBloodVisual = Child(dagger, "Black Blood");
        daggerVisual.whiteBloodVisual = Child(dagger, "White Blood");
        daggerVisual.greenBloodVisual = Child(dagger, "Green Blood");

        BuildDoorPanel(root.transform, interactable, flame);
    }

    /// <summary>
    /// The door's world-space panel, shown while the player stands at the door: who is there, what the
    /// last action found, and the world buttons in a row before the door (the handle beside them).
    /// </summary>
    private static void BuildDoorPanel(Transform doorRoot, DoorInteractable interactable, GameObject candleLight)
    {
        GameObject panel = Panel(doorRoot, "Door Panel");
        // The panel hangs 1.3 up and 0.3 toward the player, in front of the door leaf.
        panel.transform.localPosition = new Vector3(0f, 1.3f, -0.3f);
        panel.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        doorUI = panel.AddComponent<DoorUI>();
        doorUI.visitorNameText = Text(panel.transform, "Visitor Name", "");
        doorUI.statusText = Text(panel.transform, "Door Status", "");
        doorUI.candleLight = candleLight;
        doorSeatPanel = Panel(panel.transform, "Seat Panel");
        doorSeatPanel.SetActive(false);
        doorUI.seatPanel = doorSeatPanel;

        DoorWorldButtonsPresenter presenter = panel.AddComponent<DoorWorldButtonsPresenter>();
        // The seven action buttons sit 0.3 apart, from -0.9 to 0.9. Each box is 0.2 wide, which
        // leaves a 0.1 gap between neighbours.
        presenter.peekButton = DoorButton(panel.transform, "Peek Button", DoorWorldActionButton.DoorAction.Peek, new Vector3(-0.9f, 0f, 0f));
        presenter.candleButton = DoorButton(panel.transform, "Candle Button", DoorWorldActionButton.DoorAction.Candle, new Vector3(-0.6f, 0f, 0f));
        presenter.toggleChainButton = DoorButton(panel.transform, "Chain Button", DoorWorldActionButton.DoorAction.ToggleChain, new Vector3(-0.3f, 0f, 0f));
        presenter.openButton = DoorButton(panel.transform, "Open Button", DoorWorldActionButton.DoorAction.Open, new Vector3(0f, 0f, 0f));
        presenter.rejectButton = DoorButton(panel.transform, "Reject Button", DoorWorldActionButton.DoorAction.Reject, new Vector3(0.3f, 0f, 0f));
        presenter.trapButton = DoorButton(panel.transform, "Trap Button", DoorWorldActionButton.DoorAction.Trap, new Vector3(0.6f, 0f, 0f));
        presenter.daggerButton = DoorButton(panel.transform, "Dagger Button", DoorWorldActionButton.DoorAction.Dagger, new Vector3(0.9f, 0f, 0f));
        // The handle is a button like the others but is not stored on the presenter. It sits up
        // and to the right of the row, 0.15 toward the door.
        DoorButton(panel.transform, "Door Handle", DoorWorldActionButton.DoorAction.MainHandle, new Vector3(0.45f, 0.35f, 0.15f));

        // A scene panel starts hidden; the door interaction shows it once the camera is there.
        panel.SetActive(false);
        // The interactable keeps the panel object itself, so it can show and hide the panel that
        // is hidden above.
        interactable.doorUIInstance = panel;
    }

    private static DoorWorldActionButton DoorButton(Transform panel, string name, DoorWorldActionButton.DoorAction action, Vector3 localPosition)
    {
        // The name becomes the child's name, and the position is local to the panel.
        GameObject go = Point(panel, name, localPosition).gameObject;
        Box(go, new Vector3(0.2f, 0.12f, 0.05f));
        DoorWorldActionButton button = go.AddComponent<DoorWorldActionButton>();
        button.action = action;
        // The hover outline is a separate child, distinct from the button's own box.
        button.hoverOutlineObject = Child(go.transform, "Outline");
        return button;
    }

    // ---------------- visitors of the days ----------------

    private static void BuildVisitorSchedule()
    {
        // "Who are you?" leads to the vera_who node; "Not tonight." ends the conversation without
        // a next node.
        VisitorData vera = Visitor("vera", "Old Vera", VisitorBloodType.Red,
            Node("vera_first", "Old Vera", "Open up, dear, the night bites. I only want a warm seat.",
                Reply("Who are you?", Node("vera_who", "Old Vera", "I sew the village's shrouds. Everyone comes to me sooner or later.",
                    Reply("Wait there."))),
                Reply("Not tonight.", closes: true)),
            Node("vera_repeat", "Old Vera", "Still cold out here, dear.", Reply("Patience.")),
            Node("vera_seated", "Old Vera", "A fine chair. Thank you.", Reply("Rest.")));

        VisitorData pale = Visitor("pale_guest", "The Pale Guest", VisitorBloodType.White,
            Node("pale_first", "The Pale Guest", "Good evening. I was told the host here is generous.",
                Reply("Who told you?", Node("pale_who", "The Pale Guest", "The one on your ceiling.", Reply("Of course."))),
                Reply("Go away.", closes: true)),
            Node("pale_repeat", "The Pale Guest", "I am still here.", Reply("I see.")),
            Node("pale_seated", "The Pale Guest", "Comfortable enough.", Reply("Good.")));

        VisitorData horned = Visitor("horned_man", "The Horned Man", VisitorBloodType.Black,
            Node("horned_first", "The Horned Man", "Mind the horns when you open.", Reply("I will.")),
            Node("horned_repeat", "The Horned Man", "Well?", Reply("Wait.")),
            Node("horned_seated", "The Horned Man", "Hm.", Reply("Hm.")));
        horned.hasHorns = true;

        VisitorData moth = Visitor("moth_girl", "The Moth Girl", VisitorBloodType.Green,
            Node("moth_first", "The Moth Girl", "Is there a candle in there?", Reply("There is.")),
            Node("moth_repeat", "The Moth Girl", "The light, please.", Reply("Soon.")),
            Node("moth_seated", "The Moth Girl", "So warm.", Reply("Stay.")));
        moth.canFly = true;
        moth.hasWings = true;

        // On the first day, Vera and the Pale Guest are fixed, and the Horned Man and the Moth
        // Girl form the random pool. The day-end builder adds Vera to index 1's fixed visitors, so
        // this second day must exist before it runs.
        visitorManager.daySchedule.Add(new VisitorDay
        {
            fixedVisitors = new List<VisitorData> { vera, pale },
            randomPool = new List<VisitorData> { horned, moth }
        });
        visitorManager.daySchedule.Add(new VisitorDay
        {
            fixedVisitors = new List<VisitorData> { horned },
            randomPool = new List<VisitorData> { vera, pale, moth }
        });
    }

    /// <summary>
    /// A visitor at the door (the traders too): a blank silhouette and a blank body.
    /// </summary>
    private static VisitorData Visitor(string id, string displayName, VisitorBloodType blood)
    {
        VisitorData data = ScriptableObject.CreateInstance<VisitorData>();
        // The asset name and visitorId share the id, which is the key that later lookups match on.
        data.name = data.visitorId = id;
        data.displayName = displayName;
        data.bloodType = blood;
        // Prefab names come from the display name; for example, "Old Vera" yields "Old Vera
        // Silhouette" and "Old Vera".
        data.silhouettePrefab = SceneFile.Prefab(displayName + " Silhouette");
        data.actorPrefab = SceneFile.Prefab(displayName);
        data.actorPrefab.AddComponent<VisitorActor>();
        // Registering here is what lets visitors.Find locate this data by id.
        visitors.Add(data);
        return data;
    }

    /// <summary>
    /// A visitor one talks to: its body takes a collider and a dialogue source holding its nodes.
    /// </summary>
    private static VisitorData Visitor(string id, string displayName, VisitorBloodType blood, DialogueNodeSO first, DialogueNodeSO repeat, DialogueNodeSO seated)
    {
        VisitorData data = Visitor(id, displayName, blood);
        // The dialogue nodes end up on the actor prefab, not on the VisitorData.
        Talker(data.actorPrefab, first, repeat, seated);
        return data;
    }

    /// <summary>
    /// A body one talks to: a collider (off while shown at the door) and a dialogue source holding
    /// its nodes.
    /// </summary>
    private static DialogueParticipantSource Talker(GameObject actor, DialogueNodeSO first, DialogueNodeSO repeat, DialogueNodeSO seated)
    {
        // The collider box is 1.8 tall and lifted by 0.9, so it spans from the feet at y 0 to y
        // 1.8.
        Box(actor, new Vector3(0.5f, 1.8f, 0.5f), new Vector3(0f, 0.9f, 0f));
        // The dialogue source sits on a "Dialogue" child rather than on the body. A null first
        // node is passed through unchanged.
        DialogueParticipantSource source = Child(actor.transform, "Dialogue").AddComponent<DialogueParticipantSource>();
        source.firstEncounterNode = first;
        source.repeatEncounterNode = repeat;
        source.seatedNode = seated;
        return source;
    }

    // ---------------- the spider ----------------

    private static void BuildSpider()
    {
        GameObject prefab = SceneFile.Prefab("Spider Assistant");
        SpiderAssistantVisual visual = prefab.AddComponent<SpiderAssistantVisual>();
        // Exactly four legs are made, named "Leg 1" to "Leg 4", and their array order is the
        // reveal order.
        visual.legsInRevealOrder = new GameObject[4];
        for (int i = 0; i < 4; i++)
            visual.legsInRevealOrder[i] = Child(prefab.transform, "Leg " + (i + 1));
        visual.body = Child(prefab.transform, "Body");
        visual.dialogueSource = prefab.AddComponent<DialogueParticipantSource>();

        SpiderAssistantManager spider = Root("SpiderAssistantManager").AddComponent<SpiderAssistantManager>();
        spider.spiderPrefab = visual;
        // The anchor lies at z 2.5, inside the start room, and at y 3.3, just under the ceiling
        // zone built below.
        spider.startRoomAnchor = Point(spider.transform, "Spider Anchor", new Vector3(0f, 3.3f, 2.5f));

        DialogueNodeSO tips = Node("spider_tips", "Spider", "Peek before you open, and let the dagger taste them while the door is ajar. The chain keeps it from opening all the way.",
            Reply("I will."));
        // Both replies lead to the tips node. The second reply also has closes set to true.
        DialogueNodeSO who = Node("spider_who", "Spider", "Your housekeeper, master. Eight legs, one ceiling, all the gossip.",
            Reply("Any advice?", tips),
            Reply("Let them come, then.", tips, closes: true));
        // The intro leads to the "who" node only through "Who are you?"; "Later." has neither a
        // next node nor the close flag.
        spider.introNode = Node("spider_intro", "Spider", "There you are, master! Guests will knock tonight. Look them over well before you let anyone in.",
            Reply("Who are you?", who),
            Reply("Later."));
        spider.afterFirstDayNode = Node("spider_after_day", "Spider", "You made it through a day. The hall feels warmer already.", Reply("Thank you."));
        spider.defaultNode = Node("spider_default", "Spider", "Need something, master?", Reply("No."));

        GameObject canvas = Canvas("Spider Whisper");
        SpiderWhisperUI whisper = canvas.AddComponent<SpiderWhisperUI>();
        whisper.root = Panel(canvas.transform, "Whisper");
        whisper.canvasGroup = whisper.root.AddComponent<CanvasGroup>();
        whisper.textLabel = Text(whisper.root.transform, "Whisper Text", "");
        spider.whisperUI = whisper;
        spider.firstExitWhisper = "Master... master, it's me, up here, on the ceiling.";
        // These reminders are separate from firstExitWhisper, which is the spider's first line
        // when the player leaves.
        spider.reminderWhispers = new List<string> { "Psst... look up, master.", "Up here... on the ceiling..." };

        GameObject exit = Root("Start Room Exit");
        exit.transform.position = new Vector3(0f, 1f, 3f);
        // The trigger covers x -4 to 4, y 0 to 2 and z 2.8 to 3.2, which is a slab across the room
        // at its z 3 boundary.
        Box(exit, new Vector3(8f, 2f, 0.4f));
        exit.AddComponent<SpiderStartRoomExitTrigger>();

        GameObject ceiling = Root("Spider Ceiling Zone");
        ceiling.transform.position = new Vector3(0f, 3.5f, 2.5f);
        // The zone covers x -4 to 4, y 3.4 to 3.6 and z -1 to 6, from behind the start point up to
        // the door.
        Box(ceiling, new Vector3(8f, 0.2f, 7f));
        ceiling.AddComponent<SpiderCeilingGazeZone>().room = SpiderAssistantRoom.StartRoomCeiling;
    }
}
