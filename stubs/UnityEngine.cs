// Stand-in for the Unity engine (UnityEngine.dll), which no registry serves: only what
// src/ calls, plus the least a host needs to drive it. No physics and no drawing; GUI keeps
// what each OnGUI pass drew so a host can print it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool m_destroyed;

        /// <summary>
        /// Destroy acts at once here, removing the component and calling OnDestroy immediately,
        /// whereas Unity defers destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            Component component = obj as Component;
            if (component != null)
            {
                component.gameObject.Remove(component);
                Call(component, "OnDestroy");
            }
            obj.m_destroyed = true;
        }

        // Runs a parameterless method by name, private ones included, as the engine's messages do.
        internal static void Call(object target, string method)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(target, null);
                    return;
                }
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        private readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            component.name = name;
            m_components.Add(component);
            // Only Awake runs on adding; this stub never calls OnEnable or Start, which Unity
            // calls before the first Update.
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in m_components)
                if (c is T) return (T)c;
            return null;
        }

        public void SendMessage(string method)
        {
            // A method that no component has is skipped silently, whereas Unity's SendMessage logs
            // an error by default when no receiver is found.
            foreach (Component c in m_components.ToArray())
                if (c != null) Call(c, method);
        }

        internal void Remove(Component component)
        {
            m_components.Remove(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Nothing moves the object by these velocities here, and isKinematic changes no behaviour,
        /// unlike Unity's physics.
        /// </summary>
        public bool isKinematic;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this * (1f / m) : zero;
            }
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public static readonly Vector2 zero = new Vector2(0f, 0f);

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    // Carries its Euler angles, wrapped into 0..360 as the engine reports them.
    public struct Quaternion
    {
        private Vector3 m_euler;

        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion q = new Quaternion();
            // Unity rebuilds Euler angles from the rotation, so it can report an equivalent but
            // different triple; here the given angles come back as given, only wrapped into
            // 0..360.
            q.m_euler = new Vector3(Mathf.Repeat(x, 360f), Mathf.Repeat(y, 360f), Mathf.Repeat(z, 360f));
            return q;
        }

        public Vector3 eulerAngles { get { return m_euler; } }
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180.0 / Math.PI);

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        public static float Atan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }

        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            return delta > 180f ? delta - 360f : delta;
        }

        internal static float Repeat(float t, float length)
        {
            float r = t % length;
            return r < 0f ? r + length : r;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public enum KeyCode
    {
        None = 0,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        private static List<KeyCode> s_held = new List<KeyCode>();
        private static List<KeyCode> s_heldBefore = new List<KeyCode>();

        // The host calls this at the start of each frame with the keys held in that frame.
        public static void SetKeys(params KeyCode[] keys)
        {
            s_heldBefore = s_held;
            s_held = new List<KeyCode>(keys);
        }

        public static bool GetKey(KeyCode key)
        {
            return s_held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_held.Contains(key) && !s_heldBefore.Contains(key);
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#}, {2:0.#}, {3:0.#})", x, y, width, height);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static readonly Color white = new Color(1f, 1f, 1f, 1f);

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4 }

    public enum FontStyle { Normal, Bold }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible;
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public static readonly Texture2D whiteTexture = new Texture2D();
    }

    public class Sprite : Object
    {
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    // One thing an OnGUI pass drew: its kind, its rectangle on screen and its text.
    public class GUIItem
    {
        public string kind;
        public Rect rect;
        public string text;

        public override string ToString()
        {
            return kind + " " + rect + " " + text;
        }
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;

        // The host clears drawn before an OnGUI pass and reads it after; a click it sets is
        // taken by the first button drawn under it.
        public static readonly List<GUIItem> drawn = new List<GUIItem>();
        public static bool clicked;
        public static Vector2 clickPoint;

        private static Vector2 s_offset;
        private static Rect s_clip;
        private static bool s_clipping;

        public static void DrawTexture(Rect position, Texture image)
        {
            Draw("texture", position, "");
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Draw("label", position, text);
        }

        public static void Box(Rect position, GUIContent content)
        {
            Draw("box", position, "");
        }

        public static bool Button(Rect position, string text)
        {
            Rect onScreen = Draw("button", position, text);
            // Unity's button fires on mouse release after a press on the same control; here one
            // click flag is taken by the first button drawn under the point, and inside a scroll
            // view also only within its clip rectangle.
            if (!clicked || !onScreen.Contains(clickPoint) || (s_clipping && !s_clip.Contains(clickPoint)))
                return false;
            clicked = false;
            return true;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            s_offset = new Vector2(position.x - scrollPosition.x, position.y - scrollPosition.y);
            s_clip = position;
            s_clipping = true;
            // The scroll position comes back unchanged, as no input scrolls it here; Unity returns
            // the position the user scrolled to.
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            s_offset = Vector2.zero;
            s_clipping = false;
        }

        private static Rect Draw(string kind, Rect position, string text)
        {
            GUIItem item = new GUIItem();
            item.kind = kind;
            item.rect = new Rect(position.x + s_offset.x, position.y + s_offset.y, position.width, position.height);
            item.text = text;
            drawn.Add(item);
            return item.rect;
        }
    }
}
