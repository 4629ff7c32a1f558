/*
 * Runs one program instance for a driver that feeds it text lines. Start installs the command
 * line, a dialog hook and error echoing, then loads the splash or main scene. After that the
 * caller calls Tick once per frame and passes lines to Execute, but holds them back while Waiting
 * is true, as Program does. Execute splits each line into words and turns them into simulated
 * pointer, key and text input, a wait, a screen dump or a quit. Objects are named by slash paths
 * resolved from the active roots, and Screen prints the same bare names back, so its output can be
 * pasted into later commands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.View;
using Dordatra.Log;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LCC.Player
{
    /// <summary>
    /// One run of the program: starts the engine stand-in at a scene, takes input lines and prints
    /// what is on screen. The console start and the tests both drive it.
    /// </summary>
    public sealed class Session
    {
        private readonly TextWriter _output;
        private readonly Func<string> _nextLine;
        /// <summary>
        /// Set by a wait line to Time.time plus the given seconds; Waiting compares the current
        /// Time.time against it.
        /// </summary>
        private float _waitUntil;

        /// <param name="output">where answers to input lines go</param>
        /// <param name="nextLine">the next input line, for a file dialog's answer</param>
        public Session(TextWriter output, Func<string> nextLine)
        {
            _output = output;
            _nextLine = nextLine;
        }

        /// <summary>
        /// Program's frame loop ends once this becomes true.
        /// </summary>
        public bool Quit => Application.HostQuitRequested;

        /// <summary>True while a `wait` line lets time pass.</summary>
        public bool Waiting => Time.time < _waitUntil;

        /// <summary>
        /// Starts the program with these command-line arguments, at the splash scene or straight at
        /// the main scene.
        /// </summary>
        public void Start(string[] args, bool splash, string persistentDataPath = null)
        {
            Host.Start(persistentDataPath);
            // LCC_LOG=1 shows every log line of the program on standard error.
            Debug.HostEcho = Environment.GetEnvironmentVariable("LCC_LOG") == "1";
            // The arguments are installed before the first scene is loaded below, so code that
            // reads them while loading sees this run's values.
            SetCommandLine(args);
            // The question is printed and flushed before _nextLine is called, so the driver can
            // see it while the call blocks; in Program, that call waits on the reader thread for
            // the next stdin line, which becomes the answer.
            Host.AskHost = question =>
            {
                _output.WriteLine("dialog: " + question);
                _output.Flush();
                return _nextLine();
            };
            Application.logMessageReceived += (message, stack, type) =>
            {
                // Only errors and exceptions are echoed, with the stack on the following lines
                // when there is one; other log types are ignored here.
                if (type == LogType.Error || type == LogType.Exception) Console.Error.WriteLine(type + ": " + message + (stack.Length > 0 ? "\n" + stack : string.Empty));
            };
            Scenes.Register();
            SceneManager.LoadScene(splash ? Scenes.Splash : Scenes.Main);
        }

        public void Tick() => Host.Tick();

        public void Stop() => Host.Clear();

        /// <summary>As in Unity, the program reads its arguments with Environment.GetCommandLineArgs().</summary>
        private static void SetCommandLine(string[] args)
        {
            // Element 0 keeps the real program path, because GetCommandLineArgs puts the program
            // first; args {"a.lcc"} becomes {path, "a.lcc"}.
            var all = new[] { Environment.GetCommandLineArgs()[0] }.Concat(args).ToArray();
            // This relies on the runtime's Environment having a private static field with this
            // name; GetField returns null if it has none.
            typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, all);
        }

        /// <summary>Carries out one input line.</summary>
        public void Execute(string line)
        {
            var words = Split(line);
            // Blank or all-whitespace lines give no words and do nothing.
            if (words.Count == 0) return;
            try
            {
                switch (words[0])
                {
                    case "click": Click(Find(words[1])); break;
                    case "drag": Drag(Find(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)); break;
                    // The words after the target are joined with single spaces, so repeated spaces
                    // survive only inside quotes.
                    case "type": TypeText(Find(words[1]), string.Join(" ", words.Skip(2))); break;
                    case "mouse": Mouse(words); break;
                    case "key": Key(words); break;
                    case "drop": HostWindow.DropFiles(words.Skip(1).ToArray()); break;
                    // With Time.time at 5, "wait 1.5" keeps Waiting true until 6.5; frames keep
                    // ticking, but no further line is taken.
                    case "wait": _waitUntil = Time.time + float.Parse(words[1], CultureInfo.InvariantCulture); break;
                    case "screen": _output.Write(Screen()); break;
                    case "quit": Application.Quit(); break;
                    default: _output.WriteLine("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
            {
                // A missing word, an unknown object, a bad number or a bad key name is reported as
                // one output line instead of ending the run; other exceptions still propagate.
                _output.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Double quotes switch quoting and are dropped, so whitespace inside them stays; a lone
        /// pair "" still yields an empty word. For example, click "Tool Bar/Save" splits into click
        /// and Tool Bar/Save.
        /// </summary>
        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; continue; }
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(current.ToString());
                    current.Clear();
                    any = false;
                    continue;
                }
                current.Append(c);
                any = true;
            }
            if (any) words.Add(current.ToString());
            return words;
        }

        // ------------------------------------------------------------ input

        private static PointerEventData Pointer(GameObject target)
        {
            // The event uses the current mouse position and a single left click, with pointerPress
            // set to the target.
            return new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition,
                button = PointerEventData.InputButton.Left,
                clickCount = 1,
                pointerPress = target
            };
        }

        /// <summary>
        /// Down, up and click are sent in the order a real press produces; ExecuteHierarchy
        /// delivers each one to the nearest handler on the target or its ancestors.
        /// </summary>
        private static void Click(GameObject target)
        {
            var data = Pointer(target);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>A drag on the object from the mouse's position to (x, y): the move takes a frame.</summary>
        private static void Drag(GameObject target, float x, float y)
        {
            var data = Pointer(target);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.beginDragHandler);
            Input.HostMoveMouse(x, y);
            // One frame runs with the mouse already at (x, y) before the drag event, and the
            // position is re-read afterwards from Input.
            Host.Tick();
            data.position = Input.mousePosition;
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.dragHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerUpHandler);
        }

        private static void TypeText(GameObject target, string text)
        {
            // A slider takes the typed number, as if dragged to it.
            if (target.GetComponent<Slider>() is Slider slider) { slider.value = float.Parse(text, CultureInfo.InvariantCulture); return; }
            var field = target.GetComponent<InputField>() ?? throw new ArgumentException("no input field at " + target.name);
            field.text = text;
            // Setting text does not raise onEndEdit, so it is invoked by hand, letting listeners
            // that commit on end of edit run.
            field.onEndEdit.Invoke(text);
        }

        private static void Mouse(List<string> words)
        {
            // "mouse x y" only moves the pointer; a fourth word also sets a button, pressing it
            // for "down" and releasing it for anything else.
            Input.HostMoveMouse(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
            if (words.Count < 4) return;
            // The button defaults to left; its index 0 to 2 is added to Mouse0, so "mouse 10 20
            // down right" presses Mouse1.
            int button = words.Count > 4 ? Array.IndexOf(new[] { "left", "right", "middle" }, words[4]) : 0;
            if (button < 0) throw new ArgumentException("mouse button: left, right or middle");
            Input.HostSetKey(KeyCode.Mouse0 + button, words[3] == "down");
        }

        private static void Key(List<string> words)
        {
            // The key name is matched case-insensitively against KeyCode. With no third word the
            // key is pressed and released at once; "down" or "up" sets one side only, and any
            // other word does nothing.
            var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
            if (words.Count < 3 || words[2] == "down") Input.HostSetKey(key, true);
            if (words.Count < 3 || words[2] == "up") Input.HostSetKey(key, false);
        }

        // ------------------------------------------------------------ finding objects

        private static string Bare(string name) => name.EndsWith("(Clone)") ? name.Substring(0, name.Length - 7) : name;

        /// <summary>
        /// UIMgr's children come before the scene roots, which decides which match counts first for
        /// a "#n" index.
        /// </summary>
        private static IEnumerable<Transform> Roots()
        {
            var roots = new List<Transform>();
            var ui = UIMgr.Instance;
            if (ui != null) roots.AddRange(ui.transform.Cast<Transform>());
            roots.AddRange(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null));
            return roots.Where(t => t.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// An object by its path of names from the view down ("(Clone)" may be left out; "name#2"
        /// picks the second active object of that name).
        /// </summary>
        public static GameObject Find(string path)
        {
            var parts = path.Split('/');
            IEnumerable<Transform> candidates = Roots();
            Transform current = null;
            foreach (var part in parts)
            {
                string name = part;
                int index = 1;
                int hash = part.LastIndexOf('#');
                // The index is used only if the "#" is not the first character and a number
                // follows it; otherwise the whole part is the name.
                if (hash > 0 && int.TryParse(part.Substring(hash + 1), out index)) name = part.Substring(0, hash);
                var matches = candidates.Where(t => t.gameObject.activeInHierarchy && (t.name == name || Bare(t.name) == name)).ToList();
                // If there are no direct children with that name, any active descendant of the
                // previous match is accepted, so intermediate levels can be skipped; the first
                // part has no such fallback.
                if (matches.Count == 0 && current != null)
                {
                    matches = current.GetComponentsInChildren<Transform>().Where(t => t != current && (t.name == name || Bare(t.name) == name)).ToList();
                }
                // This ArgumentException is caught in Execute and printed as "no object at"
                // followed by the path.
                if (matches.Count < index) throw new ArgumentException("no object at " + path);
                current = matches[index - 1];
                candidates = current.Cast<Transform>();
            }
            return current.gameObject;
        }

        // ------------------------------------------------------------ screen

        /// <summary>The open views: their active objects with texts and states.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            sb.AppendLine(HostWindow.Describe());
            var ui = UIMgr.Instance;
            // Views are UIMgr's active children that carry a BaseView.
            var views = ui == null ? new List<Transform>() : ui.transform.Cast<Transform>().Where(t => t.gameObject.activeInHierarchy && t.GetComponent<BaseView>() != null).ToList();
            foreach (var view in views) Describe(view, sb);
            foreach (var root in Roots())
            {
                // Other active scene roots with a Canvas somewhere below them, such as the splash,
                // are listed as views too; the parent check skips UIMgr's children, which were
                // already listed above.
                if (root.parent == null && root.GetComponentInChildren<Canvas>() != null && (ui == null || root != ui.transform)) Describe(root, sb);
            }
            var logger = OutLogger.instance;
            // The log section appears only when a logger exists and has screen logging turned on.
            if (logger != null && logger.logScreen)
            {
                sb.AppendLine("log");
                foreach (var line in logger.ScreenLines) sb.AppendLine("  " + line);
            }
            return sb.ToString();
        }

        private static void Describe(Transform root, StringBuilder sb)
        {
            sb.AppendLine("view " + Bare(root.name));
            foreach (var t in root.GetComponentsInChildren<Transform>())
            {
                if (t == root) continue;
                string state = State(t.gameObject);
                // Objects with no state are skipped, but their children are still listed, for
                // example "  Panel/Save [button]".
                if (state != null) sb.AppendLine("  " + PathOf(t, root) + " " + state);
            }
        }

        private static string PathOf(Transform t, Transform root)
        {
            var names = new List<string>();
            // Climbs from t to root and prepends bare names, so the path is relative to the view
            // and can be used in Find.
            for (var x = t; x != root; x = x.parent) names.Insert(0, Bare(x.name));
            return string.Join("/", names);
        }

        private static string State(GameObject go)
        {
            var parts = new List<string>();
            var toggle = go.GetComponent<Toggle>();
            // A toggle is reported instead of a button, and an input field is reported instead of
            // a text label.
            if (toggle != null) parts.Add("[toggle " + (toggle.isOn ? "on" : "off") + "]");
            else if (go.GetComponent<Button>() is Button button) parts.Add(button.interactable ? "[button]" : "[button disabled]");
            if (go.GetComponent<InputField>() is InputField field) parts.Add("[input \"" + field.text + "\"]");
            else if (go.GetComponent<TMP_Text>() is TMP_Text label && !string.IsNullOrEmpty(label.text)) parts.Add("\"" + label.text.Replace("\n", "\\n") + "\"");
            // A value of 0.5 prints as 0.5 and one third prints as 0.33.
            if (go.GetComponent<Slider>() is Slider slider) parts.Add("[slider " + slider.value.ToString("0.##", CultureInfo.InvariantCulture) + "]");
            if (go.GetComponent<RawImage>() is RawImage raw && raw.texture != null) parts.Add("[image " + raw.texture.width + "x" + raw.texture.height + "]");
            // Returning null tells Describe to skip the object.
            return parts.Count == 0 ? null : string.Join(" ", parts);
        }
    }
}
