// Stand-in for TriLib's TriLibCore.SFB file browser (the TriLib library is not available here):
// the OS file dialog is the host's, asked through UnityEngine.Host.AskHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    /// <summary>A chosen file: its path (Name), and a stream when the file came as data rather than a path.</summary>
    public class ItemWithStream
    {
        public string Name { get; set; }
        public Stream Stream { get; set; }

        public bool HasData => !string.IsNullOrWhiteSpace(Name) || Stream != null;

        /// <summary>The item's stream, or null for an item known by its path only (then it is read by name).</summary>
        public Stream OpenStream() => Stream;
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// Asks the host to choose a file: the question names the title, the directory and the filters;
        /// the answer is a path (several separated by '|' when multiselect), null or empty for a cancel,
        /// which gives an empty list.
        /// </summary>
        public static IList<ItemWithStream> OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var items = new List<ItemWithStream>();
            var ask = Host.AskHost;
            if (ask == null)
            {
                Debug.LogWarning("File dialog \"" + title + "\": no host answers dialogs, taken as a cancel");
                return items;
            }
            var answer = ask(Question(title, directory, extensions, multiselect));
            if (string.IsNullOrWhiteSpace(answer)) return items;
            var paths = multiselect ? answer.Split('|') : new[] { answer };
            foreach (var path in paths)
            {
                var p = path.Trim().Trim('"');
                if (p.Length > 0) items.Add(new ItemWithStream { Name = Path.GetFullPath(p) });
            }
            return items;
        }

        /// <summary>The same dialog, asked on the main thread at a later point of the frame loop; the callback gets the chosen items.</summary>
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<IList<ItemWithStream>> cb)
        {
            Utils.Dispatcher.InvokeAsync(() => cb?.Invoke(OpenFilePanel(title, directory, extensions, multiselect)));
        }

        private static string Question(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var text = "Open file: " + title;
            if (!string.IsNullOrEmpty(directory)) text += " (in " + directory + ")";
            if (extensions != null && extensions.Length > 0)
            {
                text += "; filters: " + string.Join("; ", extensions.Select(f =>
                {
                    var patterns = string.Join(", ", (f.Extensions ?? new string[0]).Select(e => e == "*" ? "*.*" : "*." + e));
                    return string.IsNullOrEmpty(f.Name) ? patterns : f.Name + " (" + patterns + ")";
                }));
            }
            if (multiselect) text += "; several paths may be given, separated by |";
            return text + ". Path (empty: cancel)?";
        }
    }
}
