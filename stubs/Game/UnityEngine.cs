// Stand-in for the Unity engine's object model (no renderer): objects, components, the transform
// hierarchy, the messages the engine sends by name, time, keys and textures, as far as the plugin
// and its host use them. RectTransform.anchoredPosition shares storage with localPosition's x and y,
// which is what it is for the centred, zero-size parents the plugin builds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        internal bool _destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() => _id;

        // A destroyed object compares equal to null, as in the engine.
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => _id;
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        // Destroys at once rather than at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj) obj.DestroyNow();
        }

        internal virtual void DestroyNow() => _destroyed = true;

        // Live components of type T (subclasses too) on objects active in the hierarchy, in creation order.
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.All.Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<T>()).ToArray();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (var type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// This only sets the flag. Unity calls Awake and OnEnable as soon as an object becomes
        /// active. Here Awake waits for the next Engine.Frame or AddComponent, and OnEnable and
        /// OnDisable are never sent.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null) return null;
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy) Engine.Awake(behaviour);
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
            if (component is Transform t) transform = t;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => c && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => _components.Where(c => c).OfType<T>().ToArray();

        // This object first, then its parents.
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal void Remove(Component component) => _components.Remove(component);

        internal override void DestroyNow()
        {
            base.DestroyNow();
            for (int i = transform.childCount - 1; i >= 0; i--) transform.GetChild(i).gameObject.DestroyNow();
            foreach (var component in _components.ToArray()) component.DestroyNow();
            transform.SetParent(null, false);
            All.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            base.DestroyNow();
            gameObject.Remove(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool _awoken;
        internal bool _started;

        internal override void DestroyNow()
        {
            base.DestroyNow();
            if (_awoken) Engine.Send(this, "OnDestroy");
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public int childCount => _children.Count;

        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
            if (!worldPositionStays) return;
            position = worldPosition;
            localRotation = parent == null ? worldRotation : Quaternion.Inverse(parent.rotation) * worldRotation;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        /// <summary>
        /// These are plain stored values here. In Unity, sizeDelta, offsetMin and offsetMax are
        /// computed from one another and from the anchors, so setting one also moves the others.
        /// </summary>
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    /// <summary>
    /// The host's side of the engine: frame steps and a clean slate.
    /// </summary>
    public static class Engine
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        // Advances unscaled time, then sends Awake (objects activated since), Start once and
        // Update to every behaviour active in the hierarchy; those added meanwhile get theirs in
        // the same frame. Keys held for this frame are down.
        public static void Frame(float seconds)
        {
            Time.unscaledTime += seconds;
            Input.BeginFrame();
            var seen = new HashSet<MonoBehaviour>();
            MonoBehaviour[] behaviours;
            while ((behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(seen.Add).ToArray()).Length > 0)
            {
                foreach (var b in behaviours)
                {
                    if (b && !b._awoken) Awake(b);
                    if (b && !b._started)
                    {
                        b._started = true;
                        Send(b, "Start");
                    }
                }
                foreach (var b in behaviours)
                {
                    if (b && b.gameObject.activeInHierarchy) Send(b, "Update");
                }
            }
        }

        // Destroys every object, so the next test or scene starts on an empty world.
        public static void Reset()
        {
            foreach (var go in GameObject.All.Where(go => go.transform.parent == null).ToArray()) Object.Destroy(go);
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            behaviour._awoken = true;
            Send(behaviour, "Awake");
        }

        // Finds the message by name, private ones and base classes' included, as the engine does.
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            var type = behaviour.GetType();
            if (!Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown inside a message stops the whole frame and reaches the host.
                // Unity instead logs it and goes on with the other behaviours.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public enum KeyCode
    {
        /// <summary>
        /// The values are numbered from zero in this order, so their integers differ from Unity's,
        /// where the letter keys use their lowercase ASCII codes. Only the names match.
        /// </summary>
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();

        // The host holds a key down for the next frame only.
        public static void Hold(KeyCode key) => Held.Add(key);

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        internal static void BeginFrame()
        {
            Down.Clear();
            Down.UnionWith(Held);
            Held.Clear();
        }
    }

    public sealed class Canvas : Component
    {
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }

    public sealed class Camera : Component
    {
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public sealed class Texture2D : Object
    {
        private bool _readable = true;

        /// <summary>
        /// mipChain and linear are ignored. In Unity, they choose whether mipmaps are made and
        /// whether the texture is sampled as linear rather than sRGB.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public int width { get; }
        public int height { get; }
        public TextureFormat format { get; }

        // There is no GPU to upload to, so the pixels are only checked.
        public void SetPixels(Color[] colors)
        {
            if (!_readable) throw new InvalidOperationException("Texture is not readable.");
            if (colors.Length != width * height) throw new ArgumentException("Wrong number of pixels.");
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => _readable &= !makeNoLongerReadable;
    }

    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot };
    }
}
