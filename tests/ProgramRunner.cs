using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using DordaTra.LCC.Config;
using UnityEngine;

namespace LCC.Tests
{
    /// <summary>
    /// Starts the program as the player does, in a fresh persistentDataPath, and afterwards clears
    /// the engine stand-in's objects and puts the program's statics back to their first values.
    /// </summary>
    public sealed class ProgramRunner : IDisposable
    {
        private static readonly List<(FieldInfo field, object value)> s_Statics = SnapshotStatics();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "lcc-tests", Guid.NewGuid().ToString("N"));

        public string DataPath => Path.Combine(_root, "data");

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
