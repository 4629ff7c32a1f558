/*
 * Collects Unity's log messages through Application.logMessageReceived, subscribed only while the
 * component is enabled, and formats each one as a timestamped entry. Entries go to a file opened
 * when baseDir is set; until then they wait in a bounded pending list, which is written into the
 * new file in order once it opens. One lock guards the writer, the pending list and the screen
 * lines, which the callback, the baseDir setter and ScreenLines all share. The instance property
 * finds or makes the single object and keeps it across scene loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Dordatra.Log
{
    /// <summary>
    /// Writes every log message to baseDir/Logs/&lt;start time&gt;.log (messages logged before
    /// baseDir is set are written once it is) and, while logScreen is on, keeps the latest lines
    /// for the on-screen log.
    /// </summary>
    public class OutLogger : MonoBehaviour
    {
        public const string LOG_DIR = "Logs";
        public const int SCREEN_LINES_MAX = 100;
        /// <summary>
        /// Lines kept while baseDir is not set yet; older ones are dropped past this.
        /// </summary>
        public const int PENDING_LINES_MAX = 10000;

        private static OutLogger _instance;

        private readonly object _syncRoot = new object();
        private readonly List<string> _pending = new List<string>();
        private readonly List<string> _screenLines = new List<string>();
        private string _baseDir;
        private StreamWriter _writer;

        /// <summary>
        /// The logger object, made (and kept across scenes) at first use.
        /// </summary>
        public static OutLogger instance
        {
            get
            {
                // Awake may already have set _instance; otherwise an OutLogger already in the
                // scene is used before a new one is made.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<OutLogger>();
                    if (_instance == null)
                    {
                        var go = new GameObject("OutLogger");
                        DontDestroyOnLoad(go);
                        _instance = go.AddComponent<OutLogger>();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The folder under which the Logs folder and the log file are made.
        /// </summary>
        public string baseDir
        {
            get { return _baseDir; }
            set
            {
                lock (_syncRoot)
                {
                    // Setting the same folder again keeps the open file instead of starting
                    // another.
                    if (_baseDir == value)
                    {
                        return;
                    }
                    _baseDir = value;
                    // The earlier file is closed first; a null or empty folder leaves no writer,
                    // so later entries collect in _pending again.
                    CloseWriter();
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    try
                    {
                        string dir = Path.Combine(value, LOG_DIR);
                        Directory.CreateDirectory(dir);
                        // The name is the local time of this call, to the second, so two opens in
                        // the same second share a file, and FileMode.Append adds to it rather than
                        // overwriting it.
                        string logFilePath = Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log");
                        var stream = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        // UTF8Encoding(false) writes no byte-order mark, and AutoFlush sends each
                        // line to the file at once.
                        _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                        foreach (string line in _pending)
                        {
                            _writer.WriteLine(line);
                        }
                        // Cleared only after every pending entry is written, so if opening or
                        // writing fails, _pending still holds them all.
                        _pending.Clear();
                    }
                    catch (Exception e)
                    {
                        _writer = null;
                        Console.Error.WriteLine("OutLogger: cannot write the log file: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// When on, the latest log lines are kept for the screen (ScreenLines).
        /// </summary>
        public bool logScreen { get; set; }

        /// <summary>
        /// The latest lines logged while logScreen was on, oldest first.
        /// </summary>
        public string[] ScreenLines
        {
            get
            {
                lock (_syncRoot)
                {
                    // Returns a copy, so callers can read it outside the lock while logging goes
                    // on.
                    return _screenLines.ToArray();
                }
            }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void OnEnable()
        {
            Application.logMessageReceived += OnLogMessageReceived;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
        }

        private void OnDestroy()
        {
            lock (_syncRoot)
            {
                CloseWriter();
            }
        }

        private void OnApplicationQuit()
        {
            lock (_syncRoot)
            {
                _writer?.Flush();
            }
        }

        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Time to the millisecond, then the LogType name, as in "[...][Warning] message".
            string line = string.Format("[{0:yyyy-MM-dd HH:mm:ss.fff}][{1}] {2}", DateTime.Now, type, condition);
            // Only errors, exceptions and asserts with a non-empty stack trace get it appended to
            // the entry; the screen always gets the one-line form.
            bool withStack = (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) && !string.IsNullOrEmpty(stackTrace);
            lock (_syncRoot)
            {
                string entry = withStack ? line + Environment.NewLine + stackTrace.TrimEnd() : line;
                if (_writer != null)
                {
                    _writer.WriteLine(entry);
                }
                else
                {
                    _pending.Add(entry);
                    // Keeps at most PENDING_LINES_MAX entries: the one past 10000 drops the
                    // oldest.
                    if (_pending.Count > PENDING_LINES_MAX)
                    {
                        _pending.RemoveAt(0);
                    }
                }
                if (logScreen)
                {
                    _screenLines.Add(line);
                    // Likewise keeps the latest 100 lines, oldest removed first.
                    if (_screenLines.Count > SCREEN_LINES_MAX)
                    {
                        _screenLines.RemoveAt(0);
                    }
                }
            }
        }

        private void CloseWriter()
        {
            // Callers hold _syncRoot, so no entry is written while the writer closes.
            _writer?.Dispose();
            _writer = null;
        }
    }
}
