/*
 * Keeps docks as named world points in one indented JSON file and gives the plugin helpers to
 * load, save and edit the list. Init must run before Load or SaveAll, because both use the path it
 * builds. Upsert and Remove change the caller's list in place and then rewrite the whole file from
 * that list, so the list passed in is treated as the full set of docks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;
using UnityEngine;

namespace PassageWind
{
    // A dock is just a named world point. The ship sails to Position.
    public class PassageDock
    {
        /// <summary>
        /// The position is stored as three plain floats so the JSON holds simple numbers; Position
        /// rebuilds the Vector3 from them.
        /// </summary>
        public string Name;
        public float X;
        public float Y;
        public float Z;

        public PassageDock() { } // for JSON deserialization

        public PassageDock(string name, Vector3 position)
        {
            Name = name;
            X = position.x;
            Y = position.y;
            Z = position.z;
        }

        /// <summary>
        /// JsonIgnore keeps this computed property out of the file, so only X, Y and Z are written
        /// and read back.
        /// </summary>
        [JsonIgnore]
        public Vector3 Position { get { return new Vector3(X, Y, Z); } }
    }

    public class DockFile
    {
        public int Version = 1;
        public List<PassageDock> Docks = new List<PassageDock>();
    }

    // ----- dock store: a single JSON file in the BepInEx config folder -----
    public static class DockStore
    {
        private static string m_path;

        internal static void Init()
        {
            m_path = Path.Combine(Paths.ConfigPath, "passagewind_docks.json");
        }

        public static string FilePath { get { return m_path; } }

        public static List<PassageDock> Load()
        {
            try
            {
                // A missing file is not an error: on first run the result is an empty list.
                if (!File.Exists(m_path))
                    return new List<PassageDock>();
                DockFile f = JsonConvert.DeserializeObject<DockFile>(File.ReadAllText(m_path));
                if (f == null || f.Docks == null)
                    return new List<PassageDock>();
                // Entries without a name are dropped, because every lookup, selection and menu row
                // works by name.
                f.Docks.RemoveAll(d => d == null || string.IsNullOrEmpty(d.Name));
                return f.Docks;
            }
            catch (Exception ex)
            {
                // A read or parse failure is logged and treated as no docks, so the next save
                // rewrites the file from whatever list it is given.
                PassageWindPlugin.Debug("failed to load dock file: " + ex.Message);
                return new List<PassageDock>();
            }
        }

        public static void SaveAll(List<PassageDock> docks)
        {
            try
            {
                DockFile f = new DockFile();
                f.Docks = docks ?? new List<PassageDock>();
                // Creates the config folder if it is absent; WriteAllText then replaces the whole
                // file.
                Directory.CreateDirectory(Path.GetDirectoryName(m_path));
                File.WriteAllText(m_path, JsonConvert.SerializeObject(f, Formatting.Indented));
            }
            catch (Exception ex)
            {
                PassageWindPlugin.Debug("failed to save dock file: " + ex.Message);
            }
        }

        public static PassageDock Find(List<PassageDock> docks, string name)
        {
            // The match is exact and case-sensitive, and the first dock with that name wins.
            if (docks != null && !string.IsNullOrEmpty(name))
                foreach (PassageDock d in docks)
                    if (d.Name == name) return d;
            return null;
        }

        public static void Upsert(List<PassageDock> docks, PassageDock dock)
        {
            PassageDock existing = Find(docks, dock.Name);
            if (existing != null)
            {
                // Replacing at the same index keeps list order, which the menu numbering and the
                // import fallback selection depend on.
                int i = docks.IndexOf(existing);
                docks[i] = dock;
            }
            else
            {
                docks.Add(dock);
            }
            SaveAll(docks);
        }

        public static void Remove(List<PassageDock> docks, string name)
        {
            PassageDock existing = Find(docks, name);
            if (existing != null)
            {
                docks.Remove(existing);
                SaveAll(docks);
            }
        }

        public static string NextUntitledName(List<PassageDock> docks)
        {
            // Starts at count plus one and steps past names already taken: with "Dock 1" and "Dock
            // 3" stored, n starts at 3, which is taken, so "Dock 4" is returned.
            int n = docks.Count + 1;
            while (Find(docks, "Dock " + n) != null) n++;
            return "Dock " + n;
        }
    }
}
