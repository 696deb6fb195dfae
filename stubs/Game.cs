// Stand-in for the game's own classes (the game's main assembly), which no registry serves:
// the player, ships, the map with its pins and the HUD, in the global namespace as the game
// has them, with only the members src/ and a host use. PinTools finds Minimap's members by
// reflection, so their names, nesting and parameter types are kept exactly.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct ZDOID
{
    private readonly long m_id;

    public ZDOID(long id)
    {
        m_id = id;
    }

    public static bool operator ==(ZDOID a, ZDOID b)
    {
        return a.m_id == b.m_id;
    }

    public static bool operator !=(ZDOID a, ZDOID b)
    {
        return a.m_id != b.m_id;
    }

    public override bool Equals(object other)
    {
        return other is ZDOID && (ZDOID)other == this;
    }

    public override int GetHashCode()
    {
        return m_id.GetHashCode();
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private static long s_lastZDOID;

    public long m_playerID;
    private ZDOID m_zdoid;

    private void Awake()
    {
        m_zdoid = new ZDOID(++s_lastZDOID);
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public ZDOID GetZDOID()
    {
        return m_zdoid;
    }
}

public interface IMonoUpdater
{
}

public class Ship : MonoBehaviour, IMonoUpdater
{
    public static List<IMonoUpdater> Instances = new List<IMonoUpdater>();

    // The players seated aboard; the host seats and unseats them.
    public List<Player> m_players = new List<Player>();

    private void Awake()
    {
        Instances.Add(this);
    }

    private void OnDestroy()
    {
        Instances.Remove(this);
    }

    public bool IsPlayerInBoat(ZDOID zdoid)
    {
        foreach (Player player in m_players)
            if (player != null && player.GetZDOID() == zdoid) return true;
        return false;
    }

    public bool HasPlayerOnboard()
    {
        foreach (Player player in m_players)
            if (player != null) return true;
        return false;
    }
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    public enum PinType { Icon0, Icon1, Icon2, Icon3, Icon4, Death }

    public class PinData
    {
        public string m_name;
        public Vector3 m_pos;
        public long m_ownerID;
        public bool m_save;
        public bool m_checked;
        public PinType m_type;
    }

    // True while the pin-name field has focus; the host sets it.
    public bool m_nameInputFocused;
    // World metres for one screen pixel; the map is centred on the world origin.
    public float m_pixelSize = 4f;
    private List<PinData> m_pins = new List<PinData>();

    private void Awake()
    {
        instance = this;
    }

    public static bool InTextInput()
    {
        return instance != null && instance.m_nameInputFocused;
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID,
        Splatform.PlatformUserID author)
    {
        PinData pin = new PinData();
        pin.m_name = name;
        pin.m_pos = pos;
        pin.m_type = type;
        pin.m_save = save;
        pin.m_checked = isChecked;
        pin.m_ownerID = ownerID;
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin)
    {
        m_pins.Remove(pin);
    }

    private Vector3 ScreenToWorldPoint(Vector3 screenPos)
    {
        return new Vector3((screenPos.x - Screen.width * 0.5f) * m_pixelSize, 0f,
            (screenPos.y - Screen.height * 0.5f) * m_pixelSize);
    }
}

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;

    public enum MessageType { TopLeft = 1, Center = 2 }

    public string m_lastMessage;

    private void Awake()
    {
        instance = this;
    }

    public void ShowMessage(MessageType type, string text, int amount, Sprite icon)
    {
        m_lastMessage = text;
        Console.WriteLine("[HUD " + type + "] " + text);
    }
}

namespace Splatform
{
    public struct PlatformUserID
    {
        public readonly string m_userID;

        public PlatformUserID(string userID)
        {
            m_userID = userID;
        }
    }
}
