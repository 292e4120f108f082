// Stand-in for the Unity player, not Unity itself: builds what the main scene holds, runs the
// frames at real-time pace and takes typed commands from standard input (README lists them).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Player
{
    /// <summary>
    /// Game seconds added by each frame; Run also paces the loop against the wall clock with it, so
    /// 30 frames take about one real second.
    /// </summary>
    public const float FrameTime = 1f / 30;
    /// <summary>
    /// Lines are added by the console thread started in Main and taken only inside Run, so Execute
    /// always runs between frames on the loop's own thread.
    /// </summary>
    readonly BlockingCollection<string> input = new BlockingCollection<string>();
    /// <summary>
    /// Actions keyed by the Time.time at which they fall due; After adds them, and Run fires each
    /// one once at the start of the first frame whose time has reached its key.
    /// </summary>
    readonly List<KeyValuePair<float, Action>> timers = new List<KeyValuePair<float, Action>>();
    /// <summary>
    /// Run takes no new input line while Time.time is below this; the wait command raises it.
    /// </summary>
    float busyUntil;
    bool quit;

    // What the main scene holds: the camera, and Root with its canvas layers, then Main.
    public static GameObject BuildScene(IEnumerable<string> adds)
    {
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        UnityEngine.Object.DontDestroyOnLoad(cam);
        var root = new GameObject("Root");
        root.AddComponent<AudioSource>();
        var canvas = new GameObject("Canvas");
        canvas.transform.SetParent(root.transform, false);
        foreach (string layer in new[] { "Panel", "Tip", "Mask" })
        {
            new GameObject(layer).transform.SetParent(canvas.transform, false);
        }
        root.AddComponent<Main>();
        foreach (string name in adds)
        {
            // Each --add name is looked up in the assembly that holds Main; GetType with true
            // throws for an unknown name, which ends the program before Run starts.
            root.AddComponent(typeof(Main).Assembly.GetType(name, true));
        }
        return root;
    }

    public static int Main(string[] args)
    {
        var adds = new List<string>();
        // Arguments are read in pairs, so an odd last argument is ignored and an unknown flag
        // skips its value too; e.g. "--add A --server U" gives adds [A] and serverUrl U.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--server") Global.serverUrl = args[i + 1];
            else if (args[i] == "--add") adds.Add(args[i + 1]);
        }
        var player = new Player();
        // ReadLine blocks, so it runs on a background thread that only queues lines; at the end of
        // input it queues quit, so a piped script ends the program once it is used up.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) player.input.Add(line);
            player.input.Add("quit");
        }) { IsBackground = true }.Start();
        BuildScene(adds);
        player.Run();
        return 0;
    }

    void Run()
    {
        var clock = Stopwatch.StartNew();
        long frames = 0;
        while (!quit)
        {
            // ToList copies the due entries first, so Remove can change timers while the loop
            // runs.
            foreach (var timer in timers.Where(t => Time.time >= t.Key).ToList())
            {
                timers.Remove(timer);
                timer.Value();
            }
            string line;
            while (!quit && Time.time >= busyUntil && input.TryTake(out line)) Execute(line.Trim());
            PlayerLoop.Frame(FrameTime);
            // A gui command sets GUI.pressed before the frame; if the frame leaves it set, it is
            // reported and cleared so it does not carry into the next frame.
            if (GUI.pressed != null)
            {
                Console.WriteLine("no GUI button " + GUI.pressed);
                GUI.pressed = null;
            }
            frames++;
            // How far game time is ahead of real time, in ms: after 30 frames that is 1000, so
            // with 400 ms elapsed the loop sleeps 600; when behind, it does not sleep and frames
            // run back to back.
            int ahead = (int)(frames * FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
    }

    void Execute(string line)
    {
        string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        // A missing argument, a bad number or an unknown key name throws, and the catch below
        // prints it, so one bad line does not stop the loop.
        try
        {
            switch (w[0])
            {
                case "quit": quit = true; return;
                case "wait": busyUntil = Time.time + Num(w[1]); return;
                case "show": Show(); return;
                // Substring(4) drops "gui " and keeps inner spaces, so "gui Start Game" gives
                // "Start Game".
                case "gui": GUI.pressed = line.Substring(4).Trim(); return;
                case "key":
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1]);
                    Input.SetKey(key, true);
                    // The key is held from now and released by a timer after the given game
                    // seconds.
                    After(Num(w[2]), () => Input.SetKey(key, false));
                    return;
            }
            // Every command left needs an active object found by the path in w[1].
            GameObject go = w.Length > 1 ? Find(w[1]) : null;
            if (go == null)
            {
                Console.WriteLine("nothing active at " + (w.Length > 1 ? w[1] : "?"));
                return;
            }
            var data = new PointerEventData();
            switch (w[0])
            {
                case "click":
                    // A click is a press, then a release, then the Button's onClick, which is
                    // called only when the Button is enabled.
                    foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
                    foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
                    Button button = go.GetComponent<Button>();
                    if (button != null && button.enabled) button.onClick.Invoke();
                    break;
                case "type":
                    // The text is everything after the first place the path appears in the line,
                    // trimmed, so "type Box/Name Tom Lee" sets "Tom Lee".
                    go.GetComponent<InputField>().text = line.Substring(line.IndexOf(w[1]) + w[1].Length).Trim();
                    break;
                case "press":
                    foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
                    break;
                case "release":
                    foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
                    break;
                case "enter":
                    foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
                    break;
                case "drag":
                    // One OnDrag with the given delta now, then OnEndDrag with the same data one
                    // game second later.
                    data.delta = new Vector2(Num(w[2]), Num(w[3]));
                    foreach (var h in go.GetComponents<IDragHandler>()) h.OnDrag(data);
                    After(1, () =>
                    {
                        foreach (var h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
                    });
                    break;
                default:
                    Console.WriteLine("unknown command " + w[0]);
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Exception: " + e);
        }
    }

    void After(float seconds, Action action)
    {
        // The due time is absolute game time, and Run checks it only at the start of a frame, so
        // an action can fire up to one frame late.
        timers.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same under any system locale.
    /// </summary>
    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static string PathOf(GameObject go)
    {
        string path = go.name;
        // Builds the slash path from the top of the hierarchy down, e.g. "Root/Canvas/Panel/Name".
        for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.gameObject.name + "/" + path;
        return path;
    }

    // The last active object whose path ends with PATH: the one drawn on top.
    static GameObject Find(string path)
    {
        return PlayerLoop.ActiveObjects().LastOrDefault(go =>
        {
            string p = PathOf(go);
            // The match covers whole trailing segments: "Name" matches "Root/Canvas/Panel/Name"
            // but not "Root/Canvas/Panel/UserName", because a partial path must follow a slash.
            return p == path || p.EndsWith("/" + path);
        });
    }

    static void Show()
    {
        Console.WriteLine("-- screen");
        foreach (GameObject go in PlayerLoop.ActiveObjects())
        {
            string path = PathOf(go);
            // The screen section lists only objects under Root/Canvas, printed without that
            // prefix.
            if (!path.StartsWith("Root/Canvas/")) continue;
            string value = "";
            Text text = go.GetComponent<Text>();
            InputField field = go.GetComponent<InputField>();
            Slider slider = go.GetComponent<Slider>();
            Image image = go.GetComponent<Image>();
            // Only the first of these components that is found is shown: a Text's string in
            // quotes, else an InputField's text in brackets, else a Slider's value, else an
            // Image's sprite and a fill below 1.
            if (text != null) value = " \"" + text.text + "\"";
            else if (field != null) value = " [" + field.text + "]";
            else if (slider != null) value = " value=" + slider.value.ToString("F2", CultureInfo.InvariantCulture);
            else if (image != null)
            {
                if (image.sprite) value += " sprite=" + image.sprite.name;
                if (image.fillAmount < 1) value += " fill=" + image.fillAmount.ToString("F2", CultureInfo.InvariantCulture);
            }
            Console.WriteLine(path.Substring("Root/Canvas/".Length) + value);
        }
        Console.WriteLine("-- objects");
        // The objects section lists active top-level objects other than Root, with position, y
        // rotation and the names of their direct children.
        foreach (GameObject go in PlayerLoop.ActiveObjects().Where(o => o.transform.parent == null && o.name != "Root"))
        {
            string children = string.Join(" ", go.transform.Cast<Transform>().Select(t => t.gameObject.name));
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} y={2:F1} [{3}]", go.name, go.transform.position, go.transform.eulerAngles.y, children));
        }
        Console.WriteLine("--");
    }
}
