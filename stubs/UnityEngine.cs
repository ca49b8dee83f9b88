/*
 * Stand-in for the Unity engine's core (UnityEngine): objects, game objects, components,
 * transforms and the frame loop. Unity is a whole engine and is not rebuilt; this holds only what
 * the plug-in and the example host call, with the engine behaviour the plug-in relies on: Awake on
 * AddComponent, LateUpdate and coroutines once a frame, Destroy at the end of the frame, a
 * destroyed object equal to null, and RectTransform geometry computed from the parent's rect.
 * EngineLoop.RunFrame is this stand-in's own call: the host runs one frame with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        private static Object Alive(Object o) => o is null || o.destroyed ? null : o;

        // As in Unity, a destroyed object compares equal to null and is false as a bool.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o) != null;
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object o)
        {
            if (o) EngineLoop.Doomed.Add(o);
        }

        /// <summary>An independent copy of the whole game object of original, parented to parent;
        /// references between objects of the copied tree point into the copy.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component) (Object) original).gameObject;
            var map = new Dictionary<Object, Object>();
            // The copy is a MemberwiseClone of each component, so every field is copied, private
            // and unserialized ones included, and lists or other collections that are not arrays
            // stay shared with the original. Unity copies only serialized fields and gives the
            // copy its own collections.
            GameObject copy = source.CloneTree(map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            foreach (Object o in map.Values) Remap(o, map);
            foreach (Object o in map.Values)
                if (o is MonoBehaviour mb) EngineLoop.Added(mb);
            return (T) map[original];
        }

        private static void Remap(Object o, Dictionary<Object, Object> map)
        {
            for (Type t = o.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(o);
                    if (v is Object r && map.TryGetValue(r, out Object mapped)) f.SetValue(o, mapped);
                    else if (v is Object[] arr && f.FieldType.IsArray)
                    {
                        Array copy = Array.CreateInstance(f.FieldType.GetElementType(), arr.Length);
                        for (int i = 0; i < arr.Length; i++)
                            copy.SetValue(arr[i] != null && map.TryGetValue(arr[i], out Object m) ? m : arr[i], i);
                        f.SetValue(o, copy);
                    }
                }
        }

        internal Object ShallowCopy() => (Object) MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        /// <summary>A RectTransform among the types becomes the object's transform.</summary>
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type t in types)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        private GameObject() { }

        public Transform transform => (Transform) components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag in this stub. Unity also calls OnEnable or OnDisable on the object's
        /// behaviours, and Awake on first activation.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component) Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) EngineLoop.Added(mb);
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject { name = name, active = active };
            map[this] = copy;
            foreach (Component c in components)
            {
                Component cc = (Component) c.ShallowCopy();
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
                if (cc is Transform t) t.ResetHierarchy();
            }
            foreach (Transform child in transform)
                child.gameObject.CloneTree(map).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return default;
            T c = GetComponent<T>();
            if (c != null) return c;
            foreach (Transform child in transform)
            {
                c = child.GetComponentInChildren<T>(includeInactive);
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now, then one step a frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) EngineLoop.Coroutines.Add((this, routine));
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        private List<Transform> children = new List<Transform>();
        /// <summary>Position of a plain transform in its parent; a RectTransform computes its own.</summary>
        public Vector3 localPosition;

        public Transform parent => parentTransform;

        /// <summary>Always keeps the local values, which is how the plug-in and the host call it.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        internal void ResetHierarchy()
        {
            parentTransform = null;
            children = new List<Transform>();
        }

        /// <summary>
        /// Matches only a direct child by exact name. Unity's Find also takes a slash-separated
        /// path down the hierarchy.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal virtual Vector3 LocalOrigin => localPosition;
        public Vector3 position => parentTransform == null ? LocalOrigin : parentTransform.position + LocalOrigin;
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;

        /// <summary>Enumerates a copy of the children in sibling order.</summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    /// <summary>Unity's rect layout without rotation or scale: the rect follows the parent's
    /// rect through the anchors, the pivot sits anchoredPosition away from its anchor point.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 anchoredPosition;

        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDelta * pivot;
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += d * (Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDelta * (Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += d * pivot;
            }
        }

        /// <summary>
        /// A RectTransform with no RectTransform parent lays out against an empty rect here. In
        /// Unity a root canvas takes its rect from the screen.
        /// </summary>
        private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Vector2 size = (anchorMax - anchorMin) * ParentRect.size + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        internal override Vector3 LocalOrigin
        {
            get
            {
                Rect p = ParentRect;
                Vector2 anchor = anchorMin + (anchorMax - anchorMin) * pivot;
                return p.min + anchor * p.size + anchoredPosition;
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, as Unity orders them.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 o = position;
            corners[0] = o + new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = o + new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = o + new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = o + new Vector3(r.xMax, r.yMin, 0f);
        }
    }

    public class Canvas : Behaviour
    {
        /// <summary>The outermost canvas above this one, or this one.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    root = t.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }

    public class Sprite : Object { }

    public static class Screen
    {
        /// <summary>
        /// These start at 1920 by 1080 and can be set. Unity's report the real window size and are
        /// read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public class WaitForSecondsRealtime
    {
        private readonly double until;
        public WaitForSecondsRealtime(float seconds) => until = EngineLoop.Clock.Elapsed.TotalSeconds + seconds;
        public bool keepWaiting => EngineLoop.Clock.Elapsed.TotalSeconds < until;
    }

    public static class ScreenCapture
    {
        /// <summary>Written at the end of the frame. There is no renderer: the picture is a blank
        /// PNG of the screen's size.</summary>
        public static void CaptureScreenshot(string filename) => EngineLoop.Captures.Add(filename);
    }

    /// <summary>The stand-in's frame loop: coroutine steps, LateUpdate on active behaviours,
    /// then the end of the frame, where destroyed objects go and screenshots are written.</summary>
    public static class EngineLoop
    {
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        internal static readonly List<Object> Doomed = new List<Object>();
        internal static readonly List<string> Captures = new List<string>();
        internal static readonly List<(MonoBehaviour host, IEnumerator routine)> Coroutines = new List<(MonoBehaviour, IEnumerator)>();
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        internal static void Added(MonoBehaviour mb)
        {
            Behaviours.Add(mb);
            Call(mb, "Awake");
        }

        /// <summary>
        /// Unity also calls Start and Update on behaviours each frame. This loop calls neither; it
        /// runs only coroutine steps and LateUpdate.
        /// </summary>
        public static void RunFrame()
        {
            foreach (var (host, routine) in Coroutines.ToArray())
            {
                // A coroutine is dropped only when its host is destroyed, so it keeps stepping on
                // an inactive object. Unity stops a behaviour's coroutines when its game object is
                // deactivated.
                if (!host) { Coroutines.Remove((host, routine)); continue; }
                if (routine.Current is WaitForSecondsRealtime w && w.keepWaiting) continue;
                if (!routine.MoveNext()) Coroutines.Remove((host, routine));
            }
            foreach (MonoBehaviour mb in Behaviours.ToArray())
                if (mb && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "LateUpdate");
            EndOfFrame();
        }

        private static void EndOfFrame()
        {
            foreach (Object o in Doomed.ToArray())
            {
                if (o.destroyed) continue;
                if (o is GameObject go)
                {
                    go.transform.SetParent(null, false);
                    DestroyTree(go);
                }
                else if (o is Component c)
                {
                    c.gameObject.components.Remove(c);
                    Kill(c);
                }
            }
            Doomed.Clear();
            foreach (string path in Captures) WriteBlankPng(path, Screen.width, Screen.height);
            Captures.Clear();
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (Component c in go.components) Kill(c);
            go.destroyed = true;
        }

        private static void Kill(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                // OnDestroy is called without OnDisable first, unlike Unity, which disables active
                // behaviours before destroying them.
                Call(mb, "OnDestroy");
                Behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a Unity message such as Awake by name, private or inherited, as the
        /// engine does; an exception is logged and the frame goes on.</summary>
        private static void Call(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                             BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(type, message)] = m;
            }
            try { m?.Invoke(mb, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }

        private static void WriteBlankPng(string path, int width, int height)
        {
            // One grey byte a pixel, each row led by filter byte 0; all black.
            byte[] raw = new byte[(width + 1) * height];
            var z = new MemoryStream();
            z.WriteByte(0x78);
            z.WriteByte(0x01);
            using (var d = new DeflateStream(z, CompressionLevel.Fastest, true)) d.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte x in raw) { a = (a + x) % 65521; b = (b + a) % 65521; }
            WriteBigEndian(z, (b << 16) | a);

            var header = new MemoryStream();
            WriteBigEndian(header, (uint) width);
            WriteBigEndian(header, (uint) height);
            header.Write(new byte[] { 8, 0, 0, 0, 0 }, 0, 5);
            using FileStream f = File.Create(path);
            f.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(f, "IHDR", header.ToArray());
            Chunk(f, "IDAT", z.ToArray());
            Chunk(f, "IEND", new byte[0]);
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBigEndian(s, (uint) data.Length);
            byte[] typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(typed, 0, typed.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in typed)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteBigEndian(s, ~crc);
        }

        private static void WriteBigEndian(Stream s, uint v)
        {
            s.Write(new[] { (byte) (v >> 24), (byte) (v >> 16), (byte) (v >> 8), (byte) v }, 0, 4);
        }
    }
}
