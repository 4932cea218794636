// Stand-in for the Unity player: runs the game's start ([RuntimeInitializeOnLoadMethod]), the frame loop (frames of
// 1/60 s), keyboard and mouse (fed through InputFeed), the UI event system (clicks on uGUI buttons, slider drags,
// dropdown choices) and a text "screen" of what is shown. Commands are typed on standard input, one a line (or read from a file through <).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class UnityPlayer
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Starts the game afresh: clears the scene and the input, runs the start methods and one
    /// frame.
    /// </summary>
    public static void Boot()
    {
        PlayerLoop.Reset();
        InputFeed.Reset();
        PlayerLoop.RunStartMethods(typeof(AudioManager).Assembly);
        PlayerLoop.Step();
    }

    /// <summary>
    /// Runs one command line; returns what it prints (empty for commands that print nothing).
    /// </summary>
    public static string Execute(string line)
    {
        line = (line ?? "").Trim();
        if (line.Length == 0 || line.StartsWith("#")) return "";
        int sp = line.IndexOfAny(new[] { ' ', '\t' });
        string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
        string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        string[] args = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

        switch (cmd)
        {
            case "wait":
                if (args.Length != 1 || !Num(args[0], out float secs)) return "usage: wait <seconds>";
                PlayerLoop.Run(secs);
                return "";
            case "key":
            {
                float hold = PlayerLoop.FrameTime;
                if (args.Length < 1 || args.Length > 2 || (args.Length == 2 && !Num(args[1], out hold))) return "usage: key <key> [seconds]";
                if (!InputFeed.SetKey(args[0], true)) return "unknown key: " + args[0];
                PlayerLoop.Run(hold);
                InputFeed.SetKey(args[0], false);
                PlayerLoop.Step();
                return "";
            }
            case "down":
            case "up":
                if (args.Length != 1) return "usage: " + cmd + " <key>";
                if (!InputFeed.SetKey(args[0], cmd == "down")) return "unknown key: " + args[0];
                PlayerLoop.Step();
                return "";
            case "look":
            {
                if (args.Length != 2 || !Num(args[0], out float dx) || !Num(args[1], out float dy)) return "usage: look <dx> <dy>";
                InputFeed.MoveMouse(new Vector2(dx, dy));
                PlayerLoop.Step();
                return "";
            }
            case "pointer":
            {
                if (args.Length != 2 || !Num(args[0], out float x) || !Num(args[1], out float y)) return "usage: pointer <x> <y>";
                InputFeed.SetMousePosition(new Vector2(x, y));
                PlayerLoop.Step();
                return "";
            }
            case "aim":
                return Aim(rest);
            case "click":
                InputFeed.SetMouseButton(0, true);
                PlayerLoop.Step();
                InputFeed.SetMouseButton(0, false);
                PlayerLoop.Step();
                return "";
            case "mousedown":
            case "mouseup":
                InputFeed.SetMouseButton(0, cmd == "mousedown");
                PlayerLoop.Step();
                return "";
            case "scroll":
            {
                if (args.Length != 1 || !Num(args[0], out float dy)) return "usage: scroll <dy>";
                InputFeed.Scroll(new Vector2(0f, dy));
                PlayerLoop.Step();
                return "";
            }
            case "ui":
                return ClickButton(rest);
            case "slider":
                return SetSlider(args);
            case "dropdown":
                return ChooseOption(args);
            case "screen":
                return ScreenText();
            case "quit":
                return "";
            default:
                return "unknown command: " + cmd;
        }
    }

    static bool Num(string s, out float value) => float.TryParse(s, NumberStyles.Float, Inv, out value);

    static string Aim(string name)
    {
        if (name.Length == 0) return "usage: aim <object>";
        var go = GameObject.Find(name)
            ?? Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None)
                .FirstOrDefault(g => string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase));
        if (go == null) return "no such object: " + name;
        var cam = Camera.main;
        if (cam == null) return "no camera";
        var col = go.GetComponent<Collider>();
        var p = cam.WorldToScreenPoint(col != null ? col.bounds.center : go.transform.position);
        if (p.z <= 0f) return "behind the camera: " + name;
        InputFeed.SetMousePosition(new Vector2(p.x, p.y));
        PlayerLoop.Step();
        return "";
    }

    static string ClickButton(string name)
    {
        if (name.Length == 0) return "usage: ui <button>";
        var matches = Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
            .Where(b => Visible(b) && (Same(b.gameObject.name, name) || Same(Label(b), name))).ToList();
        var button = matches.FirstOrDefault(b => b.IsInteractable());
        if (button == null) return matches.Count > 0 ? "button not interactable: " + name : "no such button: " + name;
        // The click is handed straight to the button and never passes the event system's raycast,
        // so an element drawn over the button, which would catch a real click in Unity, does not
        // stop it here; only Visible and IsInteractable decide whether it is pressed.
        button.OnPointerClick(new PointerEventData(null));
        PlayerLoop.Step();
        return "";
    }

    static string SetSlider(string[] args)
    {
        if (args.Length < 2 || !Num(args[args.Length - 1], out float value)) return "usage: slider <name> <value>";
        string name = string.Join(" ", args.Take(args.Length - 1));
        var slider = Object.FindObjectsByType<Slider>(FindObjectsSortMode.None).FirstOrDefault(s => Visible(s) && Same(s.gameObject.name, name));
        if (slider == null) return "no such slider: " + name;
        slider.value = value;
        PlayerLoop.Step();
        return "";
    }

    static string ChooseOption(string[] args)
    {
        if (args.Length < 2) return "usage: dropdown <name> <option>";
        string name = string.Join(" ", args.Take(args.Length - 1));
        var dropdown = Object.FindObjectsByType<TMP_Dropdown>(FindObjectsSortMode.None).FirstOrDefault(d => Visible(d) && Same(d.gameObject.name, name));
        if (dropdown == null) return "no such dropdown: " + name;
        int index = dropdown.options.FindIndex(o => Same(o.text, args[args.Length - 1]));
        if (index < 0) return "no such option: " + args[args.Length - 1];
        dropdown.value = index;
        PlayerLoop.Step();
        return "";
    }

    static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Shown: active in the hierarchy, enabled, and no enabled CanvasGroup on it or above it has
    /// alpha 0.
    /// </summary>
    static bool Visible(Behaviour b)
    {
        if (b == null || !b.gameObject.activeInHierarchy || !b.enabled) return false;
        for (var t = b.transform; t != null; t = t.parent)
            foreach (var g in t.GetComponents<CanvasGroup>())
                if (g.enabled && g.alpha <= 0f) return false;
        return true;
    }

    static string Label(Button b)
    {
        var text = b.GetComponentInChildren<TMP_Text>();
        return text != null ? OneLine(text.text) : "";
    }

    static string OneLine(string s) => (s ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", " / ");

    static string V3(Vector3 v) => "(" + v.x.ToString("0.00", Inv) + ", " + v.y.ToString("0.00", Inv) + ", " + v.z.ToString("0.00", Inv) + ")";

    /// <summary>
    /// What the screen shows: camera, what is at the centre, cursor, time scale, texts, buttons and
    /// sliders.
    /// </summary>
    static string ScreenText()
    {
        var sb = new StringBuilder();
        var cam = Camera.main;
        if (cam == null)
        {
            sb.AppendLine("camera: none");
            sb.AppendLine("centre: nothing");
        }
        else
        {
            sb.AppendLine("camera: pos " + V3(cam.transform.position) + " look " + V3(cam.transform.forward));
            var ray = cam.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
            bool hit = Physics.Raycast(ray, out RaycastHit info, 100f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide);
            sb.AppendLine("centre: " + (hit ? info.collider.gameObject.name : "nothing"));
        }
        sb.AppendLine("cursor: " + Cursor.lockState + " visible=" + Cursor.visible);
        sb.AppendLine("time scale: " + Time.timeScale.ToString(Inv));
        foreach (var t in Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
            if (Visible(t) && !string.IsNullOrEmpty(t.text)) sb.AppendLine("text " + t.gameObject.name + ": " + OneLine(t.text));
        foreach (var b in Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
            if (Visible(b)) sb.AppendLine("button " + b.gameObject.name + " \"" + Label(b) + "\"" + (b.IsInteractable() ? "" : " (not interactable)"));
        foreach (var s in Object.FindObjectsByType<Slider>(FindObjectsSortMode.None))
            if (Visible(s)) sb.AppendLine("slider " + s.gameObject.name + " = " + s.value.ToString("0.00", Inv));
        foreach (var d in Object.FindObjectsByType<TMP_Dropdown>(FindObjectsSortMode.None))
            if (Visible(d)) sb.AppendLine("dropdown " + d.gameObject.name + " = " + (d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : "(none)"));
        return sb.ToString().TrimEnd('\n', '\r');
    }
}

public static class Program
{
    /// <summary>
    /// Boots the game, then runs the commands read from standard input until quit or its end.
    /// </summary>
    public static void Main()
    {
        UnityPlayer.Boot();
        string line;
        while (!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (string.Equals(line.Split(' ', '\t')[0], "quit", StringComparison.OrdinalIgnoreCase)) break;
            string output;
            try { output = UnityPlayer.Execute(line); }
            catch (Exception e) { output = "error: " + e; }
            if (output.Length > 0) Console.WriteLine(output);
        }
        Console.Out.Flush();
    }
}
