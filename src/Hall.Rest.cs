using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The rest of the hall: idle-animated decorations on the back shelf, the crystal reserve the combat
/// bars borrow from, and the dropdown sample panel.
/// </summary>
public static partial class Hall
{
    static partial void BuildRest()
    {
        BuildIdleDecorations();
        BuildCrystalReserve();
        BuildDropdownSample();
    }

    // ---------------- idle decorations ----------------

    /// <summary>
    /// Blank placeholders on a shelf behind the player's start, each with its idle animation.
    /// </summary>
    private static void BuildIdleDecorations()
    {
        GameObject shelf = Root("Back Shelf");
        shelf.transform.position = new Vector3(0f, 2f, -4.5f);

        GameObject owl = Decoration(shelf.transform, "Owl Statue", -2.4f);
        SceneFile.Set(owl.AddComponent<IdleBlink>(), "closedEyesObjects", new List<GameObject> { Child(owl.transform, "Closed Eyes") });

        GameObject candle = Decoration(shelf.transform, "Candle", -1.8f);
        SceneFile.Set(candle.AddComponent<IdleReverseBlink>(), "visibleObjects", new List<GameObject> { Child(candle.transform, "Flame") });

        Decoration(shelf.transform, "Hanging Charm", -1.2f).AddComponent<IdleBob>();
        Decoration(shelf.transform, "Hanging Bell", -0.6f).AddComponent<IdleBobWithOffset>();
        Decoration(shelf.transform, "Lantern", 0f).AddComponent<IdleSideBob>();
        Decoration(shelf.transform, "Pendulum", 0.6f).AddComponent<IdleSideMove>();
        Decoration(shelf.transform, "Wind Chime", 1.2f).AddComponent<IdleRotate>();
        Decoration(shelf.transform, "Breathing Sack", 1.8f).AddComponent<IdleScaleBreath>();

        GameObject moth = Decoration(shelf.transform, "Moth", 2.4f);
        List<GameObject> wings = new List<GameObject>();
        for (int i = 0; i < 3; i++)
            wings.Add(Child(moth.transform, "Wings " + i));
        SceneFile.Set(moth.AddComponent<IdleVisualCycle>(), "visuals", wings);

        Decoration(shelf.transform, "Sunflower Head", 3f).AddComponent<SunflowerHeadIdlePunchy>();
    }

    private static GameObject Decoration(Transform shelf, string name, float x)
    {
        return Point(shelf, name, new Vector3(x, 0f, 0f)).gameObject;
    }

    // ---------------- crystal reserve ----------------

    /// <summary>
    /// Crystals resting in a bowl behind the start, lent to the player's health bar while it shows.
    /// </summary>
    private static void BuildCrystalReserve()
    {
        GameObject bowl = Root("Crystal Reserve");
        bowl.transform.position = new Vector3(3f, 1.2f, -4f);
        SceneFile.Set(bowl.AddComponent<SceneCrystalReserveSource>(), "reserveId", PlayerHpReserveId);

        for (int i = 0; i < 8; i++)
            Crystal(Point(bowl.transform, "Reserve Crystal " + i, new Vector3((i % 4) * 0.15f, 0f, (i / 4) * 0.15f)).gameObject);
    }

    // ---------------- dropdown sample ----------------

    /// <summary>
    /// Two dropdowns, one with a placeholder (nothing chosen at first), and a button that writes
    /// their values.
    /// </summary>
    private static void BuildDropdownSample()
    {
        GameObject canvas = Canvas("Dropdown Sample");
        DropdownSample sample = canvas.AddComponent<DropdownSample>();
        SceneFile.Set(sample, "text", Text(canvas.transform, "Dropdown Sample Result", ""));
        SceneFile.Set(sample, "dropdownWithoutPlaceholder", Dropdown(canvas.transform, "Dropdown Without Placeholder", false));
        SceneFile.Set(sample, "dropdownWithPlaceholder", Dropdown(canvas.transform, "Dropdown With Placeholder", true));
        Button(canvas.transform, "Dropdown Sample Button", "Show Selection").onClick.AddListener(sample.OnButtonClick);
    }

    private static TMP_Dropdown Dropdown(Transform parent, string name, bool withPlaceholder)
    {
        GameObject go = Panel(parent, name);
        go.AddComponent<Image>();
        TMP_Dropdown dropdown = go.AddComponent<TMP_Dropdown>();
        foreach (string option in new[] { "Red", "Green", "Blue" })
            dropdown.options.Add(new TMP_Dropdown.OptionData(option));
        if (withPlaceholder)
        {
            dropdown.placeholder = Text(go.transform, "Placeholder", "Select...");
            dropdown.SetValueWithoutNotify(-1);
        }
        return dropdown;
    }
}
