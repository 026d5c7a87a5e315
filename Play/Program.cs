// The host's part: starts the game (WispScene) and turns typed commands, one a line from standard input,
// into frames, taps, keys, clicks and UI events, printing what the game and its stand-ins print.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using DoozyUI;
using EnhancedUI.EnhancedScroller;
using Ez.Pooly;

public static class Program
{
    public static int Main(string[] args)
    {
        // --seed N seeds UnityEngine.Random before the scene is built. N is the next argument and
        // is read with int.Parse, outside Run's error handling.
        int seed = Array.IndexOf(args, "--seed");
        if (seed >= 0) UnityEngine.Random.InitState(int.Parse(args[seed + 1]));
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Blank lines, and lines whose first non-space character is #, are skipped without
            // being echoed.
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
            // Each command is echoed, trimmed and prefixed with "> ", before Run prints anything
            // for it.
            Console.WriteLine("> " + line.Trim());
            // Run returns false only for quit, which has already called Engine.Quit, so Main
            // returns without reaching the Quit below.
            if (!Run(line.Trim())) return 0;
        }
        // Input ended without a quit command, so the engine is quit here instead.
        Engine.Quit();
        return 0;
    }

    /// <summary>Builds the scene and runs its first frame, in which every script starts.</summary>
    public static void Start()
    {
        WispScene.Build();
        Engine.Frame();
    }

    /// <summary>Carries out one command; false after quit.</summary>
    public static bool Run(string command)
    {
        // Splitting drops empty entries. rest is everything after the first space, and text is
        // everything after the second word, with its inner spacing kept. Example: "type
        // DisplayNameInputField Sea  Fox" gives words[1] DisplayNameInputField and text "Sea
        // Fox".
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? command.Substring(command.IndexOf(' ') + 1).Trim() : string.Empty;
        string text = words.Length > 2 ? rest.Substring(rest.IndexOf(' ') + 1) : string.Empty;
        // Only argument, format and index errors are caught and printed, so a bad or missing
        // argument leaves the loop running.
        try
        {
            switch (words[0])
            {
                // Only tap, key and gui run a frame themselves. Commands such as event, click,
                // type, show, scroll, buy, spawn, pause, resume and focus change state without
                // running one.
                case "tap": Input.QueueTap(); Engine.Frame(); break;
                // The key name is matched ignoring case, so "key space" gives KeyCode.Space. An
                // unknown name throws ArgumentException.
                case "key": Input.QueueKey(Enum.Parse<KeyCode>(rest, true)); Engine.Frame(); break;
                case "gui": GUI.QueueClick(rest); Engine.Frame(); break;
                case "wait": Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                case "event": UIManager.SendGameEvent(rest); break;
                // click and show take the whole rest as the object name, so it may hold spaces.
                // type and scroll take only words[1] as the name and the remainder as the value.
                case "click": Component<UIButton>(rest).Click(); break;
                case "type": Component<InputField>(words[1]).text = text; break;
                case "show": Component<UIElement>(rest).Show(); break;
                case "scroll": Component<EnhancedScroller>(words[1]).NormalizedScrollPosition = float.Parse(text, CultureInfo.InvariantCulture); break;
                case "buy":
                    // Product ids are matched exactly against every IAPButton found.
                    var button = UnityEngine.Object.FindObjectsOfType<IAPButton>().FirstOrDefault(b => b.productId == rest);
                    if (button == null) Console.WriteLine("no IAP button for " + rest);
                    else button.PurchaseProduct();
                    break;
                case "spawn":
                    // spawn NAME X Y places the named prefab at z 0 with no rotation.
                    Pooly.Spawn(words[1], new Vector3(Number(words[2]), Number(words[3]), 0f), Quaternion.identity);
                    break;
                case "pause": Engine.SendToAll("OnApplicationPause", true); break;
                case "resume": Engine.SendToAll("OnApplicationPause", false); break;
                // Only "focus on" sends true; any other word sends false.
                case "focus": Engine.SendToAll("OnApplicationFocus", rest == "on"); break;
                case "restart": Engine.Quit(); Start(); break;
                case "labels": GUI.Labels.ForEach(label => Console.WriteLine("label: " + label)); break;
                case "theme":
                    // A whole number picks a theme by index and anything else picks it by name, so
                    // a theme whose name is all digits cannot be picked by name.
                    if (int.TryParse(rest, out int index)) ThemeManager.Instance.SetTheme(index);
                    else ThemeManager.Instance.SetTheme(rest);
                    break;
                case "inspect": Inspect(rest); break;
                case "quit": Engine.Quit(); return false;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
        {
            Console.WriteLine("cannot do '" + command + "': " + e.Message);
        }
        return true;
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static T Component<T>(string name)
    {
        // Both failures throw ArgumentException, which Run's catch prints as the command's error.
        var g = Engine.Find(name) ?? throw new ArgumentException("no object named " + name);
        var c = g.GetComponent<T>();
        return c != null ? c : throw new ArgumentException(name + " has no " + typeof(T).Name);
    }

    /// <summary>Prints an object's state, its components' public values and the texts under it.</summary>
    public static void Inspect(string name)
    {
        var g = Engine.Find(name);
        if (g == null)
        {
            Console.WriteLine("no object named " + name);
            return;
        }
        Console.WriteLine($"{g.name}: active {g.activeInHierarchy}, tag {g.tag}, position {g.transform.position}, scale {g.transform.localScale}, rotation {g.transform.eulerAngles}");
        // Skip(1) drops the first component, which Unity lists as the Transform; its values are
        // printed on the line above.
        foreach (var c in g.GetComponents<UnityEngine.Component>().Skip(1))
        {
            Console.WriteLine("  " + c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : string.Empty));
            // Walks up from the component's type through its base classes, stopping before
            // UnityEngine.Object. DeclaredOnly prints each member only at the level that declares
            // it.
            for (var t = c.GetType(); t != null && t != typeof(UnityEngine.Object); t = t.BaseType)
            {
                // Types outside Unity's own assembly also show static fields and readable
                // properties. Unity's types, such as Behaviour, show only public instance fields.
                bool own = t.Assembly != typeof(UnityEngine.Object).Assembly;
                var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | (own ? BindingFlags.Static : 0);
                // IsLiteral leaves out constants.
                foreach (var f in t.GetFields(flags).Where(f => !f.IsLiteral))
                    Console.WriteLine($"    {f.Name} = {Show(f.GetValue(f.IsStatic ? null : c))}");
                // Indexers are skipped, since reading them needs an argument.
                if (own)
                    foreach (var p in t.GetProperties(flags).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                        Console.WriteLine($"    {p.Name} = {Show(p.GetValue(p.GetMethod.IsStatic ? null : c))}");
            }
        }
        // Passing true includes inactive children, so hidden labels and fields are listed too.
        foreach (var label in g.GetComponentsInChildren<Text>(true))
            Console.WriteLine($"  text {label.name}: {label.text}");
        foreach (var input in g.GetComponentsInChildren<InputField>(true))
            Console.WriteLine($"  input {input.name}: {input.text}");
    }

    static string Show(object value)
    {
        switch (value)
        {
            case null: return "null";
            // A destroyed Unity object compares equal to null through Unity's == and prints as
            // null, even though the reference is set.
            case UnityEngine.Object o: return o == null ? "null" : o.name;
            case string s: return "\"" + s + "\"";
            // At most 12 items are shown: a list of 20 prints its first 12, then ", ...". Items go
            // through Show again.
            case IList list: return "[" + string.Join(", ", list.Cast<object>().Take(12).Select(Show)) + (list.Count > 12 ? ", ..." : string.Empty) + "]";
            case ParticleSystem.MinMaxGradient gradient: return gradient.color.ToString();
            default:
                var type = value.GetType();
                // Value types such as Vector3, and System types, print through Convert.ToString
                // with the invariant culture, so 0.5 prints with a dot. Any other class prints
                // only its type name.
                return type.IsPrimitive || type.IsEnum || type.IsValueType || type.Namespace == "System" ? Convert.ToString(value, CultureInfo.InvariantCulture) : type.Name;
        }
    }
}
