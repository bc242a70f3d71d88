/*
 * The host's part of the engine stand-in and the program's start: loads the first scene, takes
 * typed commands (click, type, toggle, key, wait), runs 2 s of frames after each and prints the
 * screen: each shown object in hierarchy order with its texts, fields, buttons and colours.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Player
{
    public static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        string server = null, scene = "Login";
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Auction");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--server": server = args[i + 1]; break;
                case "--data": data = args[i + 1]; break;
                case "--scene": scene = args[i + 1]; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return;
            }
        }

        Start(data, server, scene);
        Console.Write(Screen());
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + line);
            Console.Write(Do(line));
            Console.Write(Screen());
        }
    }

    /// <summary>
    /// Points the program at the web service and the data folder, loads the scene and runs 2 s.
    /// </summary>
    public static void Start(string data, string server = null, string scene = "Login")
    {
        Engine.Reset();
        Directory.CreateDirectory(data);
        Application.persistentDataPath = data;
        if (server != null)
        {
            UserLogin.APP_PATH = server;
        }
        Scenes.Register();
        Engine.Load(scene);
        Engine.Run(2);
    }

    /// <summary>
    /// Carries out one command, then runs 2 s of frames; returns a line when it could not.
    /// </summary>
    public static string Do(string command)
    {
        string[] words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string result = null;
        switch (words[0])
        {
            case "click":
                Button button = Find<Button>(words[1]);
                // Unity's own Button.Press also needs the button active in the hierarchy and any
                // parent CanvasGroup to allow interaction. This host checks only enabled and
                // interactable, and it invokes onClick directly, with no pointer or submit events.
                if (button == null || !button.enabled || !button.interactable)
                {
                    result = "no clickable button " + words[1];
                }
                else
                {
                    button.onClick.Invoke();
                }
                break;
            case "type":
                InputField field = Find<InputField>(words[1]);
                if (field == null)
                {
                    result = "no field " + words[1];
                }
                else
                {
                    // A user typing in Unity edits the text one character at a time, and editing
                    // ends when focus leaves. Here the whole text is set in one step, or an empty
                    // string when no text follows, and then the field is selected.
                    field.text = words.Length > 2 ? words[2] : "";
                    EventSystem.current?.SetSelectedGameObject(field.gameObject);
                }
                break;
            case "toggle":
                Toggle toggle = Find<Toggle>(words[1]);
                if (toggle == null || !toggle.enabled || !toggle.interactable)
                {
                    result = "no toggle " + words[1];
                }
                else
                {
                    toggle.isOn = !toggle.isOn;
                }
                break;
            case "key":
                Engine.PressKey(Enum.Parse<KeyCode>(words[1]));
                break;
            case "wait":
                Engine.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                break;
            default:
                result = "commands: click NAME[#N], type NAME[#N] TEXT, toggle NAME[#N], key KEY, wait SECONDS";
                break;
        }
        Engine.Run(2);
        return result == null ? "" : result + "\n";
    }

    /// <summary>
    /// The N-th (from 1) shown component of that type on an object named NAME, as "NAME#N".
    /// </summary>
    private static T Find<T>(string nameAndIndex) where T : Component
    {
        string[] parts = nameAndIndex.Split('#');
        int index = parts.Length > 1 ? int.Parse(parts[1]) : 1;
        return Shown().Select(o => o.GetComponent<T>()).Where(c => c != null && c.name == parts[0]).Skip(index - 1).FirstOrDefault();
    }

    /// <summary>
    /// Scene objects in hierarchy order, less those under an object scaled to zero.
    /// </summary>
    private static IEnumerable<GameObject> Shown()
    {
        // Unity keeps objects under a zero-scaled parent active, and their components keep
        // working. Treating them as hidden is this host's own rule, used both for printing the
        // screen and for finding what a command names.
        return Engine.Hierarchy().Where(o => !Ancestors(o).Any(a => a.transform.localScale.x == 0));
    }

    private static IEnumerable<GameObject> Ancestors(GameObject o)
    {
        for (Transform t = o.transform; t != null; t = t.parent)
        {
            yield return t.gameObject;
        }
    }

    public static string Screen()
    {
        StringBuilder screen = new StringBuilder("== " + Engine.ActiveSceneName + "\n");
        GameObject selected = EventSystem.current?.currentSelectedGameObject;
        foreach (GameObject o in Shown())
        {
            List<string> parts = new List<string>();
            Image image = o.GetComponent<Image>();
            if (image != null && image.enabled && ColorName(image.color) != null)
            {
                parts.Add("(" + ColorName(image.color) + ")");
            }
            Text text = o.GetComponent<Text>();
            if (text != null && text.enabled && text.text.Length > 0 && !(o.name == "Text" && o.transform.parent.GetComponent<Button>() != null))
            {
                parts.Add(text.text.Replace("\n", " / "));
            }
            InputField field = o.GetComponent<InputField>();
            if (field != null)
            {
                parts.Add("[" + field.text + "]");
            }
            Toggle toggle = o.GetComponent<Toggle>();
            if (toggle != null)
            {
                parts.Add(toggle.isOn ? "[x]" : "[ ]");
            }
            Button button = o.GetComponent<Button>();
            if (button != null)
            {
                Text caption = o.GetComponentsInChildren<Text>().FirstOrDefault(t => t.name == "Text" && t.transform.parent == o.transform);
                parts.Add("<" + (caption != null && caption.enabled ? caption.text.Replace("\n", " / ") : "") + ">" + (button.enabled && button.interactable ? "" : " (disabled)"));
            }
            if (parts.Count > 0)
            {
                screen.Append(new string(' ', 2 * (Ancestors(o).Count() - 1)) + o.name + ": " + string.Join(" ", parts) + (o == selected ? "  *selected*" : "") + "\n");
            }
        }
        return screen.ToString();
    }

    private static string ColorName(Color c)
    {
        foreach ((string name, Color color) in new[] { ("red", Color.red), ("green", Color.green), ("yellow", Color.yellow), ("gray", Color.gray), (null, Color.white) })
        {
            if (Math.Abs(c.r - color.r) < 0.01 && Math.Abs(c.g - color.g) < 0.01 && Math.Abs(c.b - color.b) < 0.01)
            {
                return name;
            }
        }
        return "#" + ((int)(c.r * 255)).ToString("X2") + ((int)(c.g * 255)).ToString("X2") + ((int)(c.b * 255)).ToString("X2");
    }
}
