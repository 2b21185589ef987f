/*
 * Runs one typed command per line. Run trims and echoes the line, splits it into the command and
 * its arguments, and hands them to Execute. Execute maps each command to input, UI, player or
 * scene calls, and most commands then advance one frame so their effects show before the next
 * line. Any exception becomes a single error line, so a bad command never ends the input loop.
 * Screen writes the current UI as path-and-value lines.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The typed commands of the host, one a line: what a player does with keys, mouse and screen.
public class Shell
{
    readonly TextWriter output;

    public Shell(TextWriter output)
    {
        this.output = output;
    }

    public bool Quit { get { return Application.quitRequested; } }

    public void Run(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return;
        }
        // The echo puts each command ahead of its results in the output.
        output.WriteLine("> " + line);
        // The split makes at most three parts, so the last one keeps its spaces: "type Chat/Field
        // hello there" gives parts[2] = "hello there", and "mouse 1.5 -2" gives the two axis
        // values.
        string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        // Everything after the first space, so a single path argument may contain spaces, as in
        // "click Canvas/Start Button".
        string arg = parts.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
        try
        {
            Execute(parts[0], arg, parts);
        }
        catch (Exception e)
        {
            // Parse errors, a missing argument (index out of range) and lookup failures all end up
            // here as one output line.
            output.WriteLine("error: " + e.Message);
        }
    }

    void Execute(string command, string arg, string[] parts)
    {
        switch (command)
        {
            case "frames": Engine.RunFrames(int.Parse(arg)); break;
            case "wait": Engine.RunSeconds(float.Parse(arg, CultureInfo.InvariantCulture)); break;
            // The key is held for one whole frame and then released for one, so both the press and
            // the release are seen.
            case "key":
                Input.PressKey(ParseKey(arg));
                Engine.RunFrames(1);
                Input.ReleaseKey(ParseKey(arg));
                Engine.RunFrames(1);
                break;
            case "down": Input.PressKey(ParseKey(arg)); Engine.RunFrames(1); break;
            case "up": Input.ReleaseKey(ParseKey(arg)); Engine.RunFrames(1); break;
            // The axes are set for one frame and then zeroed, so the mouse moves once, not
            // continuously.
            case "mouse":
                Input.SetAxis("Mouse X", float.Parse(parts[1], CultureInfo.InvariantCulture));
                Input.SetAxis("Mouse Y", float.Parse(parts[2], CultureInfo.InvariantCulture));
                Engine.RunFrames(1);
                Input.SetAxis("Mouse X", 0f);
                Input.SetAxis("Mouse Y", 0f);
                break;
            case "click":
                Button button = Usable(Find<Button>(arg), arg);
                button.Select(); // a pointer press selects what it presses: the chat bar loses focus
                button.onClick.Invoke();
                Engine.RunFrames(1);
                break;
            case "type":
                InputField field = Find<InputField>(parts[1]);
                string text = parts.Length > 2 ? parts[2] : "";
                if (field.isFocused) field.text = text; else field.TypeAndEndEdit(text);
                Engine.RunFrames(1);
                break;
            case "slide":
                Usable(Find<Slider>(parts[1]), parts[1]).value = float.Parse(parts[2], CultureInfo.InvariantCulture);
                Engine.RunFrames(1);
                break;
            case "toggle":
                Toggle toggle = Usable(Find<Toggle>(arg), arg);
                // Each use flips the toggle, so two toggles in a row give back the starting state.
                toggle.isOn = !toggle.isOn;
                Engine.RunFrames(1);
                break;
            case "join":
                GameObject joined = Players.Join(arg);
                Engine.RunFrames(1);
                if (joined != null) output.WriteLine("joined: " + joined.name);
                break;
            case "goto": Players.GoTo(FindObject(arg).transform); Engine.RunFrames(1); break;
            case "face": Players.Face(FindObject(arg).transform); Engine.RunFrames(1); break;
            case "screen": output.Write(Screen()); break;
            case "scene": SceneManager.LoadScene(int.Parse(arg)); Engine.RunFrames(1); break;
            case "quit": Application.Quit(); break;
            default: output.WriteLine("unknown command: " + command); break;
        }
    }

    static KeyCode ParseKey(string name)
    {
        // Case-insensitive, so "space" and "Space" both give KeyCode.Space; an unknown name throws
        // and is reported by Run.
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    public static GameObject FindObject(string path)
    {
        // GameObject.Find sees only active objects, and a path such as "Canvas/Menu/Start" walks
        // down the hierarchy.
        GameObject found = GameObject.Find(path);
        if (found == null)
        {
            throw new ArgumentException("no active object at " + path);
        }
        return found;
    }

    public static T Find<T>(string path) where T : Component
    {
        T component = FindObject(path).GetComponent<T>();
        if (component == null)
        {
            throw new ArgumentException("no " + typeof(T).Name + " at " + path);
        }
        return component;
    }

    // A player can only press what is active, enabled and interactable, as Unity's pointer events ask.
    static T Usable<T>(T control, string path) where T : Selectable
    {
        if (!control.IsActive() || !control.IsInteractable())
        {
            throw new ArgumentException("the " + typeof(T).Name + " at " + path + " cannot be used");
        }
        return control;
    }

    public static string PathOf(Transform t)
    {
        // Builds the slash path from the root: Start under Menu under Canvas gives
        // "Canvas/Menu/Start", the form FindObject accepts.
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    // What the player would see: every active text, slider and filled image, with its path.
    public static string Screen()
    {
        StringBuilder sb = new StringBuilder();
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            if (text.enabled && !string.IsNullOrEmpty(text.text))
                sb.AppendLine(PathOf(text.transform) + ": " + text.text);
        }
        foreach (Slider slider in UnityEngine.Object.FindObjectsOfType<Slider>())
        {
            // Sliders are listed whether or not the component is enabled; "0.##" prints 0.456 as
            // 0.46 and 1 as 1, with a dot in every culture.
            sb.AppendLine(PathOf(slider.transform) + ": slider " + slider.value.ToString("0.##", CultureInfo.InvariantCulture));
        }
        foreach (Image image in UnityEngine.Object.FindObjectsOfType<Image>())
        {
            // Only filled images are listed, since their fillAmount is the value a bar shows.
            if (image.enabled && image.type == Image.Type.Filled)
                sb.AppendLine(PathOf(image.transform) + ": fill " + image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
        }
        return sb.ToString();
    }
}
