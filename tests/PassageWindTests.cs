/*
 * Checks the plugin through the same Host the example uses. Each test calls Start, which points
 * the config folder at a fresh temporary folder, writes any settings and dock files it is given,
 * resets the plugin's static fields, clears the ship list and builds a new world. A test then
 * presses keys, clicks and sails fixed steps. It reads back the HUD's last message, the texts
 * drawn in one OnGUI pass, the settings file, the dock file and the map pins. The plugin, Input,
 * GUI and Ship.Instances all keep static state, so tests must run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using PassageWind;
using PassageWind.Example;
using UnityEngine;
using Xunit;

// The plugin keeps static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PassageWind.Tests
{
    public class PassageWindTests
    {
        /// <summary>
        /// Dock A sits at (100, 5, 6), on the same z as the ship's spawn at (0, 0, 6), and dock B
        /// at (0, 0, 50).
        /// </summary>
        private const string DockA = "{\"Docks\":[{\"Name\":\"A\",\"X\":100,\"Y\":5,\"Z\":6},{\"Name\":\"B\",\"X\":0,\"Y\":0,\"Z\":50}]}";

        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own folder; a second Start in
        /// the same test reuses it, which the gear test relies on.
        /// </summary>
        private readonly string m_configPath = Path.Combine(Path.GetTempPath(), "passagewind-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// BaseUnityPlugin names the settings file GUID plus .cfg, so this name must match the
        /// plugin's GUID.
        /// </summary>
        private string SettingsFile { get { return Path.Combine(m_configPath, "com.passagewind.passagewind.cfg"); } }

        // A fresh world with the plugin loaded from this test's config folder, after writing the
        // given settings and dock files.
        private Host Start(string settings, string docks)
        {
            Directory.CreateDirectory(m_configPath);
            Paths.ConfigPath = m_configPath;
            if (settings != null) File.WriteAllText(SettingsFile, settings);
            if (docks != null) File.WriteAllText(Path.Combine(m_configPath, "passagewind_docks.json"), docks);
            // Every private static bool goes back to false and every static PassageWindPilot field
            // to null, so no trip or flag from an earlier test carries over.
            foreach (FieldInfo f in typeof(PassageWindPlugin).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                if (f.FieldType == typeof(bool) || f.FieldType == typeof(PassageWindPilot))
                    f.SetValue(null, f.FieldType == typeof(bool) ? (object)false : null);
            // Each new Ship adds itself to this static list in Awake, so without clearing, ships
            // from earlier worlds would stay listed.
            Ship.Instances.Clear();
            return new Host();
        }

        private static string Screen(Host host)
        {
            host.Frame();
            List<string> texts = new List<string>();
            foreach (GUIItem item in GUI.drawn)
                if (item.text.Length > 0) texts.Add(item.text);
            return string.Join("\n", texts);
        }

        private static void Pin(string name, float x)
        {
            Minimap.instance.AddPin(new Vector3(x, 0f, x), Minimap.PinType.Icon0, name, true, false, 1L,
                new Splatform.PlatformUserID(""));
        }

        private static string Hud()
        {
            return MessageHud.instance.m_lastMessage;
        }

        [Fact]
        public void Load_BindsSettingsLoadsDocksSelectsFirstAndClampsGear()
        {
            // Gear 7 is out of range and is saved as 2, shown as Full. Nowhere names no dock, so
            // the first dock, A, is selected and saved. Enabled and MenuKey are written with their
            // defaults.
            Host host = Start("[Speeds]\nGear = 7\n\n[Routes]\nSelectedDock = Nowhere\n", DockA);

            string settings = File.ReadAllText(SettingsFile);
            Assert.Contains("Enabled = true", settings);
            Assert.Contains("MenuKey = R + LeftAlt", settings);
            Assert.Contains("Gear = 2", settings);
            Assert.Contains("SelectedDock = A", settings);
            Assert.Equal("Passage Wind: sail to 'A' | Shift+G sail | Alt+R docks | Alt+G gear Full", Screen(host));
        }

        [Fact]
        public void RecordKey_RecordsDockAtPlayerWithPinUnlessTypingOrNoPlayer()
        {
            Host host = Start("[Routes]\nRoutePinIcon = Icon1\n", null);
            host.Player.transform.position = new Vector3(10f, 2f, -30f);

            // Alt+N records the player's position, (10, 2, -30), as Dock 1, selects it and adds a
            // saved map pin owned by player 1, with the PW prefix and the configured Icon1.
            host.Press(KeyCode.LeftAlt, KeyCode.N);

            Assert.Equal("Passage Wind: recorded 'Dock 1'.", Hud());
            PassageDock dock = Assert.Single(DockStore.Load());
            Assert.Equal("Dock 1", dock.Name);
            Assert.Equal(new float[] { 10f, 2f, -30f }, new float[] { dock.X, dock.Y, dock.Z });
            Assert.Contains("SelectedDock = Dock 1", File.ReadAllText(SettingsFile));
            RoutePin pin = Assert.Single(PinTools.ReadRoutePins());
            Assert.Equal("PW Dock 1", pin.Name);
            Assert.Equal((int)Minimap.PinType.Icon1, pin.Type);
            Assert.Equal(1L, pin.OwnerID);
            Assert.True(pin.Save);

            // While the map's name field has focus the same keys record nothing.
            Minimap.instance.m_nameInputFocused = true;
            host.Press(KeyCode.LeftAlt, KeyCode.N);
            Assert.Single(DockStore.Load());

            Minimap.instance.m_nameInputFocused = false;
            // With no local player nothing is recorded and the HUD says why.
            Player.m_localPlayer = null;
            host.Press(KeyCode.LeftAlt, KeyCode.N);
            Assert.Equal("Passage Wind: no player in a world to record a dock.", Hud());
            Assert.Single(DockStore.Load());
        }

        [Fact]
        public void ImportKey_ImportsOnlyPrefixedPinsLastPositionWins()
        {
            Host host = Start(null, null);
            // None of these pins has the exact, case-sensitive PW prefix followed by a name, so
            // none is imported.
            foreach (string name in new string[] { "PWHarbor", "pw Harbor", "PW " })
                Pin(name, 0f);

            host.Press(KeyCode.LeftAlt, KeyCode.I);
            Assert.Equal("Passage Wind: no map pins starting with 'PW ' found.", Hud());

            // Harbor appears twice: the dock keeps the first pin's place in the order but takes
            // the last pin's position, x = 3.
            Pin("PW Harbor", 1f);
            Pin("PW Cove", 2f);
            Pin("PW Harbor", 3f);
            host.Press(KeyCode.LeftAlt, KeyCode.I);

            Assert.Equal("Passage Wind: imported 2 dock(s): Harbor, Cove.", Hud());
            List<PassageDock> docks = DockStore.Load();
            Assert.Equal(new string[] { "Harbor", "Cove" }, docks.ConvertAll(d => d.Name).ToArray());
            Assert.Equal(3f, docks[0].X);
            Assert.Contains("SelectedDock = Harbor", File.ReadAllText(SettingsFile));
        }

        [Fact]
        public void MenuKey_OpensMenuThatSelectsByNumberOrClickAndBlocksOtherKeys()
        {
            Host host = Start(null, DockA);
            // The cursor starts locked and hidden, so the test can see the menu free and show it.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            host.Press(KeyCode.LeftAlt, KeyCode.R);
            Assert.Contains("1. A   <- sailing here\n2. B\n", Screen(host));
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);

            // While the menu is open, Alt+G and Alt+N are swallowed: no HUD message appears and
            // Gear stays at its default of 1.
            host.Press(KeyCode.LeftAlt, KeyCode.G);
            host.Press(KeyCode.LeftAlt, KeyCode.N);
            Assert.Null(Hud());
            Assert.Contains("Gear = 1", File.ReadAllText(SettingsFile));

            // Number key 2 picks the second row, B, and closes the menu.
            host.Press(KeyCode.Alpha2);
            Assert.Equal("Passage Wind: sailing to 'B'.", Hud());
            Assert.DoesNotContain("2. B", Screen(host));

            host.Press(KeyCode.LeftAlt, KeyCode.R);
            host.Frame();
            // The click lands at the centre of row 1's drawn rectangle, which GUI.Button then
            // tests against the same rectangle.
            Rect row = GUI.drawn.Find(i => i.text.StartsWith("1. A")).rect;
            host.Click(row.x + row.width / 2f, row.y + row.height / 2f);
            Assert.Equal("Passage Wind: sailing to 'A'.", Hud());
            Assert.DoesNotContain("1. A", Screen(host));

            host.Press(KeyCode.LeftAlt, KeyCode.R);
            // A second Alt+R closes the menu again.
            host.Press(KeyCode.LeftAlt, KeyCode.R);
            Assert.DoesNotContain("1. A", Screen(host));
        }

        [Fact]
        public void GearKey_CyclesGearsAndTheGearLastsToTheNextStart()
        {
            Host host = Start(null, DockA);

            // From the default, Standard, the gear runs Full, Cruise, Standard, Full. The fourth
            // press saves Full, and a fresh Start on the same folder shows it.
            host.Press(KeyCode.LeftAlt, KeyCode.G);
            Assert.Equal("Passage Wind: gear Full (7 m/s).", Hud());
            host.Press(KeyCode.LeftAlt, KeyCode.G);
            Assert.Equal("Passage Wind: gear Cruise (3.5 m/s).", Hud());
            host.Press(KeyCode.LeftAlt, KeyCode.G);
            Assert.Equal("Passage Wind: gear Standard (5 m/s).", Hud());
            host.Press(KeyCode.LeftAlt, KeyCode.G);

            host = Start(null, null);
            Assert.EndsWith("gear Full", Screen(host));
        }

        [Fact]
        public void DepartKey_SailsStraightToDockOnlyWithSomeoneAboardAndArrives()
        {
            Host host = Start(null, DockA);
            Rigidbody body = host.Ship.GetComponent<Rigidbody>();
            // The ship starts moving, so the test can see departure zero its velocity and make its
            // body kinematic.
            body.linearVelocity = new Vector3(1f, 0f, 0f);
            host.Ship.m_players.Add(host.Player);

            host.Press(KeyCode.LeftShift, KeyCode.G);
            Assert.Equal("Passage Wind: sailing to 'A'.", Hud());
            Assert.True(body.isKinematic);
            Assert.Equal(0f, body.linearVelocity.magnitude);
            Assert.Equal("Passage Wind: sailing to 'A' | Shift+G stop", Screen(host));

            // One step at Standard, 5 m/s for 0.02 s, moves the ship 0.1 m along x towards A. The
            // yaw reads 1.8 degrees after this step.
            host.Sail(1);
            Transform ship = host.Ship.transform;
            Assert.Equal(0.1f, ship.position.x, 4);
            // The ship's height stays at 0, though dock A sits at y 5.
            Assert.Equal(0f, ship.position.y);
            Assert.Equal(1.8f, ship.eulerAngles.y, 4);

            // With nobody aboard the trip pauses, and ten steps leave x at 0.1.
            host.Ship.m_players.Clear();
            host.Sail(10);
            Assert.Equal(0.1f, ship.position.x, 4);

            host.Ship.m_players.Add(host.Player);
            ship.position = new Vector3(ship.position.x, 0.5f, ship.position.z);
            // 2000 steps are 40 s of fixed time. The ship stops between x 88 and 88.2, about 12 m
            // short of A's x of 100, with height 0 and its body no longer kinematic.
            host.Sail(2000);
            Assert.Equal("Passage Wind: arrived at A.", Hud());
            Assert.InRange(ship.position.x, 88f, 88.2f);
            Assert.Equal(0f, ship.position.y);
            Assert.False(body.isKinematic);

            // After arrival, Shift+G starts a new trip to the same dock.
            host.Press(KeyCode.LeftShift, KeyCode.G);
            Assert.Equal("Passage Wind: sailing to 'A'.", Hud());
        }

        [Fact]
        public void DepartKey_DuringTripStopsItAndRestoresTheShip()
        {
            Host host = Start(null, DockA);
            Rigidbody body = host.Ship.GetComponent<Rigidbody>();
            host.Ship.m_players.Add(host.Player);
            host.Press(KeyCode.LeftShift, KeyCode.G);

            // The second Shift+G stops the trip before any step, so x stays 0 and the body is no
            // longer kinematic.
            host.Press(KeyCode.LeftShift, KeyCode.G);
            host.Sail(10);

            Assert.Equal("Passage Wind: trip stopped.", Hud());
            Assert.False(body.isKinematic);
            Assert.Equal(0f, host.Ship.transform.position.x);
        }

        [Fact]
        public void DepartKey_RefusesWithoutDocksSelectionSeatOrRigidbody()
        {
            // Gone names no dock, and the dock file is empty, so the first refusal is about having
            // no docks at all.
            Host host = Start("[Routes]\nSelectedDock = Gone\n", null);
            host.Ship.m_players.Add(host.Player);

            host.Press(KeyCode.LeftShift, KeyCode.G);
            Assert.Equal("Passage Wind: no docks yet - record one first.", Hud());

            // Upsert saves dock A to the file. No dock is selected, so the next refusal asks for a
            // choice.
            DockStore.Upsert(DockStore.Load(), new PassageDock("A", new Vector3(0f, 0f, 100f)));
            host.Press(KeyCode.LeftShift, KeyCode.G);
            Assert.Equal("Passage Wind: choose a dock to sail to.", Hud());

            // Alt+R then key 1 selects A; the player is then unseated for the seat check.
            host.Press(KeyCode.LeftAlt, KeyCode.R);
            host.Press(KeyCode.Alpha1);
            host.Ship.m_players.Clear();
            host.Press(KeyCode.LeftShift, KeyCode.G);
            Assert.Equal("Passage Wind: sit on the ship you want to travel with.", Hud());

            host.Ship.m_players.Add(host.Player);
            // With the ship's Rigidbody destroyed, departure is refused and no PassageWindPilot is
            // left on the ship.
            UnityEngine.Object.Destroy(host.Ship.GetComponent<Rigidbody>());
            host.Press(KeyCode.LeftShift, KeyCode.G);
            Assert.Equal("Passage Wind: could not attach the trip to that ship.", Hud());
            Assert.Null(host.Ship.GetComponent<PassageWindPilot>());
        }

        [Fact]
        public void PromptBar_ShowsHintOrSailPromptNearShipOnlyWhileEnabled()
        {
            Host host = Start(null, null);
            Assert.Equal("Passage Wind: no docks yet - press Alt+N to record this dock, or place 'PW <name>' map pins"
                         + " and press Alt+I.", Screen(host));

            // The ship is at z 6, so a player at z 17 is 11 m away and sees no prompt, while at z
            // 15, 9 m away, the prompt shows.
            host.Press(KeyCode.LeftAlt, KeyCode.N);
            host.Player.transform.position = new Vector3(0f, 0f, 17f);
            Assert.Equal("", Screen(host));

            host.Player.transform.position = new Vector3(0f, 0f, 15f);
            Assert.Equal("Passage Wind: sail to 'Dock 1' | Shift+G sail | Alt+R docks | Alt+G gear Standard", Screen(host));
            // The second drawn item is a 980 by 40 bar centred on the 1920-pixel screen, x = (1920
            // - 980) / 2 = 470, at 72% of the 1080-pixel height.
            Assert.Equal(new Rect(470f, 1080f * 0.72f, 980f, 40f).ToString(), GUI.drawn[1].rect.ToString());

            host.Player.transform.position = new Vector3(0f, 0f, 100f);
            // Once seated, the player sees the prompt even 94 m from the ship's spawn point.
            host.Ship.m_players.Add(host.Player);
            Assert.StartsWith("Passage Wind: sail to 'Dock 1'", Screen(host));

            // With Enabled false, Alt+N records nothing and nothing is drawn.
            host = Start("[General]\nEnabled = false\n", null);
            host.Press(KeyCode.LeftAlt, KeyCode.N);
            Assert.Equal("", Screen(host));
            Assert.Null(Hud());
        }

        [Fact]
        public void DockStore_TreatsMissingEmptyOrCorruptFilesAsNoDocksAndDropsNamelessEntries()
        {
            Start(null, null);
            string file = DockStore.FilePath;
            Assert.Empty(DockStore.Load());
            File.WriteAllText(file, "");
            Assert.Empty(DockStore.Load());
            File.WriteAllText(file, "{\"Docks\":[");
            Assert.Empty(DockStore.Load());

            // The dock with an empty name, the null entry and the dock with no name are all
            // dropped; Kept has no X or Y and is still loaded.
            File.WriteAllText(file, "{\"Docks\":[{\"Name\":\"\",\"X\":1},null,{\"X\":2},{\"Name\":\"Kept\",\"Z\":3}]}");
            PassageDock kept = Assert.Single(DockStore.Load());
            Assert.Equal("Kept", kept.Name);
            Assert.Equal(3f, kept.Z);
        }

        [Fact]
        public void DockStore_UpsertKeepsPlaceNextUntitledNameSkipsTakenAndRemoveSaves()
        {
            Start(null, null);
            List<PassageDock> docks = new List<PassageDock>();
            DockStore.Upsert(docks, new PassageDock("Dock 2", Vector3.zero));
            DockStore.Upsert(docks, new PassageDock("Dock 3", Vector3.zero));
            DockStore.Upsert(docks, new PassageDock("X", Vector3.zero));

            // With Dock 2 and Dock 3 taken among three docks, the next untitled name is Dock 4.
            Assert.Equal("Dock 4", DockStore.NextUntitledName(docks));

            // Upserting Dock 3 again keeps its second place, sets its X to 7 and saves the file.
            DockStore.Upsert(docks, new PassageDock("Dock 3", new Vector3(7f, 0f, 0f)));
            List<PassageDock> saved = DockStore.Load();
            Assert.Equal(new string[] { "Dock 2", "Dock 3", "X" }, saved.ConvertAll(d => d.Name).ToArray());
            Assert.Equal(7f, saved[1].X);

            DockStore.Remove(docks, "Dock 2");
            Assert.Equal(new string[] { "Dock 3", "X" }, DockStore.Load().ConvertAll(d => d.Name).ToArray());
        }

        [Fact]
        public void PinTools_RemovesFirstExactMatchConvertsScreenPointsAndFallsBackToIcon3()
        {
            // Nope names no pin type, so the route pin falls back to Icon3.
            Host host = Start("[Routes]\nRoutePinIcon = Nope\n", null);
            host.Press(KeyCode.LeftAlt, KeyCode.N);
            Assert.Equal((int)Minimap.PinType.Icon3, PinTools.ReadRoutePins()[0].Type);

            Pin("PW A", 1f);
            Pin("pw a", 0f);
            Pin("PW A", 2f);

            // Removal is exact and case-sensitive: only the first PW A, at x = 1, goes, while pw a
            // and the PW A at x = 2 stay.
            Assert.True(PinTools.RemovePinByName("PW A"));
            Assert.False(PinTools.RemovePinByName("PW Missing"));
            List<RoutePin> pins = PinTools.ReadRoutePins();
            Assert.Equal(new string[] { "PW Dock 1", "pw a", "PW A" }, pins.ConvertAll(p => p.Name).ToArray());
            Assert.Equal(2f, pins[2].Position.x);

            Vector3 world;
            // The point lies 10 and 20 pixels from the screen centre. At the map's 4 m per pixel
            // that gives world x 40 and z 80.
            Assert.True(PinTools.ScreenToWorld(new Vector3(UnityEngine.Screen.width / 2f + 10f,
                UnityEngine.Screen.height / 2f + 20f, 0f), out world));
            Assert.Equal(new float[] { 40f, 0f, 80f }, new float[] { world.x, world.y, world.z });
        }
    }
}
