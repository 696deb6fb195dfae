/*
 * Runs the mod from Unity's callbacks: Awake binds the config and loads docks, Update turns key
 * presses into actions or builds the on-screen prompt, and OnGUI draws either that prompt or the
 * dock menu. State lives in static fields that these callbacks share with the pilot component.
 * ActivePilot marks the single trip in progress. StartTrip adds a PassageWindPilot to the seated
 * ship, and StopTrip or the pilot ending itself clears ActivePilot through OnPilotDestroyed. Each
 * dock action reloads the JSON file before changing it, so it works on the stored list rather than
 * a stale copy.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace PassageWind
{
    // Passage Wind - a ship you are seated on sails itself to a chosen dock, in a
    // straight line at Cruise, Standard, or Full speed. Docks are kept in a JSON
    // file; they can be recorded in place or imported from map pins.
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class PassageWindPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.passagewind.passagewind";
        public const string PluginName = "Passage Wind";
        public const string PluginVersion = "0.2.0";

        /// <summary>
        /// Set in Awake; Debug checks it for null, so log calls made before Awake are silently
        /// dropped.
        /// </summary>
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> DebugLogging;
        internal static ConfigEntry<bool> DropMapPins;
        internal static ConfigEntry<string> MapPinPrefix;
        internal static ConfigEntry<string> RoutePinIcon;

        /// <summary>
        /// Holds a dock name, not an index, and is persisted in the config. It can name a dock that
        /// no longer exists; the prompt then shows "no dock selected" and StartTrip refuses to
        /// start.
        /// </summary>
        internal static ConfigEntry<string> SelectedDock;

        internal static ConfigEntry<float> ArriveRadius;
        internal static ConfigEntry<float> TurnRate;
        internal static ConfigEntry<float> StartRange;

        /// <summary>
        /// Valid range is 0 to 2, indexing GearLabels and GearSpeed. It is clamped at load and
        /// again wherever it is read, because the config file can hold any int.
        /// </summary>
        internal static ConfigEntry<int> GearIndex;
        internal static ConfigEntry<float> CruiseSpeed;
        internal static ConfigEntry<float> StandardSpeed;
        internal static ConfigEntry<float> FullSpeed;

        internal static ConfigEntry<KeyboardShortcut> MenuKey;
        internal static ConfigEntry<KeyboardShortcut> DepartKey;
        internal static ConfigEntry<KeyboardShortcut> GearKey;
        internal static ConfigEntry<KeyboardShortcut> RecordKey;
        internal static ConfigEntry<KeyboardShortcut> ImportKey;

        /// <summary>
        /// Assigned by StartTrip only after Setup succeeds. It is cleared by StopTrip, or by
        /// OnPilotDestroyed when the pilot destroys itself on arrival or when it loses its ship.
        /// </summary>
        internal static PassageWindPilot ActivePilot;

        /// <summary>
        /// Cached dock list that the prompt and menu read every frame. It is reloaded from disk
        /// when the menu opens and before each trip, record or import.
        /// </summary>
        private static List<PassageDock> m_docks;
        /// <summary>
        /// Rebuilt on every Update and drawn in OnGUI; a null value means no bar is drawn.
        /// </summary>
        private static string m_prompt;
        private static GUIStyle m_promptStyle;
        private static GUIStyle m_menuTitleStyle;
        private static GUIStyle m_menuHintStyle;

        private static bool m_menuOpen;
        private static Vector2 m_menuScroll;

        /// <summary>
        /// Previous-frame key state for KeyEdge, one flag per shortcut so each shortcut has its own
        /// edge. The menu flag is shared by the open and close paths, so the press that opens the
        /// menu cannot also close it on the next frame.
        /// </summary>
        private static bool s_menuWasDown;
        private static bool s_departWasDown;
        private static bool s_gearWasDown;
        private static bool s_recordWasDown;
        private static bool s_importWasDown;

        /// <summary>
        /// The order must match GearSpeed: index 0 is Cruise, 1 is Standard and 2 is Full.
        /// </summary>
        internal static readonly string[] GearLabels = { "Cruise", "Standard", "Full" };

        private void Awake()
        {
            Log = Logger;

            Enabled = Config.Bind("General", "Enabled", true,
                "Master toggle. When false Passage Wind does nothing.");
            DebugLogging = Config.Bind("General", "DebugLogging", true,
                "Log trip activity to the BepInEx log.");
            DropMapPins = Config.Bind("General", "DropMapPins", true,
                "When recording a dock, also drop a saved map pin so it shows on the map.");

            ArriveRadius = Config.Bind("Navigation", "ArriveRadius", 12f,
                "Distance (meters) from the destination dock that counts as arrived.");
            TurnRate = Config.Bind("Navigation", "TurnRate", 90f,
                "How fast the ship yaws toward the destination, degrees per second.");
            StartRange = Config.Bind("Navigation", "StartRange", 10f,
                "Max distance (meters) from a ship to show the sail prompt.");

            CruiseSpeed = Config.Bind("Speeds", "CruiseSpeed", 3.5f,
                "Gear 1 speed, m/s.");
            StandardSpeed = Config.Bind("Speeds", "StandardSpeed", 5f,
                "Gear 2 speed, m/s.");
            FullSpeed = Config.Bind("Speeds", "FullSpeed", 7f,
                "Gear 3 speed, m/s.");
            GearIndex = Config.Bind("Speeds", "Gear", 1,
                "Active speed gear: 0 = Cruise, 1 = Standard, 2 = Full.");
            // Repairs a hand-edited value; for example, 5 becomes 2 (Full) and -1 becomes 0
            // (Cruise).
            GearIndex.Value = Mathf.Clamp(GearIndex.Value, 0, GearLabels.Length - 1);

            MapPinPrefix = Config.Bind("Routes", "MapPinPrefix", "PW",
                "Map pin prefix for docks. Pins named 'PW <DockName>' are imported with the import key.");
            RoutePinIcon = Config.Bind("Routes", "RoutePinIcon", "Icon3",
                "Vanilla map-pin icon for dock pins (Icon0, Icon1, Icon2, Icon3, Icon4, Death).");
            SelectedDock = Config.Bind("Routes", "SelectedDock", "",
                "Destination dock the ship sails to.");

            MenuKey = Config.Bind("Controls", "MenuKey",
                new KeyboardShortcut(KeyCode.R, KeyCode.LeftAlt),
                "Open/close the dock menu to pick a destination.");
            DepartKey = Config.Bind("Controls", "DepartKey",
                new KeyboardShortcut(KeyCode.G, KeyCode.LeftShift),
                "Start/stop the trip on the ship you are seated on.");
            GearKey = Config.Bind("Controls", "GearKey",
                new KeyboardShortcut(KeyCode.G, KeyCode.LeftAlt),
                "Cycle speed gear (Cruise/Standard/Full).");
            RecordKey = Config.Bind("Controls", "RecordKey",
                new KeyboardShortcut(KeyCode.N, KeyCode.LeftAlt),
                "Record this location as a dock.");
            ImportKey = Config.Bind("Controls", "ImportKey",
                new KeyboardShortcut(KeyCode.I, KeyCode.LeftAlt),
                "Import 'PW <name>' map pins as docks.");

            // Init must come before Load, because Load reads the path that Init sets.
            DockStore.Init();
            m_docks = DockStore.Load();
            // If the saved selection no longer matches a dock, the first dock in the file becomes
            // the selection.
            EnsureSelectedDock();

            Log.LogInfo(PluginName + " " + PluginVersion + " loading... dock file: " + DockStore.FilePath);
        }

        private void Update()
        {
            // The prompt is cleared first, so it disappears when the mod is disabled, the menu
            // opens, or the player moves away from any ship.
            m_prompt = null;
            if (!Enabled.Value) return;

            // While the menu is open, only the menu key and the number keys are read; the other
            // shortcuts and the prompt are suspended.
            if (m_menuOpen)
            {
                HandleMenuInput();
                return;
            }

            HandleInput();
            BuildPrompt();
        }

        // ----- input -----

        private void HandleInput()
        {
            // Shortcuts are ignored while the minimap reports text input, so typing a pin name
            // does not trigger actions.
            if (Minimap.InTextInput()) return;
            // At most one action runs per frame: the first shortcut with a fresh press wins and
            // the method returns.
            if (KeyEdge(MenuKey.Value, ref s_menuWasDown)) { OpenMenu(); return; }
            if (KeyEdge(DepartKey.Value, ref s_departWasDown)) { ToggleTrip(); return; }
            if (KeyEdge(GearKey.Value, ref s_gearWasDown)) { CycleGear(); return; }
            if (KeyEdge(RecordKey.Value, ref s_recordWasDown))
            { Message("Passage Wind: " + RecordDock()); return; }
            if (KeyEdge(ImportKey.Value, ref s_importWasDown))
            { Message("Passage Wind: " + ImportDocksFromPins()); return; }
        }

        private void HandleMenuInput()
        {
            // Number keys 1 to 9 pick the first nine docks in list order, since KeyCode.Alpha1 + i
            // runs from Alpha1 to Alpha9. Docks past the ninth can only be chosen by clicking.
            if (KeyEdge(MenuKey.Value, ref s_menuWasDown)) { CloseMenu(); return; }
            List<PassageDock> docks = m_docks;
            if (docks != null)
                for (int i = 0; i < 9 && i < docks.Count; i++)
                    if (Input.GetKeyDown(KeyCode.Alpha1 + i)) { SelectDock(docks[i].Name); return; }
        }

        private static bool KeyEdge(KeyboardShortcut shortcut, ref bool wasDown)
        {
            // The method reports a press only on the change from up to down, that is, down is true
            // while wasDown is false. wasDown is updated on every call.
            bool down = shortcut.IsDown();
            bool pressed = down && !wasDown;
            wasDown = down;
            return pressed;
        }

        private void ToggleTrip()
        {
            // The same key starts a trip or stops the one in progress, depending on whether
            // ActivePilot is set.
            if (ActivePilot != null) { Message("Passage Wind: " + StopTrip()); return; }
            Message("Passage Wind: " + StartTrip());
        }

        private void OpenMenu()
        {
            // Re-read on open so docks saved since the last load show up here.
            m_docks = DockStore.Load();
            // The scroll position is reset so the list always opens at its top.
            m_menuScroll = Vector2.zero;
            m_menuOpen = true;
        }

        private void CloseMenu()
        {
            m_menuOpen = false;
        }

        private void SelectDock(string name)
        {
            // Writing the config entry persists the choice; StartTrip later looks the dock up by
            // this name.
            SelectedDock.Value = name;
            CloseMenu();
            Message("Passage Wind: sailing to '" + name + "'.");
        }

        private void CycleGear()
        {
            // Wraps around: from Full, (2 + 1) % 3 = 0 gives Cruise.
            int next = (GearIndex.Value + 1) % GearLabels.Length;
            GearIndex.Value = next;
            Message("Passage Wind: gear " + GearLabels[next] + " (" + GearSpeed(next) + " m/s).");
        }

        // ----- navigation -----

        public static string StartTrip()
        {
            // Only one trip can run at a time.
            if (ActivePilot != null) return "a trip is already in progress.";

            m_docks = DockStore.Load();
            if (m_docks == null || m_docks.Count == 0) return "no docks yet - record one first.";

            PassageDock destination = DockStore.Find(m_docks, SelectedDock.Value);
            if (destination == null) return "choose a dock to sail to.";

            // Requires a ship that reports the local player aboard. Standing within StartRange
            // only shows the prompt; it does not allow a start.
            Ship ship = FindBoardedShip();
            if (ship == null) return "sit on the ship you want to travel with.";

            // The pilot goes on the ship's own GameObject, so the transform it moves is the
            // ship's. When Setup fails, it destroys the component itself, so nothing is left
            // attached.
            PassageWindPilot pilot = ship.gameObject.AddComponent<PassageWindPilot>();
            if (!pilot.Setup(ship, destination.Position, destination.Name))
                return "could not attach the trip to that ship.";

            ActivePilot = pilot;
            Debug("trip started on " + ship.name + " to '" + destination.Name + "'.");
            return "sailing to '" + destination.Name + "'.";
        }

        public static string StopTrip()
        {
            PassageWindPilot pilot = ActivePilot;
            if (pilot == null) return "no trip in progress.";
            // Cleared before Destroy, so when Unity later runs OnDestroy, OnPilotDestroyed finds
            // no match and does nothing.
            ActivePilot = null;
            // Setup() froze the ship kinematic; OnDestroy hands the rigidbody back.
            Destroy(pilot);
            Debug("trip stopped.");
            return "trip stopped.";
        }

        // ----- docks: map pins -----

        public static string RecordDock()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return "no player in a world to record a dock.";

            m_docks = DockStore.Load();
            // Recorded docks get a generated name such as "Dock 3"; docks with chosen names come
            // from the pin import.
            string name = DockStore.NextUntitledName(m_docks);
            PassageDock dock = new PassageDock(name, player.transform.position);
            // Upsert also saves the file, and the new dock becomes the destination at once.
            DockStore.Upsert(m_docks, dock);
            SelectedDock.Value = name;

            // The pin is named with the prefix, a space and the dock name, so a later import maps
            // it back to this same dock and replaces it instead of adding a duplicate.
            if (DropMapPins.Value)
                PinTools.AddRoutePin(player.transform.position, PinPrefix() + " " + name);

            return "recorded '" + name + "'.";
        }

        public static string ImportDocksFromPins()
        {
            string prefix = PinPrefix();
            List<RoutePin> allPins = PinTools.ReadRoutePins();
            m_docks = DockStore.Load();

            List<string> imported = new List<string>();
            foreach (RoutePin pin in allPins)
            {
                // The match is ordinal and case-sensitive on the prefix plus one space. With
                // prefix "PW", the pin "PW  North Bay" leaves " North Bay", which is trimmed to
                // "North Bay"; pins named "PWX Bay" or "pw Bay" are skipped.
                if (!pin.Name.StartsWith(prefix + " ", StringComparison.Ordinal)) continue;
                string name = pin.Name.Substring(prefix.Length + 1).Trim();
                if (name.Length == 0) continue;
                // Each matching pin is upserted and saved in turn. When two pins share a name, the
                // later pin's position replaces the earlier one, and the name is counted once.
                DockStore.Upsert(m_docks, new PassageDock(name, pin.Position));
                if (!imported.Contains(name)) imported.Add(name);
            }

            // When no pin matched, no Upsert ran, so the file is left untouched.
            if (imported.Count == 0)
                return "no map pins starting with '" + prefix + " ' found.";

            // The selection changes only if the current one matches no dock.
            if (DockStore.Find(m_docks, SelectedDock.Value) == null && m_docks.Count > 0)
                SelectedDock.Value = m_docks[0].Name;

            return "imported " + imported.Count + " dock(s): " + string.Join(", ", imported.ToArray()) + ".";
        }

        private static string PinPrefix()
        {
            // A blank prefix falls back to "PW", so pin matching and pin naming always use a
            // non-blank prefix.
            string p = MapPinPrefix.Value.Trim();
            return p.Length > 0 ? p : "PW";
        }

        // ----- ship detection -----

        private static Ship FindBoardedShip()
        {
            Player player = Player.m_localPlayer;
            if (player == null || Ship.Instances == null) return null;
            ZDOID playerID = player.GetZDOID();
            // Ship.Instances holds IMonoUpdater entries, so each one is cast back to Ship and any
            // entry that is not a Ship is skipped.
            foreach (IMonoUpdater updater in Ship.Instances)
            {
                Ship ship = updater as Ship;
                if (ship == null) continue;
                if (ship.IsPlayerInBoat(playerID)) return ship;
            }
            return null;
        }

        private static Ship FindNearestShipWithin(float range)
        {
            Player player = Player.m_localPlayer;
            if (player == null || Ship.Instances == null) return null;
            Vector3 pos = player.transform.position;
            Ship best = null;
            // Because bestDistance starts at the range, only ships strictly closer than the range
            // qualify. The nearest of them is returned, or null if none qualify.
            float bestDistance = range;
            foreach (IMonoUpdater updater in Ship.Instances)
            {
                Ship ship = updater as Ship;
                if (ship == null) continue;
                float d = Vector3.Distance(pos, ship.transform.position);
                if (d < bestDistance) { bestDistance = d; best = ship; }
            }
            return best;
        }

        private void BuildPrompt()
        {
            // No prompt is built without a local player, for example outside a world.
            if (Player.m_localPlayer == null) return;

            // During a trip, the prompt shows only the destination and the stop key, whatever the
            // distance to the ship.
            if (ActivePilot != null)
            {
                m_prompt = "Passage Wind: sailing to '" + ActivePilot.DestinationName
                         + "' | " + KeyLabel(DepartKey) + " stop";
                return;
            }

            if (m_docks == null || m_docks.Count == 0)
            {
                m_prompt = "Passage Wind: no docks yet - press " + KeyLabel(RecordKey)
                         + " to record this dock, or place '" + PinPrefix()
                         + " <name>' map pins and press " + KeyLabel(ImportKey) + ".";
                return;
            }

            PassageDock dest = DockStore.Find(m_docks, SelectedDock.Value);
            string destLabel = dest != null ? dest.Name : "no dock selected";
            // Clamped here as well, because the config value can be edited while the game runs.
            string gear = "gear " + GearLabels[Mathf.Clamp(GearIndex.Value, 0, GearLabels.Length - 1)];
            bool boarded = FindBoardedShip() != null;
            bool nearby = FindNearestShipWithin(StartRange.Value) != null;

            // The sail prompt appears only when the player is aboard or within StartRange of a
            // ship (10 m by default).
            if (!boarded && !nearby) return;

            m_prompt = "Passage Wind: sail to '" + destLabel + "' | "
                     + KeyLabel(DepartKey) + " sail | "
                     + KeyLabel(MenuKey) + " docks | "
                     + KeyLabel(GearKey) + " " + gear;
        }

        private void EnsureSelectedDock()
        {
            if (m_docks == null || m_docks.Count == 0) return;
            if (DockStore.Find(m_docks, SelectedDock.Value) != null) return;
            // Falls back to the first dock in file order.
            SelectedDock.Value = m_docks[0].Name;
        }

        internal static float CurrentGearSpeed()
        {
            // The pilot calls this on every FixedUpdate, so a gear change during a trip takes
            // effect on the next physics step.
            return GearSpeed(Mathf.Clamp(GearIndex.Value, 0, GearLabels.Length - 1));
        }

        private static float GearSpeed(int index)
        {
            // Any index other than 0 or 2 gives the Standard speed.
            if (index == 0) return CruiseSpeed.Value;
            if (index == 2) return FullSpeed.Value;
            return StandardSpeed.Value;
        }

        internal static void OnPilotDestroyed(PassageWindPilot pilot)
        {
            // Clears the field only if the destroyed pilot is the current one. A pilot whose Setup
            // failed was never assigned, so it leaves ActivePilot alone.
            if (ActivePilot != null && ReferenceEquals(ActivePilot, pilot))
                ActivePilot = null;
        }

        internal static void Message(string text)
        {
            if (MessageHud.instance == null) return;
            MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, text, 0, null);
        }

        internal static void Debug(string text)
        {
            // The null checks let this be called before Awake has bound the config and set the
            // logger.
            if (DebugLogging != null && DebugLogging.Value && Log != null)
                Log.LogInfo("Passage Wind: " + text);
        }

        // ----- helpers -----

        internal static string KeyLabel(ConfigEntry<KeyboardShortcut> shortcut)
        {
            KeyboardShortcut sc = shortcut.Value;
            string s = "";
            // Builds a label such as "Alt+R" for the default MenuKey: each modifier name followed
            // by "+", then the main key's enum name.
            foreach (KeyCode k in sc.Modifiers) s += ModifierName(k) + "+";
            return s + sc.MainKey;
        }

        private static string ModifierName(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.LeftShift:
                case KeyCode.RightShift: return "Shift";
                case KeyCode.LeftControl:
                case KeyCode.RightControl: return "Ctrl";
                case KeyCode.LeftAlt:
                case KeyCode.RightAlt: return "Alt";
                // Left and right variants above share one label; any other modifier is shown by
                // its KeyCode name.
                default: return key.ToString();
            }
        }

        private void OnGUI()
        {
            // Free the cursor whenever the menu is open.
            if (m_menuOpen)
            {
                // This runs on every OnGUI call while the menu is open, so the cursor stays free
                // for clicking rows.
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                DrawDockMenu();
                return;
            }

            if (string.IsNullOrEmpty(m_prompt)) return;
            // Styles are created lazily here because GUI.skin can only be used inside OnGUI.
            if (m_promptStyle == null)
            {
                m_promptStyle = new GUIStyle(GUI.skin.label);
                m_promptStyle.alignment = TextAnchor.MiddleCenter;
                m_promptStyle.fontSize = 18;
                m_promptStyle.fontStyle = FontStyle.Bold;
                m_promptStyle.normal.textColor = Color.white;
            }
            float width = 980f;
            float height = 40f;
            // The bar is centred horizontally with its top at 72% of the screen height; on a
            // 1920x1080 screen it starts at x = (1920 - 980) / 2 = 470 and y = 777.6.
            Rect barRect = new Rect((Screen.width - width) * 0.5f, Screen.height * 0.72f, width, height);
            Color oldColor = GUI.color;
            // A translucent black tint is applied to the white texture for the backing bar, then
            // the old colour is restored so the label text draws normally.
            GUI.color = new Color(0f, 0f, 0f, 0.55f);
            GUI.DrawTexture(barRect, Texture2D.whiteTexture);
            GUI.color = oldColor;
            GUI.Label(barRect, m_prompt, m_promptStyle);
        }

        // The simple list window: one flat list of docks, the selected one
        // marked; clicking a row selects it.
        private void DrawDockMenu()
        {
            List<PassageDock> docks = m_docks ?? new List<PassageDock>();
            float width = 400f;
            float titleHeight = 28f, rowHeight = 26f, hintHeight = 22f;
            int maxRows = 9;
            // The window grows with the list up to nine rows. With 12 docks, listHeight = 9 * 26 =
            // 234 and height = 28 + 234 + 22 + 18 = 302, and the remaining rows scroll.
            float listHeight = Mathf.Min(docks.Count, maxRows) * rowHeight;
            float height = titleHeight + listHeight + hintHeight + 18f;

            Rect win = new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f,
                width, height);

            if (m_menuTitleStyle == null)
            {
                m_menuTitleStyle = new GUIStyle(GUI.skin.label);
                m_menuTitleStyle.fontSize = 16;
                m_menuTitleStyle.fontStyle = FontStyle.Bold;
                m_menuTitleStyle.alignment = TextAnchor.MiddleLeft;
                m_menuTitleStyle.normal.textColor = Color.white;
                m_menuHintStyle = new GUIStyle(GUI.skin.label);
                m_menuHintStyle.fontSize = 13;
                m_menuHintStyle.alignment = TextAnchor.MiddleLeft;
                m_menuHintStyle.normal.textColor = new Color(0.85f, 0.85f, 0.85f, 1f);
            }

            GUI.Box(win, GUIContent.none);
            GUI.Label(new Rect(win.x + 12f, win.y + 4f, width - 24f, titleHeight),
                "Passage Wind - sail to:", m_menuTitleStyle);

            Rect scrollRect = new Rect(win.x + 12f, win.y + titleHeight, width - 24f, listHeight);
            // The content is 20 pixels narrower than the view to leave room for the vertical
            // scrollbar, and tall enough for every row, so docks past the ninth can be scrolled
            // to.
            Rect content = new Rect(0f, 0f, scrollRect.width - 20f, docks.Count * rowHeight);
            m_menuScroll = GUI.BeginScrollView(scrollRect, m_menuScroll, content);
            for (int i = 0; i < docks.Count; i++)
            {
                PassageDock dock = docks[i];
                // The selection is matched by name, so a stale SelectedDock highlights no row.
                bool isSelected = dock.Name == SelectedDock.Value;
                Rect row = new Rect(0f, i * rowHeight, content.width, rowHeight - 3f);
                string label = (i + 1) + ". " + dock.Name + (isSelected ? "   <- sailing here" : "");
                Color old = GUI.backgroundColor;
                if (isSelected) GUI.backgroundColor = new Color(0.35f, 0.65f, 0.35f, 1f);
                // Clicking a row calls SelectDock, which also closes the menu.
                if (GUI.Button(row, label)) SelectDock(dock.Name);
                // The background colour is restored so the tint does not carry over to the
                // following rows.
                GUI.backgroundColor = old;
            }
            GUI.EndScrollView();

            string hintText = "click a dock or press its number  |  " + KeyLabel(MenuKey)
                            + " closes  |  sit on a ship, " + KeyLabel(DepartKey) + " sails";
            GUI.Label(new Rect(win.x + 12f, win.y + height - hintHeight - 8f, width - 24f, hintHeight), hintText, m_menuHintStyle);
        }
    }

    /// <summary>
    /// Plain holder for map pins returned by PinTools.ReadRoutePins; the import reads only Name and
    /// Position from it.
    /// </summary>
    public class RoutePin
    {
        public string Name;
        public Vector3 Position;
        public long OwnerID;
        public bool Save;
        public int Type;
    }
}
