/*
 * Runs a console loop that drives a small world. Host puts the player, a ship with a Rigidbody,
 * the map, the HUD and the plugin each on its own GameObject. It steps them by sending Update,
 * OnGUI or FixedUpdate to every object in the order they were spawned. Program reads commands from
 * standard input and acts on that world: it moves or seats the player, moves the ship, adds map
 * pins, toggles the map's typing flag, presses keys, clicks and sails. It then prints the ship's
 * pose or what the last OnGUI pass drew. Keys, clicks and drawn items live in static Input and GUI
 * state that Host sets and reads around each frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PassageWind.Example
{
    // Plays the game's part for Passage Wind on the stand-ins of stubs/: a small world with the
    // local player, one ship, the map and the HUD, and the plugin added as the loader adds it.
    public class Host
    {
        public readonly Player Player;
        public readonly Ship Ship;

        private readonly List<GameObject> m_world = new List<GameObject>();

        public Host()
        {
            Player = Spawn("Player", Vector3.zero).AddComponent<Player>();
            // Pins added with GetPlayerID, as the pin command does, carry this owner ID of 1.
            Player.m_playerID = 1L;
            Player.m_localPlayer = Player;
            Ship = Spawn("Ship", new Vector3(0f, 0f, 6f)).AddComponent<Ship>();
            // The shown Rigidbody runs no physics, so the ship moves only when code sets its
            // transform.
            Ship.gameObject.AddComponent<Rigidbody>();
            Spawn("Minimap", Vector3.zero).AddComponent<Minimap>();
            Spawn("MessageHud", Vector3.zero).AddComponent<MessageHud>();
            // AddComponent runs Awake at once, so the plugin is added last: Minimap.instance,
            // MessageHud.instance and Player.m_localPlayer are already set when its Awake runs.
            Spawn("BepInEx_Manager", Vector3.zero).AddComponent<PassageWindPlugin>();
        }

        private GameObject Spawn(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            m_world.Add(go);
            return go;
        }

        // One frame: Update, then an OnGUI pass, on every object, as the engine runs them.
        public void Frame()
        {
            // Objects run in spawn order, so the plugin's Update comes after those of the player,
            // ship, map and HUD.
            foreach (GameObject go in m_world) go.SendMessage("Update");
            // drawn is cleared only here, so after Frame it holds exactly this frame's OnGUI
            // items.
            GUI.drawn.Clear();
            foreach (GameObject go in m_world) go.SendMessage("OnGUI");
            // A click that no button took is dropped at the end of the frame rather than carried
            // into the next.
            GUI.clicked = false;
        }

        // Holds the keys for one frame, then runs one frame with them released.
        public void Press(params KeyCode[] keys)
        {
            Input.SetKeys(keys);
            Frame();
            // GetKeyDown compares against the previous frame's keys, so this release frame is
            // needed for the same keys, pressed again by the next Press, to count as going down.
            Input.SetKeys();
            Frame();
        }

        public void Click(float x, float y)
        {
            GUI.clicked = true;
            GUI.clickPoint = new Vector2(x, y);
            Frame();
        }

        public void Sail(int steps)
        {
            // Each step sends FixedUpdate to every object, with no Update or OnGUI in between.
            for (int i = 0; i < steps; i++)
                foreach (GameObject go in m_world) go.SendMessage("FixedUpdate");
        }
    }

    public static class Program
    {
        private const string Usage = "commands: key KEYS | player X Y Z | ship X Y Z | board | leave | pin X Z NAME"
                                   + " | typing on|off | sail N | screen | click X Y";

        public static void Main()
        {
            Host host = new Host();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                // With redirected input each command is echoed, so a transcript shows each command
                // above its output.
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                try
                {
                    if (!Run(host, words)) Console.WriteLine(Usage);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException)
                {
                    Console.WriteLine(Usage);
                }
            }
        }

        private static bool Run(Host host, string[] words)
        {
            switch (words[0])
            {
                case "key":
                    // Keys are joined by plus, as in key LeftAlt+R; Enum.Parse matches names
                    // case-insensitively.
                    string[] names = words[1].Split('+');
                    KeyCode[] keys = new KeyCode[names.Length];
                    for (int i = 0; i < names.Length; i++)
                        keys[i] = (KeyCode)Enum.Parse(typeof(KeyCode), names[i], true);
                    host.Press(keys);
                    return true;
                case "player":
                    host.Player.transform.position = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
                    return true;
                case "ship":
                    host.Ship.transform.position = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
                    return true;
                case "board":
                    // The player is seated only once, however often board is given.
                    if (!host.Ship.m_players.Contains(host.Player)) host.Ship.m_players.Add(host.Player);
                    return true;
                case "leave":
                    host.Ship.m_players.Remove(host.Player);
                    return true;
                case "pin":
                    // Words after the two coordinates are rejoined with single spaces, so pin 10
                    // 20 PW Harbor adds the pin PW Harbor at world (10, 0, 20).
                    Minimap.instance.AddPin(new Vector3(Number(words[1]), 0f, Number(words[2])), Minimap.PinType.Icon3,
                        string.Join(" ", words, 3, words.Length - 3), true, false, host.Player.GetPlayerID(),
                        new Splatform.PlatformUserID(""));
                    return true;
                case "typing":
                    // Any word other than on turns typing off.
                    Minimap.instance.m_nameInputFocused = words[1] == "on";
                    return true;
                case "sail":
                    host.Sail(int.Parse(words[1], CultureInfo.InvariantCulture));
                    Console.WriteLine("ship at " + host.Ship.transform.position + ", heading "
                        + host.Ship.transform.eulerAngles.y.ToString("F1", CultureInfo.InvariantCulture));
                    return true;
                case "screen":
                    host.Frame();
                    PrintScreen();
                    return true;
                case "click":
                    host.Click(Number(words[1]), Number(words[2]));
                    PrintScreen();
                    return true;
                default:
                    return false;
            }
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static void PrintScreen()
        {
            // PrintScreen runs no frame itself, so its callers run Frame or Click first to fill
            // drawn with a fresh pass.
            if (GUI.drawn.Count == 0) Console.WriteLine("  (nothing drawn)");
            foreach (GUIItem item in GUI.drawn) Console.WriteLine("  " + item);
        }
    }
}
