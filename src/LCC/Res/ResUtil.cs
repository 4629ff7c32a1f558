using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TriLibCore.SFB;
using UnityEngine;

namespace DordaTra.LCC.Res
{
    /// <summary>
    /// Path helpers (either separator), the sandbox under Application.persistentDataPath, folder
    /// copy and delete, and the file dialog.
    /// </summary>
    public static class ResUtil
    {
        /// <summary>
        /// The folder part of a path, without a trailing separator: "C:/a/b.lcc" gives "C:/a".
        /// </summary>
        public static string GetDirectoryByPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            int index = path.LastIndexOfAny(new[] { '/', '\\' });
            return index < 0 ? string.Empty : path.Substring(0, index);
        }

        /// <summary>
        /// The file name with its extension: "C:/a/b.lcc" gives "b.lcc".
        /// </summary>
        public static string GetFileNameByPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            int index = path.LastIndexOfAny(new[] { '/', '\\' });
            return path.Substring(index + 1);
        }

        /// <summary>
        /// A path relative to the sandbox (Application.persistentDataPath) made absolute.
        /// </summary>
        public static string GetSandBoxPath(string relativePath)
        {
            return Path.Combine(Application.persistentDataPath, relativePath ?? string.Empty).Replace('\\', '/');
        }

        /// <summary>
        /// Deletes a folder and everything in it; a relative path is taken under the sandbox.
        /// </summary>
        public static void DelDir(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            string fullPath = Path.IsPathRooted(path) ? path : GetSandBoxPath(path);
            try
            {
                if (Directory.Exists(fullPath))
                {
                    Directory.Delete(fullPath, true);
                }
            }
            catch (Exception e)
            {
                Debugger.LogException(e);
            }
        }

        /// <summary>
        /// Copies the files of sourceDir that match searchPattern into destDir, keeping the
        /// sub-folders, on a worker thread. progress gets the copied share (0..1) on the caller's
        /// thread. The result is false when a copy failed.
        /// </summary>
        public static Task<bool> CopyFilesAsync(string sourceDir, string destDir, string searchPattern, SearchOption searchOption, Action<float> progress = null)
        {
            IProgress<float> reporter = progress != null ? new Progress<float>(progress) : null;
            return Task.Run(() =>
            {
                try
                {
                    string[] files = Directory.GetFiles(sourceDir, searchPattern, searchOption);
                    Directory.CreateDirectory(destDir);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string target = Path.Combine(destDir, Path.GetRelativePath(sourceDir, files[i]));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(files[i], target, true);
                        reporter?.Report((i + 1f) / files.Length);
                    }
                    if (files.Length == 0)
                    {
                        reporter?.Report(1f);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Debugger.LogException(e);
                    return false;
                }
            });
        }

        /// <summary>
        /// Asks for one file with the system's file dialog; the chosen path, or an empty string
        /// when the dialog was cancelled (callers pass the result on unchecked).
        /// </summary>
        public static Task<string> BrowserSelectFile(string title, string[] extensions)
        {
            ExtensionFilter[] filters = { new ExtensionFilter(string.Join(", ", extensions), extensions) };
            IList<ItemWithStream> items = StandaloneFileBrowser.OpenFilePanel(title, "", filters, false);
            string path = items != null && items.Count > 0 ? items[0].Name : null;
            return Task.FromResult(path ?? string.Empty);
        }
    }
}
