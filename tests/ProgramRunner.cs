using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using DordaTra.LCC.Config;
using DordaTra.LCC.Network;
using LCC.Player;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LCC.Tests
{
    /// <summary>
    /// Starts the program as the player does, in a fresh persistentDataPath, and afterwards clears
    /// the engine stand-in's objects and puts the program's statics back to their first values.
    /// </summary>
    public sealed class ProgramRunner : IDisposable
    {
        private static readonly List<(FieldInfo field, object value)> s_Statics;

        // An explicit static constructor takes the snapshot before the first run, not at the first use of the field.
        static ProgramRunner()
        {
            s_Statics = SnapshotStatics();
        }
        private readonly string _root = Path.Combine(Path.GetTempPath(), "lcc-tests", Guid.NewGuid().ToString("N"));

        private readonly Queue<string> _answers = new Queue<string>();
        private readonly StringWriter _output = new StringWriter();
        private Session _session;

        public string DataPath => Path.Combine(_root, "data");

        /// <summary>
        /// False (the default): config.ini holds this machine's benchmark result, as an earlier
        /// start leaves it, so the start-up benchmark does not run. True: a first start.
        /// </summary>
        public bool FirstStart { get; set; }

        /// <summary>What the player printed: answers to `screen` lines, dialog questions.</summary>
        public string Output => _output.ToString();

        /// <summary>
        /// Starts the program as the player does, with these command-line arguments, at the main
        /// scene (or the splash), and lets the first frames run.
        /// </summary>
        public void Start(params string[] args) => Start(false, args);

        public void Start(bool splash, params string[] args)
        {
            Directory.CreateDirectory(_root);
            // The update check at start-up goes to this machine (port 9: nothing answers), unless a
            // test has pointed it at its own update server.
            if (Environment.GetEnvironmentVariable(NetConfig.SERVER_VARIABLE) == null) Environment.SetEnvironmentVariable(NetConfig.SERVER_VARIABLE, "http://127.0.0.1:9");
            if (!FirstStart) MarkBenchmarked();
            _session = new Session(_output, () => _answers.Count > 0 ? _answers.Dequeue() : string.Empty);
            _session.Start(args, splash, DataPath);
            Run(0.1f);
        }

        /// <summary>The answer the next file dialog gets.</summary>
        public void Answer(string line) => _answers.Enqueue(line);

        /// <summary>Input lines as the player takes them, a frame after each.</summary>
        public void Input(params string[] lines)
        {
            foreach (var line in lines)
            {
                _session.Execute(line);
                Host.Tick();
            }
        }

        public string Screen() => _session.Screen();

        public void Run(float seconds) => Host.Run(seconds);

        public bool RunUntil(Func<bool> condition, float maxSeconds = 30f) => Host.RunUntil(condition, maxSeconds);

        public void StartEngine()
        {
            Directory.CreateDirectory(_root);
            Host.Start(DataPath);
        }

        /// <summary>A new empty folder under this run's temporary root.</summary>
        public string NewFolder(string name)
        {
            string dir = Path.Combine(_root, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public void Dispose()
        {
            Host.Clear();
            foreach (var (field, value) in s_Statics) field.SetValue(null, value);
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        private void MarkBenchmarked()
        {
            Directory.CreateDirectory(DataPath);
            string path = Path.Combine(DataPath, "config.ini");
            var config = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            var info = config["lccInfo"] as JObject ?? new JObject();
            info["version"] = LCCInfo.VERSION;
            info["cpu"] = SystemInfo.processorType + " [" + SystemInfo.processorCount + " cores]";
            info["gpu"] = SystemInfo.graphicsDeviceName;
            config["lccInfo"] = info;
            File.WriteAllText(path, config.ToString());
        }

        private static List<(FieldInfo, object)> SnapshotStatics()
        {
            var list = new List<(FieldInfo, object)>();
            var types = new HashSet<Type>();
            foreach (var type in typeof(ConfigData).Assembly.GetTypes())
            {
                for (var t = type; t != null && t.Assembly == typeof(ConfigData).Assembly; t = t.BaseType)
                {
                    if (!t.ContainsGenericParameters) types.Add(t);
                }
            }
            foreach (var t in types)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral && !f.IsInitOnly) list.Add((f, f.GetValue(null)));
                }
            }
            return list;
        }
    }
}
