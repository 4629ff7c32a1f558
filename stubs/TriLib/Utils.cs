// Stand-in for TriLib's TriLibCore.Utils helpers (FileUtils, ArrayUtils, CustomDataHelper,
// Dispatcher) and TriLibCore.Readers (the TriLib library is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TriLibCore
{
    /// <summary>The model formats this loader reads (glTF through SharpGLTF); zip archives holding one are read by AssetLoaderZip.</summary>
    public static class Readers
    {
        public static IList<string> Extensions { get; } = new List<string> { "gltf", "glb" }.AsReadOnly();
    }
}

namespace TriLibCore.Utils
{
    public static class FileUtils
    {
        /// <summary>The extension in lower case, without its dot unless asked; "" when there is none.</summary>
        public static string GetFileExtension(string path, bool removeDot = true)
        {
            if (path == null) return null;
            var extension = Path.GetExtension(path).ToLowerInvariant();
            return removeDot && extension.StartsWith(".") ? extension.Substring(1) : extension;
        }
    }

    public static class ArrayUtils
    {
        public static bool ContainsType<T>(IList items)
        {
            if (items == null) return false;
            foreach (var item in items)
            {
                if (item is T) return true;
            }
            return false;
        }

        public static void Add<T>(ref T[] array, T item)
        {
            var length = array?.Length ?? 0;
            Array.Resize(ref array, length + 1);
            array[length] = item;
        }
    }

    /// <summary>Custom data handed to a load: a dictionary keyed by the data's type.</summary>
    public static class CustomDataHelper
    {
        public static Dictionary<Type, object> CreateCustomDataDictionaryWithData<T>(T data)
        {
            return new Dictionary<Type, object> { { typeof(T), data } };
        }

        public static T GetCustomData<T>(object customData) where T : class
        {
            if (customData is Dictionary<Type, object> dictionary)
            {
                if (dictionary.TryGetValue(typeof(T), out var value)) return value as T;
                foreach (var item in dictionary.Values)
                {
                    if (item is T found) return found;
                }
                return null;
            }
            return customData as T;
        }
    }

    /// <summary>Runs actions on the main thread, at the next pump of the engine's synchronization context (a later point of the frame loop).</summary>
    public static class Dispatcher
    {
        public static void InvokeAsync(Action action)
        {
            if (action == null) return;
            UnitySynchronizationContext.Instance.Post(_ => action(), null);
        }
    }
}
