/*
 * Ends the other running instances of a named program by matching process names with and without
 * an .exe suffix, skipping the calling process. A failure on one process is logged and the scan
 * goes on.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DordaTra.Common.Utils
{
    public static class ProgramUtil
    {
        /// <summary>
        /// Ends every running process of that program ("Updater.exe" or "Updater"), except this
        /// one. A name that the system cut short (15 characters on Linux) still matches.
        /// </summary>
        public static void KillProcessByName(string processName)
        {
            if (string.IsNullOrEmpty(processName))
            {
                return;
            }
            // Process names carry no extension, so "Updater.exe" becomes "Updater"; the unchanged
            // string is still compared below as a second match.
            string name = processName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                ? Path.GetFileNameWithoutExtension(processName)
                : processName;
            int self = Environment.ProcessId;
            foreach (Process process in Process.GetProcesses())
            {
                // Each Process object that GetProcesses returns is disposed, including those
                // skipped by continue.
                using (process)
                {
                    string running;
                    try
                    {
                        running = process.ProcessName;
                    }
                    catch (Exception)
                    {
                        // Ended while being listed.
                        continue;
                    }
                    // A 15-character running name counts as a cut-short form, so
                    // "VeryLongUpdaterApp" matches a running "VeryLongUpdater".
                    bool match = running == name || running == processName
                        || (running.Length == 15 && name.StartsWith(running, StringComparison.Ordinal));
                    if (!match || process.Id == self)
                    {
                        continue;
                    }
                    try
                    {
                        process.Kill();
                        // The wait lasts at most 5 seconds and its result is not checked, so the
                        // success line is logged even when the process has not exited yet.
                        process.WaitForExit(5000);
                        UnityEngine.Debugger.Log("killed process " + running + " (" + process.Id + ")");
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debugger.LogWarning("cannot end process " + processName + ": " + e.Message);
                    }
                }
            }
        }
    }
}
