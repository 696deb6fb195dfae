/*
 * Uses reflection on the game's Minimap to list its pins, add a route pin, delete a pin by name
 * and turn a screen point into a world position. Each public method first needs Minimap.instance
 * and then calls EnsureCache, which fills the shared static reflection slots. EnsureCache sets a
 * permanent failure flag when a required member is missing. Once that flag is set, reading and
 * adding return at once. Errors during a call are logged through PassageWindPlugin.Debug instead
 * of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace PassageWind
{
    /// <summary>
    /// Reflection helpers for the map pin facilities:
    /// reading the map's pins, adding a route pin, removing a pin by name and converting
    /// a screen point into a world position. All field/method lookups are cached and resolved against
    /// the game assembly once, the first time they are needed.
    /// </summary>
    public static class PinTools
    {
        private static FieldInfo s_pinsField;
        private static Type s_pinDataType;
        private static FieldInfo s_nameField;
        private static FieldInfo s_posField;
        private static FieldInfo s_ownerField;
        private static FieldInfo s_saveField;
        private static FieldInfo s_typeField;
        private static Type s_pinTypeEnum;
        private static MethodInfo s_addPin;
        private static MethodInfo s_removePin;
        private static MethodInfo s_screenToWorld;
        /// <summary>
        /// Once true it is never reset, so pin reading, adding and removing stay off for the rest
        /// of the process.
        /// </summary>
        private static bool s_reflectFailed;

        /// <summary>
        /// Each slot is looked up only while it is still null, so members that were found are
        /// resolved once, while a missing RemovePin or ScreenToWorldPoint is searched for again on
        /// every call.
        /// </summary>
        private static void EnsureCache()
        {
            if (s_reflectFailed) return;
            Type mt = typeof(Minimap);

            if (s_pinsField == null)
                s_pinsField = mt.GetField("m_pins", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (s_pinDataType == null)
                s_pinDataType = mt.GetNestedType("PinData", BindingFlags.NonPublic | BindingFlags.Public);
            if (s_pinTypeEnum == null)
                s_pinTypeEnum = mt.GetNestedType("PinType", BindingFlags.NonPublic | BindingFlags.Public);

            // The five PinData fields are fetched together, keyed on m_name, so if m_name resolves
            // the block never runs again, even when other fields were missing.
            if (s_nameField == null && s_pinDataType != null)
            {
                s_nameField = s_pinDataType.GetField("m_name", BindingFlags.Public | BindingFlags.Instance);
                s_posField = s_pinDataType.GetField("m_pos", BindingFlags.Public | BindingFlags.Instance);
                s_ownerField = s_pinDataType.GetField("m_ownerID", BindingFlags.Public | BindingFlags.Instance);
                s_saveField = s_pinDataType.GetField("m_save", BindingFlags.Public | BindingFlags.Instance);
                s_typeField = s_pinDataType.GetField("m_type", BindingFlags.Public | BindingFlags.Instance);
            }
            // Needs the exact seven-parameter overload, and this GetMethod form searches only
            // public methods, so a non-public AddPin stays null and disables pin support.
            if (s_addPin == null && s_pinTypeEnum != null)
                s_addPin = mt.GetMethod("AddPin",
                    new Type[] { typeof(Vector3), s_pinTypeEnum, typeof(string), typeof(bool), typeof(bool), typeof(long), typeof(Splatform.PlatformUserID) });
            // Searched by hand because the match is by name plus a single parameter of the nested
            // PinData type; the first match in reflection order is used.
            if (s_removePin == null && s_pinDataType != null)
            {
                MethodInfo[] methods = mt.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                for (int i = 0; i < methods.Length; i++)
                {
                    MethodInfo m = methods[i];
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name == "RemovePin" && ps.Length == 1 && ps[0].ParameterType == s_pinDataType)
                    {
                        s_removePin = m;
                        break;
                    }
                }
            }
            if (s_screenToWorld == null)
                s_screenToWorld = mt.GetMethod("ScreenToWorldPoint", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                    null, new Type[] { typeof(Vector3) }, null);

            // m_ownerID, RemovePin and ScreenToWorldPoint are left out of this check, so missing
            // them does not disable pin support.
            if (s_pinsField == null || s_pinDataType == null || s_nameField == null || s_posField == null
                || s_saveField == null || s_typeField == null || s_pinTypeEnum == null || s_addPin == null)
            {
                PassageWindPlugin.Debug("pin reflection incomplete; map pin support disabled.");
                s_reflectFailed = true;
            }
        }

        private static object ResolveRoutePinType()
        {
            // A null config entry, or a value that is blank after trimming, falls back to Icon3;
            // Enum.Parse is case-sensitive here, so a name with the wrong case also ends in the
            // fallback.
            string pinTypeName = PassageWindPlugin.RoutePinIcon != null ? PassageWindPlugin.RoutePinIcon.Value.Trim() : "Icon3";
            if (String.IsNullOrEmpty(pinTypeName)) pinTypeName = "Icon3";
            try
            {
                return Enum.Parse(s_pinTypeEnum, pinTypeName);
            }
            catch
            {
                // If this fallback name is not in the enum, the exception reaches AddRoutePin's
                // catch and no pin is added.
                return Enum.Parse(s_pinTypeEnum, "Icon3");
            }
        }

        /// <summary>
        /// Builds a copy of the current pins; if an error occurs partway through the loop, the
        /// entries gathered before it are still returned.
        /// </summary>
        public static List<RoutePin> ReadRoutePins()
        {
            List<RoutePin> result = new List<RoutePin>();
            Minimap mm = Minimap.instance;
            if (mm == null)
                return result;
            EnsureCache();
            if (s_reflectFailed)
                return result;

            try
            {
                IList pins = s_pinsField.GetValue(mm) as IList;
                if (pins == null)
                    return result;
                for (int i = 0; i < pins.Count; i++)
                {
                    object pin = pins[i];
                    if (pin == null) continue;
                    RoutePin entry = new RoutePin();
                    entry.Name = (string)s_nameField.GetValue(pin);
                    // Pins with null or empty names are skipped, so the result can be shorter than
                    // m_pins.
                    if (String.IsNullOrEmpty(entry.Name))
                        continue;
                    entry.Position = (Vector3)s_posField.GetValue(pin);
                    entry.OwnerID = (long)s_ownerField.GetValue(pin);
                    entry.Save = (bool)s_saveField.GetValue(pin);
                    object typeVal = s_typeField.GetValue(pin);
                    // Stores the enum's underlying integer, so a boxed PinType with value 5
                    // becomes 5; null becomes 0.
                    entry.Type = typeVal != null ? Convert.ToInt32(typeVal) : 0;
                    result.Add(entry);
                }
            }
            catch (Exception e)
            {
                PassageWindPlugin.Debug("failed to read map pins: " + e.Message);
            }
            return result;
        }

        public static void AddRoutePin(Vector3 position, string name)
        {
            Minimap mm = Minimap.instance;
            if (mm == null)
                return;
            EnsureCache();
            if (s_reflectFailed)
                return;
            try
            {
                object pinType = ResolveRoutePinType();
                long ownerId = 0L;
                Player player = Player.m_localPlayer;
                if (player != null)
                    ownerId = player.GetPlayerID();
                // The argument order must match the seven types given to GetMethod in EnsureCache;
                // a mismatch makes Invoke throw, which is caught and logged.
                s_addPin.Invoke(mm, new object[] { position, pinType, name, true, false, ownerId, new Splatform.PlatformUserID("") });
            }
            catch (Exception e)
            {
                PassageWindPlugin.Debug("failed to add route pin: " + e.Message);
            }
        }

        /// <summary>
        /// Removes at most one pin: the first whose name equals name under ordinal comparison, so
        /// duplicates need repeated calls; a null name matches the first pin whose name is null.
        /// </summary>
        public static bool RemovePinByName(string name)
        {
            Minimap mm = Minimap.instance;
            if (mm == null)
                return false;
            EnsureCache();
            if (s_reflectFailed || s_removePin == null)
                return false;

            try
            {
                IList pins = s_pinsField.GetValue(mm) as IList;
                if (pins == null)
                    return false;
                for (int i = 0; i < pins.Count; i++)
                {
                    object pin = pins[i];
                    if (pin == null) continue;
                    string pinName = (string)s_nameField.GetValue(pin);
                    if (pinName != name) continue;
                    s_removePin.Invoke(mm, new object[] { pin });
                    return true;
                }
            }
            catch (Exception e)
            {
                PassageWindPlugin.Debug("failed to remove pin: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// world is zeroed before any return, so a false result always leaves Vector3.zero. The
        /// failure flag is not checked here, so this keeps working while pin support is off, as
        /// long as ScreenToWorldPoint resolved.
        /// </summary>
        public static bool ScreenToWorld(Vector3 screenPos, out Vector3 world)
        {
            Minimap mm = Minimap.instance;
            world = Vector3.zero;
            if (mm == null)
                return false;
            EnsureCache();
            if (s_screenToWorld == null)
                return false;
            try
            {
                world = (Vector3)s_screenToWorld.Invoke(mm, new object[] { screenPos });
                return true;
            }
            catch (Exception e)
            {
                PassageWindPlugin.Debug("failed to convert screen point to world: " + e.Message);
                return false;
            }
        }
    }
}
