// The engine's part of the start: the persistent boot object that scene 0 of the game keeps
// alive, the scene builders by build index, and the input commands. Art, sound and fonts are
// blank named placeholders.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Game
{
    /// <summary>Resets the engine, builds the boot object and loads the scene.</summary>
    public static void Start(int sceneIndex)
    {
        // Reset clears the scene table, so the registrations must follow it. Build indexes 0 and 1
        // stay unregistered and load as empty scenes.
        Engine.Reset();
        Engine.RegisterScene(2, BuildBattle);
        Engine.RegisterScene(3, BuildRainCity);
        Engine.RegisterScene(4, BuildMidniteRider);
        // The boot object is built and woken before any scene. LoadSceneNow then destroys it
        // unless its root has been marked to keep on load.
        Engine.Build(() => BuildBoot());
        Engine.LoadSceneNow(sceneIndex);
    }

    public static GameObject BuildBoot()
    {
        GameObject boot = Obj("GameController", null);
        boot.AddComponent<GameController>();

        BGM_Controller bgm = boot.AddComponent<BGM_Controller>();
        // Each of the three controllers gets its own AudioSource on the boot object; music and
        // ambience loop, effects do not.
        bgm.source = boot.AddComponent<AudioSource>();
        bgm.source.loop = true;
        bgm.bgmTitleTheme = new AudioClip("Title Theme");
        bgm.bgmBattleTheme = new AudioClip("Battle Theme");
        bgm.bgmRainCityTheme = new AudioClip("Rain City Theme");
        bgm.bgmShadeTheme = new AudioClip("Shade Theme");
        bgm.bgmJoyTheme = new AudioClip("Joy Theme");
        bgm.bgmRepairTheme = new AudioClip("Repair Theme");
        bgm.bgmVictoryTheme = new AudioClip("Victory Theme");

        BGS_Controller bgs = boot.AddComponent<BGS_Controller>();
        bgs.source = boot.AddComponent<AudioSource>();
        bgs.source.loop = true;
        bgs.bgsTemp = new AudioClip("Temp Ambience");

        SFX_Controller sfx = boot.AddComponent<SFX_Controller>();
        sfx.source = boot.AddComponent<AudioSource>();
        sfx.sfxUiCursor = new AudioClip("UI Cursor");
        sfx.sfxUiConfirm = new AudioClip("UI Confirm");
        sfx.sfxUiCancel = new AudioClip("UI Cancel");
        sfx.sfxUiChangeCityPart = new AudioClip("UI Change City Part");

        // Fonts are listed English, Japanese, Portuguese, which fixes which array index holds
        // each.
        boot.AddComponent<StringsController>().gameFonts = new[] { new Font("English Font"), new Font("Japanese Font"), new Font("Portuguese Font") };
        // FadeImage is a child of the boot object, so it shares its root and is kept or destroyed
        // with it.
        Anim("FadeImage", boot);
        boot.AddComponent<FadeController>();
        boot.AddComponent<SelectedInterfaceController>();
        boot.AddComponent<EventSystem>();
        return boot;
    }

    /// <summary>Runs one input command; returns what it prints, if anything.</summary>
    public static string Command(string line)
    {
        // Fewer than two words returns null without running anything, so "wait" alone or a
        // one-word unknown command prints nothing.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < 2) return null;
        switch (words[0])
        {
            case "down": Engine.SetButton(words[1], true); break;
            case "up": Engine.SetButton(words[1], false); break;
            case "press": Engine.Press(words[1]); break;
            // Numbers parse with the invariant culture, so "0.5" means one half whatever the
            // machine's locale.
            case "axis": Engine.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture)); break;
            case "select": EventSystem.current.SetSelectedGameObject(Engine.Find(words[1])); break;
            // "wait 1" runs 60 frames of 1/60 s each.
            case "wait": Engine.Run(double.Parse(words[1], CultureInfo.InvariantCulture)); break;
            case "show": return Show(words[1]);
            default: return "unknown command: " + line;
        }
        return null;
    }

    /// <summary>The object's active state, its Text, its Animator's last state and its components' public fields.</summary>
    public static string Show(string objectName)
    {
        // Engine.Find also returns inactive objects, so a hidden panel still shows, with active
        // False.
        GameObject go = Engine.Find(objectName);
        if (go == null) return objectName + ": not found";
        string shown = $"{objectName}: active {go.activeSelf}";
        if (go.GetComponent<Text>() != null) shown += $", text \"{go.GetComponent<Text>().text}\"";
        if (go.GetComponent<Animator>() != null) shown += $", state {go.GetComponent<Animator>().state ?? "none"}";
        if (go.GetComponent<RectTransform>() != null) shown += $", anchoredPosition {go.GetComponent<RectTransform>().anchoredPosition}";
        foreach (Component c in go.GetComponents<Component>())
        {
            // Keeps public fields of the script's own classes. It drops those declared on Object,
            // Component and Behaviour, and any field typed as its own declaring class, such as a
            // static instance reference.
            var fields = c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .Where(f => f.DeclaringType != typeof(UnityEngine.Object) && f.DeclaringType != typeof(Component) && f.DeclaringType != typeof(Behaviour) && f.FieldType != f.DeclaringType);
            // Transforms, and components with no kept fields, add no line.
            if (c is Transform || !fields.Any()) continue;
            shown += $"\n  {c.GetType().Name}: " + string.Join(", ", fields.Select(f => f.Name + " = " + Format(f.GetValue(f.IsStatic ? null : c))));
        }
        return shown;
    }

    static string Format(object value)
    {
        // The second test catches a non-null reference that UnityEngine.Object's == operator still
        // reports as null.
        if (value is null || value is UnityEngine.Object o && o == null) return "null";
        // Strings are tested before IEnumerable, which they also implement; otherwise "ab" would
        // print as [a, b].
        if (value is string s) return "\"" + s + "\"";
        // Dictionaries come before the general IEnumerable case so they print as {key=value}.
        // Their values use ToString, not Format.
        if (value is IDictionary d) return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => k + "=" + d[k])) + "}";
        if (value is IEnumerable e) return "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]";
        return value.ToString();
    }

    // Helpers the scene builders share: UI objects with a RectTransform and blank art.
    static GameObject Obj(string name, GameObject parent, bool active = true, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name, true);
        // A null parent gives a root object.
        go.transform.SetParent(parent?.transform);
        ((RectTransform)go.transform).anchoredPosition = new Vector2(x, y);
        go.SetActive(active);
        return go;
    }

    static Animator Anim(string name, GameObject parent, bool active = true, float x = 0, float y = 0) =>
        Obj(name, parent, active, x, y).AddComponent<Animator>();

    static Text TextObj(string name, GameObject parent, string text = "", bool active = true)
    {
        Text t = Obj(name, parent, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>A button; an event trigger calls onSelect when it is selected and onCancel on Cancel.</summary>
    static Button Btn(string name, GameObject parent, float x, float y, Action onClick, Action onSelect = null, Action onCancel = null)
    {
        GameObject go = Obj(name, parent, true, x, y);
        go.AddComponent<Image>();
        Button b = go.AddComponent<Button>();
        b.onClick.AddListener(onClick);
        EventTrigger trigger = go.AddComponent<EventTrigger>();
        // Each entry is added only when its action is given, so a button built without onCancel
        // has no Cancel entry at all.
        foreach ((EventTriggerType type, Action call) in new[] { (EventTriggerType.Select, onSelect), (EventTriggerType.Cancel, onCancel) })
        {
            if (call == null) continue;
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(call);
            trigger.triggers.Add(entry);
        }
        return b;
    }
}
