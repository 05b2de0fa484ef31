// The start: does Unity's part and no more. It creates the start object, runs frames about 30 times a
// second, and is the screen and the input device: it reads typed commands, one a line, and prints what
// they show.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Belvatix.Network;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ValbeZo;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

static class Program
{
    /// <summary>
    /// Length of one frame at 30 frames a second; Frame sleeps so that frame starts lie at least
    /// this far apart, and single-step commands run RunFor(FrameTime).
    /// </summary>
    const float FrameTime = 1f / 30f;

    /// <summary>
    /// Console lines go into this queue from the reader thread, and the main loop takes them out;
    /// CompleteAdding at end of input lets the loop stop once every queued line has run.
    /// </summary>
    static readonly BlockingCollection<string> _commands = new BlockingCollection<string>();
    /// <summary>
    /// Monotonic clock counting from program start; all frame pacing and waits are measured against
    /// it.
    /// </summary>
    static readonly Stopwatch _clock = Stopwatch.StartNew();
    /// <summary>
    /// Clock time in seconds of the last frame start; at 0 the first Frame waits until FrameTime
    /// has passed since start.
    /// </summary>
    static double _lastFrame;
    /// <summary>
    /// While set, Frame still paces and advances _lastFrame but does not run the game.
    /// </summary>
    static bool _paused;

    static int Main(string[] args)
    {
        // Arguments come in pairs "--option value"; an option with no value after it and unknown
        // options are ignored. E.g. "--data /tmp/x --lang ru" sets the data path and Russian, and
        // any other --lang value gives English.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") Application.persistentDataPath = args[i + 1];
            if (args[i] == "--lang") Application.systemLanguage = args[i + 1] == "ru" ? SystemLanguage.Russian : SystemLanguage.English;
        }
        // Numbers formatted without an explicit culture, such as dx and dy in the drag message,
        // get '.' as decimal point.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        SpConnection.ipv6ProbeHost = "localhost";

        // Creates the start object from its prefab; the loop below then drives the game frame by
        // frame.
        Object.Instantiate(Resources.Load<GameObject>("prefabs/scene/SetupScreenPlaces"));

        // ReadLine blocks, so it runs on its own thread and frames keep running between commands.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) _commands.Add(line);
            // ReadLine returns null at end of input; after this the main loop stops once the queue
            // is empty.
            _commands.CompleteAdding();
        });
        // A background thread does not keep the process alive after Main returns, even while
        // ReadLine is pending.
        reader.IsBackground = true;
        reader.Start();

        // Queued commands take priority: frames run only while the queue is empty. The loop ends
        // on the game's quit request, on "quit" or at end of input.
        while (!PlayerLoop.quitRequested)
        {
            string command;
            // A timeout of 0 never blocks, so frames go on while no command is waiting.
            if (_commands.TryTake(out command, 0))
            {
                // Echoes the command so the output shows what each block of lines answers.
                Console.WriteLine("> " + command);
                if (!Run(command.Trim())) break;
                // Goes back for the next queued line first, so a batch of lines runs with no
                // frames between them other than those the commands run themselves.
                continue;
            }
            // Reached only with an empty queue; IsCompleted also needs the reader to have
            // finished.
            if (_commands.IsCompleted) break;
            Frame();
        }
        return 0;
    }

    /// <summary>Runs the next frame when its time has come.</summary>
    static void Frame()
    {
        double now = _clock.Elapsed.TotalSeconds;
        // Time left until FrameTime has passed since the last frame; when late it is negative and
        // there is no sleep. E.g. last 1.000 s, now 1.010 s gives about 0.023 s.
        double wait = _lastFrame + FrameTime - now;
        if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        now = _clock.Elapsed.TotalSeconds;
        // Real time since the last frame, capped at 0.1 s, so a long command or a pause gives the
        // game one 0.1 s step instead of a jump; a 2 s gap gives dt 0.1.
        float dt = (float)Math.Min(now - _lastFrame, 0.1);
        _lastFrame = now;
        if (!_paused) PlayerLoop.RunFrame(dt);
    }

    static void RunFor(float seconds)
    {
        // A zero or negative time runs no frame. RunFor(FrameTime) runs one frame, or two when the
        // last frame is already long past, because the first of them does not sleep. A quit
        // request cuts the loop short.
        double end = _clock.Elapsed.TotalSeconds + seconds;
        while (_clock.Elapsed.TotalSeconds < end && !PlayerLoop.quitRequested) Frame();
    }

    static bool Run(string command)
    {
        // Runs of spaces collapse, so an empty or blank line does nothing.
        string[] w = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        // Bad input is shown as "? message" and the loop goes on: missing words throw
        // IndexOutOfRangeException, bad numbers FormatException, and unknown key or object names
        // ArgumentException.
        try
        {
            switch (w[0])
            {
                case "screen": PrintScreen(); break;
                case "field": PrintField(); break;
                case "click":
                    {
                        int nth = 0;
                        // A last word that parses as a number picks the nth match only when a name
                        // comes before it: "click Ok 2" clicks the second Ok, while "click 2"
                        // looks for an object named "2".
                        bool hasNth = w.Length > 2 && int.TryParse(w[w.Length - 1], out nth);
                        // The name is the words between the command and the optional number,
                        // joined with single spaces; "click Play Now 3" gives name "Play Now" and
                        // nth 3.
                        Click(string.Join(" ", w.Skip(1).Take(w.Length - (hasNth ? 2 : 1))), nth);
                        break;
                    }
                // The field name is one word; the text is the rest of the line.
                case "type": TypeText(w[1], string.Join(" ", w.Skip(2))); break;
                // Key names ignore case; "key escape" presses KeyCode.Escape.
                case "key": PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
                case "drag": Drag(w[1], Num(w[2]), Num(w[3]), w.Length > 4 ? Num(w[4]) : 1f); break;
                // A drag with no movement, held down for the given seconds.
                case "hold": Drag(w[1], 0f, 0f, Num(w[2])); break;
                case "wait": RunFor(Num(w[1])); break;
                case "pause": _paused = true; PlayerLoop.SendApplicationPause(true); break;
                case "resume": _paused = false; PlayerLoop.SendApplicationPause(false); break;
                case "page": PageMessage(w[1], w[2], string.Join(" ", w.Skip(3))); break;
                // The only command that makes Run return false, which ends the main loop.
                case "quit": return false;
                default: Console.WriteLine("commands: screen, field, click NAME [N], type NAME TEXT, key KEYCODE, drag NAME DX DY [SECONDS], hold NAME SECONDS, wait SECONDS, pause, resume, page OBJECT METHOD [TEXT], quit"); break;
            }
        }
        catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException || ex is ArgumentException)
        {
            Console.WriteLine("? " + ex.Message);
        }
        catch (Exception ex)
        {
            // Any other exception is logged, and the program keeps reading commands.
            Debug.LogException(ex);
        }
        return true;
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses whatever the system culture; bad text throws
    /// FormatException, which Run reports.
    /// </summary>
    static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    #region screen

    /// <summary>The screens on the stack, top first, and the visible UI of the shown ones.</summary>
    static IEnumerable<PsUiScreen> Screens()
    {
        // Before the controller exists there are no screens.
        if (!PsUiController.hasInstance) return new PsUiScreen[0];
        FieldInfo f = typeof(PsUiController).GetField("_screenStack", BindingFlags.Instance | BindingFlags.NonPublic);
        // Stack<T>.ToArray lists items in pop order, so index 0 is the top screen.
        return ((Stack<PsUiScreen>)f.GetValue(PsUiController.sharedInstance)).ToArray();
    }

    static void PrintScreen()
    {
        StringBuilder sb = new StringBuilder();
        // Null entries on the stack are skipped.
        PsUiScreen[] screens = Screens().Where(s => s != null).ToArray();
        sb.AppendLine("screens: " + string.Join(" < ", screens.Select(s => s.type.ToString())) + (screens.Length > 0 ? "  (top first)" : ""));
        // Only screens active in the hierarchy print their UI; the others appear only in the list
        // line.
        foreach (PsUiScreen s in screens.Where(s => s.gameObject.activeInHierarchy))
        {
            sb.AppendLine("[" + s.type + "]" + (s.isLocked ? " (locked)" : ""));
            PrintUi(s.transform, "  ", sb);
        }
        foreach (GameObject root in PlayerLoop.roots.Where(r => r.activeInHierarchy))
        {
            // Picks up loose TextMesh texts, leaving out those under a screen and those under the
            // game field, which "field" prints.
            foreach (TextMesh t in root.GetComponentsInChildren<TextMesh>().Where(t => t.text.Length > 0 && t.GetComponentInParent<PsUiScreen>() == null && t.GetComponentInParent<StarCrushGameFieldManager>() == null))
            {
                sb.AppendLine("text " + t.name + ": \"" + t.text + "\"");
            }
        }
        if (Belvatix.SpServerResponseWaiter.hasInstance && Belvatix.SpServerResponseWaiter.sharedInstance.isShown) sb.AppendLine("(waiting for the server)");
        Console.Write(sb);
    }

    static void PrintUi(Transform t, string indent, StringBuilder sb)
    {
        foreach (Transform c in t)
        {
            // Inactive children are skipped with their subtrees, and nested screens are skipped
            // because they print on their own when shown.
            if (!c.gameObject.activeSelf || c.GetComponent<PsUiScreen>() != null) continue;
            string line = Describe(c.gameObject);
            // Objects Describe has no line for add nothing, and their children keep the same
            // indent, so plain containers do not deepen the tree.
            if (line != null) sb.AppendLine(indent + line);
            // Buttons, inputs and toggles are not descended into, because Describe already folded
            // their texts into the control's line.
            if (c.GetComponent<Button>() == null && c.GetComponent<InputField>() == null && c.GetComponent<Toggle>() == null) PrintUi(c, line != null ? indent + "  " : indent, sb);
        }
    }

    static string Describe(GameObject go)
    {
        // Joins every enabled non-empty Text on the object and below it, e.g. "\"Play\" \"3\"".
        string label = string.Join(" ", go.GetComponentsInChildren<Text>().Where(t => t.enabled && t.text.Length > 0).Select(t => "\"" + t.text + "\""));
        Button b = go.GetComponent<Button>();
        // The first matching component decides the kind, so a button holding a Text is printed as
        // a button.
        if (b != null) return "button " + go.name + (label.Length > 0 ? " " + label : "") + (b.IsInteractable() ? "" : " (disabled)");
        Toggle tg = go.GetComponent<Toggle>();
        if (tg != null) return "toggle " + go.name + " [" + (tg.isOn ? "x" : " ") + "]" + (label.Length > 0 ? " " + label : "");
        InputField input = go.GetComponent<InputField>();
        if (input != null) return "input " + go.name + ": \"" + input.text + "\"";
        // Printed as "Parent/Name", the same form Find accepts.
        if (go.GetComponent<ButtonWithCooldown>() != null) return "button " + go.transform.parent.name + "/" + go.name + (label.Length > 0 ? " " + label : "");
        if (go.GetComponent<Joystick>() != null) return "joystick " + go.name;
        Slider slider = go.GetComponent<Slider>();
        if (slider != null) return "slider " + go.name + ": " + slider.value.ToString(CultureInfo.InvariantCulture);
        Text text = go.GetComponent<Text>();
        if (text != null && text.enabled && text.text.Length > 0) return "text " + go.name + ": \"" + text.text + "\"";
        TextMesh mesh = go.GetComponent<TextMesh>();
        if (mesh != null && mesh.text.Length > 0) return "text " + go.name + ": \"" + mesh.text + "\"";
        // Null means the object gets no line of its own.
        return null;
    }

    #endregion

    #region input

    /// <summary>
    /// The active object of that name ("Parent/Name" for one under that parent), on the shown screens first (top
    /// first), then anywhere; of several, the one drawn last (on top), as a finger would hit it, or the nth one as
    /// the screen lists them.
    /// </summary>
    static GameObject Find(string name, int nth = 0)
    {
        // The first shown screen with any match wins, even when the rest of the scene holds more.
        foreach (PsUiScreen s in Screens().Where(s => s != null && s.gameObject.activeInHierarchy))
        {
            Transform[] named = s.GetComponentsInChildren<Transform>().Where(t => Named(t, name)).ToArray();
            // With nth 0 the last match in child order is taken; nth counts from 1, and an nth
            // past the end finds nothing here, so the search moves on.
            Transform found = nth > 0 ? named.Skip(nth - 1).FirstOrDefault() : named.LastOrDefault();
            if (found != null) return found.gameObject;
        }
        GameObject[] shown = PlayerLoop.AllObjects().Where(g => Named(g.transform, name) && g.activeInHierarchy).ToArray();
        GameObject go = nth > 0 ? shown.Skip(nth - 1).FirstOrDefault() : shown.LastOrDefault();
        // Run reports this as "? no object NAME is shown".
        if (go == null) throw new ArgumentException("no object " + name + " is shown");
        return go;
    }

    static bool Named(Transform t, string name)
    {
        int slash = name.LastIndexOf('/');
        if (slash < 0) return t.name == name;
        // Matches a path from its end: "A/B/C" needs an object C whose parent is B and whose
        // grandparent is A; ancestors above that do not matter.
        return t.name == name.Substring(slash + 1) && t.parent != null && Named(t.parent, name.Substring(0, slash));
    }

    /// <summary>A finger touches the object for a frame: the device sees input, the handlers are called after.</summary>
    static void Touch(GameObject go)
    {
        Input.FeedMousePosition(go.transform.position);
        Input.FeedKeyDown(KeyCode.Mouse0);
        // One frame sees the button held; the release is seen only in the frame the caller runs
        // next.
        RunFor(FrameTime);
        Input.FeedKeyUp(KeyCode.Mouse0);
    }

    static void Click(string name, int nth)
    {
        GameObject go = Find(name, nth);
        Touch(go);
        Button b = go.GetComponent<Button>();
        Toggle t = go.GetComponent<Toggle>();
        bool done = b != null ? b.Press() : t != null ? t.Press() : false;
        if (b == null && t == null)
        {
            // Without a Button or Toggle, the click handlers on the object itself are called
            // directly, and the click counts as done if there is at least one handler.
            PointerEventData e = Pointer(go);
            foreach (IPointerClickHandler h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(e);
            done = go.GetComponents<IPointerClickHandler>().Length > 0;
        }
        Console.WriteLine(done ? "clicked " + name : name + " cannot be clicked now");
        // Runs a frame so the release and the click's effects reach the game before the next
        // command.
        RunFor(FrameTime);
    }

    static void TypeText(string name, string text)
    {
        InputField input = Find(name).GetComponent<InputField>();
        if (input == null) throw new ArgumentException(name + " is no input field");
        // Touched first, as a finger would, before the text goes in.
        Touch(input.gameObject);
        Console.WriteLine(input.Type(text) ? "typed into " + name : name + " cannot be typed into now");
        RunFor(FrameTime);
    }

    static void PressKey(KeyCode key)
    {
        Input.FeedKeyDown(key);
        // The key is held for one RunFor, then released and followed by another, so the game sees
        // both the press and the release.
        RunFor(FrameTime);
        Input.FeedKeyUp(key);
        RunFor(FrameTime);
    }

    /// <summary>What the web page around the player sends it: SendMessage(object, method, text).</summary>
    static void PageMessage(string objectName, string method, string text)
    {
        // Unlike Find, there is no screen priority and no nth here.
        GameObject go = GameObject.Find(objectName);
        if (go == null) throw new ArgumentException("no object " + objectName);
        go.SendMessage(method, text);
        Console.WriteLine("the page sent " + method + " to " + objectName);
        RunFor(FrameTime);
    }

    static PointerEventData Pointer(GameObject go)
    {
        // The world position is used as the screen position, as Touch does.
        Vector2 p = go.transform.position;
        return new PointerEventData(EventSystem.current) { position = p, pressPosition = p, pointerPress = go };
    }

    /// <summary>A finger (and the mouse) goes down on the object, moves by (dx, dy) pixels, stays, and goes up.</summary>
    static void Drag(string name, float dx, float dy, float seconds)
    {
        GameObject go = Find(name);
        PointerEventData e = Pointer(go);
        Vector2 start = e.position;
        Vector2 end = start + new Vector2(dx, dy);
        // Press: the touch begins with the mouse button down, the object's pointer-down and
        // begin-drag handlers are called, and one frame runs.
        Feed(start, TouchPhase.Began, true);
        foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
        foreach (IBeginDragHandler h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(e);
        RunFor(FrameTime);

        // The move takes five equal steps of one frame each; dx 100 gives +20, +40, +60, +80 and
        // +100, each with delta 20.
        const int steps = 5;
        for (int i = 1; i <= steps; i++)
        {
            Vector2 p = Vector2.Lerp(start, end, (float)i / steps);
            // The delta is taken before the position is updated.
            e.delta = p - e.position;
            e.position = p;
            Feed(p, TouchPhase.Moved, false);
            foreach (IDragHandler h in go.GetComponents<IDragHandler>()) h.OnDrag(e);
            RunFor(FrameTime);
        }

        // A stationary touch is fed every frame for the given time; this uses Frame directly, so a
        // quit request does not end the hold early.
        double until = _clock.Elapsed.TotalSeconds + seconds;
        while (_clock.Elapsed.TotalSeconds < until)
        {
            Feed(end, TouchPhase.Stationary, false);
            Frame();
        }

        // Release: delta 0, the touch ends, the mouse button goes up, end-drag then pointer-up
        // handlers run, and one frame follows.
        e.delta = Vector2.zero;
        Feed(end, TouchPhase.Ended, false);
        Input.FeedKeyUp(KeyCode.Mouse0);
        foreach (IEndDragHandler h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(e);
        foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
        RunFor(FrameTime);
        Input.FeedTouches();
        Console.WriteLine("dragged " + name + " by (" + dx + ", " + dy + ")");
    }

    static void Feed(Vector2 position, TouchPhase phase, bool down)
    {
        // Mouse and touch are fed together so code reading either sees the same finger; the button
        // goes down only at Began, and fingerId is always 0.
        Input.FeedMousePosition(position);
        if (down) Input.FeedKeyDown(KeyCode.Mouse0);
        Input.FeedTouches(new Touch { fingerId = 0, position = position, phase = phase });
    }

    #endregion

    #region field

    static void PrintField()
    {
        StarCrushGameFieldManager field = Object.FindObjectOfType<StarCrushGameFieldManager>();
        PsScreenStarCrushGameBoard board = Object.FindObjectOfType<PsScreenStarCrushGameBoard>();
        // Prints "no battle" without a board or its game field.
        if (board == null || board.gameField == null)
        {
            Console.WriteLine("no battle");
            return;
        }
        field = board.gameField;
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("field: player id " + field.clientId + ", mass " + field.playerBlobsMass.ToString("0.#", CultureInfo.InvariantCulture));
        // The private maps are read through reflection; keys are object ids.
        FieldInfo blobs = typeof(StarCrushGameFieldManager).GetField("_sceneBlobs", BindingFlags.Instance | BindingFlags.NonPublic);
        var mine = (List<int>)typeof(StarCrushGameFieldManager).GetField("_clientBlobIds", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(field);
        FieldInfo name = typeof(PsPlayer).GetField("_text", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var kv in (Dictionary<int, PsGameFieldObjectBase>)blobs.GetValue(field))
        {
            PsGameFieldObjectBase o = kv.Value;
            // Positions are scaled by 100; (1.234, -0.5) prints as "(123, -50)".
            Vector3 p = o.transform.position * 100f;
            // The player's own blobs get "(you)", other PsPlayer objects get the text of their
            // name mesh, and anything else gets no label.
            string who = mine.Contains(kv.Key) ? " (you)" : o is PsPlayer ? " \"" + ((TextMesh)name.GetValue(o)).text + "\"" : "";
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1}{2} at ({3:0}, {4:0}) radius {5:0.#}", o.GetType().Name, kv.Key, who, p.x, p.y, o.physicsRadius));
        }
        FieldInfo plankton = typeof(StarCrushGameFieldManager).GetField("_scenePlankton", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var kv in (Dictionary<int, PsPlankton>)plankton.GetValue(field))
        {
            Vector3 p = kv.Value.transform.position * 100f;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "PsPlankton {0} at ({1:0}, {2:0})", kv.Key, p.x, p.y));
        }
        Console.Write(sb);
    }

    #endregion
}
