using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// The start: builds the hall the way the scene holds it — the objects with their components and
/// serialized fields, and the content assets — then brings them to life together, as a scene load
/// does (every object is in place before the first Awake).
/// </summary>
public static partial class Hall
{
    private static readonly List<GameObject> roots = new List<GameObject>();

    [RuntimeInitializeOnLoadMethod]
    public static void Build()
    {
        roots.Clear();

        BuildAudio();
        Transform head = BuildPlayer();
        BuildCamera(head);
        BuildWalls();
        BuildHud();
        BuildPauseMenu();
        BuildRecipeBook();
        BuildWorldItems();
        BuildVisitorsAndDoor();
        BuildSeatsAndTrap();
        BuildCombat();
        BuildMerchants();
        BuildDayEnd();
        BuildRest();

        foreach (GameObject root in roots)
            root.SetActive(true);
        Debug.Log("[Hall] Built");
    }

    // Each part of the game adds its objects in its own file (Hall.Door.cs, Hall.Seats.cs, ...).
    static partial void BuildVisitorsAndDoor();
    static partial void BuildSeatsAndTrap();
    static partial void BuildCombat();
    static partial void BuildMerchants();
    static partial void BuildDayEnd();
    static partial void BuildRest();

    // ---------------- audio ----------------

    private static SoundCue footstepCue;
    private static SoundCue uiClickCue;

    private static void BuildAudio()
    {
        footstepCue = Cue("Footstep", 0.1f, AudioBusType.SFX);
        uiClickCue = Cue("UI Click", 0.1f, AudioBusType.UI);

        GameObject go = Root("AudioManager");
        AudioMixer mixer = new AudioMixer { name = "Main Mixer" };
        AudioManager audio = go.AddComponent<AudioManager>();
        SceneFile.Set(audio, "mixer", mixer);
        foreach (string group in new[] { "master", "music", "sfx", "ui", "ambient" })
            SceneFile.Set(audio, group + "Group", new AudioMixerGroup(mixer) { name = group });
        SceneFile.Set(audio, "musicSourceA", Child(go.transform, "Music A").AddComponent<AudioSource>());
        SceneFile.Set(audio, "musicSourceB", Child(go.transform, "Music B").AddComponent<AudioSource>());
        SceneFile.Set(audio, "uiSource", Child(go.transform, "UI Source").AddComponent<AudioSource>());
        SceneFile.Set(audio, "ambientSource", Child(go.transform, "Ambient Source").AddComponent<AudioSource>());

        GameObject pooled = SceneFile.Prefab("Pooled Audio Source");
        SceneFile.Set(audio, "pooledSourcePrefab", pooled.AddComponent<PooledAudioSource>());
    }

    // ---------------- player and camera ----------------

    private static Transform BuildPlayer()
    {
        GameObject player = Root("Player");
        player.tag = "Player";
        CharacterController cc = player.AddComponent<CharacterController>();
        cc.center = new Vector3(0f, 1f, 0f);
        cc.height = 2f;
        cc.radius = 0.35f;
        player.AddComponent<PlayerInputReader>();
        player.AddComponent<PlayerStateMachine>();
        PlayerMotor motor = player.AddComponent<PlayerMotor>();
        SceneFile.Set(motor, "footstepCue", footstepCue);

        return Point(player.transform, "Head", new Vector3(0f, 1.6f, 0f));
    }

    private static void BuildCamera(Transform head)
    {
        GameObject go = Root("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = head.position;
        go.AddComponent<Camera>();
        CameraController controller = go.AddComponent<CameraController>();
        SceneFile.Set(controller, "followTarget", head);
    }

    // ---------------- HUD ----------------

    private static void BuildHud()
    {
        GameObject canvas = Canvas("HUD");
        CenterPromptUI prompt = canvas.AddComponent<CenterPromptUI>();
        SceneFile.Set(prompt, "defaultDot", Text(canvas.transform, "Dot", "•").gameObject);
        SceneFile.Set(prompt, "interactPrompt", Text(canvas.transform, "Interact Prompt", "[E] Interact").gameObject);
        SceneFile.Set(prompt, "dragPrompt", Text(canvas.transform, "Drag Prompt", "[LMB] Drag").gameObject);
    }

    private static void BuildPauseMenu()
    {
        GameObject canvas = Canvas("Pause Menu");
        PauseMenuController pause = canvas.AddComponent<PauseMenuController>();
        SceneFile.Set(pause, "buttonClickCue", uiClickCue);

        GameObject root = Panel(canvas.transform, "Pause Menu Root");
        SceneFile.Set(pause, "pauseMenuRoot", root);
        Text(root.transform, "Title", "Paused");
        SceneFile.Set(pause, "continueButton", Button(root.transform, "Continue Button", "Continue"));
        SceneFile.Set(pause, "exitButton", Button(root.transform, "Exit Button", "Exit"));
        foreach (string bus in new[] { "master", "music", "sfx", "ui", "ambient" })
        {
            SceneFile.Set(pause, bus + "Slider", Slider(root.transform, bus + " Volume"));
            SceneFile.Set(pause, bus + "ValueText", Text(root.transform, bus + " Value", ""));
        }

        GameObject confirm = Panel(canvas.transform, "Exit Confirm");
        SceneFile.Set(pause, "exitConfirmRoot", confirm);
        Text(confirm.transform, "Question", "Quit the game?");
        SceneFile.Set(pause, "exitYesButton", Button(confirm.transform, "Exit Yes Button", "Yes"));
        SceneFile.Set(pause, "exitNoButton", Button(confirm.transform, "Exit No Button", "No"));
    }

    // ---------------- hall objects ----------------

    /// <summary>
    /// The room's walls around all the hall holds (x -4 to 11, z -13 to 6): the door wall stands
    /// either side of the door, in line with its face.
    /// </summary>
    private static void BuildWalls()
    {
        Wall("Left Wall", new Vector3(-4.1f, 2f, -3.5f), new Vector3(0.2f, 4f, 19.4f));
        Wall("Right Wall", new Vector3(11.1f, 2f, -3.5f), new Vector3(0.2f, 4f, 19.4f));
        Wall("Back Wall", new Vector3(3.5f, 2f, -13.1f), new Vector3(15.4f, 4f, 0.2f));
        Wall("Door Wall Left", new Vector3(-2.45f, 2f, 6f), new Vector3(3.5f, 4f, 0.2f));
        Wall("Door Wall Right", new Vector3(5.95f, 2f, 6f), new Vector3(10.5f, 4f, 0.2f));
    }

    private static void Wall(string name, Vector3 position, Vector3 size)
    {
        GameObject wall = Root(name);
        wall.transform.position = position;
        Box(wall, size);
    }

    private static void BuildRecipeBook()
    {
        GameObject book = Root("Recipe Book");
        book.transform.position = new Vector3(-2f, 1.5f, 0f);
        Box(book, new Vector3(0.5f, 0.4f, 0.6f));
        InspectBookObject inspect = book.AddComponent<InspectBookObject>();
        inspect.cameraPoint = Point(book.transform, "Book Camera Point", new Vector3(0.6f, 0.4f, 0f), new Vector3(-0.6f, -0.4f, 0f));
    }

    /// <summary>
    /// The goat skull on the side table: carried with the drag button, it knocks when it is dropped
    /// or thrown.
    /// </summary>
    private static void BuildWorldItems()
    {
        GameObject table = Root("Side Table");
        table.transform.position = new Vector3(2f, 0.75f, 0f);
        Box(table, new Vector3(1f, 1.5f, 1f));

        GameObject skull = Root("Goat Skull");
        skull.transform.position = new Vector3(2f, 1.65f, 0f);
        Carriable(skull, Vector3.one * 0.3f);
        SceneFile.Set(skull.AddComponent<ImpactSoundOnCollision>(), "impactCue", Cue("Skull Impact", 0.1f, AudioBusType.SFX));
    }

    // ---------------- building blocks ----------------

    /// <summary>
    /// A scene root, kept inactive until the whole hall is built.
    /// </summary>
    private static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    private static GameObject Child(Transform parent, string name, params System.Type[] components)
    {
        GameObject go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static GameObject Canvas(string name)
    {
        GameObject go = Root(name);
        go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        return go;
    }

    /// <summary>
    /// A UI object: a child with a RectTransform.
    /// </summary>
    private static GameObject Panel(Transform parent, string name)
    {
        return Child(parent, name, typeof(RectTransform));
    }

    /// <summary>
    /// A UI prefab asset: its root has a RectTransform.
    /// </summary>
    private static GameObject UiPrefab(string name)
    {
        GameObject prefab = SceneFile.Prefab(name);
        prefab.AddComponent<RectTransform>();
        return prefab;
    }

    private static TextMeshProUGUI Text(Transform parent, string name, string text)
    {
        TextMeshProUGUI label = Child(parent, name).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static Button Button(Transform parent, string name, string label)
    {
        return Button(Panel(parent, name), label);
    }

    /// <summary>
    /// Makes a UI object a button with the given label; with no label the caller writes its own
    /// texts.
    /// </summary>
    private static Button Button(GameObject go, string label)
    {
        go.AddComponent<Image>();
        if (label != null)
            Text(go.transform, "Label", label);
        return go.AddComponent<Button>();
    }

    private static Slider Slider(Transform parent, string name)
    {
        return Panel(parent, name).AddComponent<Slider>();
    }

    private static Image Image(Transform parent, string name)
    {
        return Panel(parent, name).AddComponent<Image>();
    }

    /// <summary>
    /// An empty object at a local position, facing the given local direction when one is given.
    /// </summary>
    private static Transform Point(Transform parent, string name, Vector3 localPosition, Vector3? forward = null)
    {
        Transform point = Child(parent, name).transform;
        point.localPosition = localPosition;
        if (forward.HasValue)
            point.localRotation = Quaternion.LookRotation(forward.Value, Vector3.up);
        return point;
    }

    private static BoxCollider Box(GameObject go, Vector3 size, Vector3 center = default, bool trigger = false)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>
    /// Something the player carries with the drag button: a box of the given size with a rigidbody.
    /// </summary>
    private static DraggableObject Carriable(GameObject go, Vector3 size)
    {
        Box(go, size);
        go.AddComponent<Rigidbody>();
        return go.AddComponent<DraggableObject>();
    }

    /// <summary>
    /// A crystal of the combat bars: filled and empty looks under a visual root.
    /// </summary>
    private static DiegeticCrystalUnit Crystal(GameObject go)
    {
        DiegeticCrystalUnit unit = go.AddComponent<DiegeticCrystalUnit>();
        Transform visual = Child(go.transform, "Visual").transform;
        SceneFile.Set(unit, "visualRoot", visual);
        SceneFile.Set(unit, "filledVisual", Child(visual, "Filled"));
        SceneFile.Set(unit, "emptyVisual", Child(visual, "Empty"));
        return unit;
    }

    /// <summary>
    /// A sound cue with one silent clip of the given length.
    /// </summary>
    private static SoundCue Cue(string name, float seconds, AudioBusType bus)
    {
        SoundCue cue = ScriptableObject.CreateInstance<SoundCue>();
        cue.name = name;
        SceneFile.Set(cue, "clips", new[] { AudioClip.Create(name, Mathf.RoundToInt(44100 * seconds), 1, 44100, false) });
        SceneFile.Set(cue, "bus", bus);
        return cue;
    }
}
