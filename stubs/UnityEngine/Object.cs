// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform). Plain: only what the scripts, the player and the tests
// call; the lifecycle it rests on is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, unknown or destroyed objects are not handled here: `Instantiate` assumes
    /// `original` is a GameObject or a component on one.
    /// </summary>
    public class Object
    {
        /// <summary>
        /// Each component keeps its own name here. In Unity, a component's name is its GameObject's
        /// name.
        /// </summary>
        public string name;
        internal bool destroyed;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.destroyQueue.Add(obj);

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).kept = true;

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = source.Clone(null);
            copy.transform.position = position;
            copy.transform.localRotation = rotation;
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponent(original.GetType());
        }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        private bool active = true;

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            Engine.objects.Add(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) is null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (c is MonoBehaviour b && activeInHierarchy) Engine.Awake(b);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Engine.Activate(this, !was);
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
        }

        // Copies the object, its components with the scripts' fields, and its children; the copy
        // wakes with the values in place, as Instantiate does.
        internal GameObject Clone(Transform parent)
        {
            // Every child copy is also named with (Clone), and its local rotation is not copied.
            // Unity renames only the root and keeps rotations.
            var copy = new GameObject(name + "(Clone)", transform.GetType());
            copy.active = false;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components.Where(c => !(c is Transform)))
            {
                Component cc = copy.components.FirstOrDefault(x => x.GetType() == c.GetType()) ?? copy.AddComponent(c.GetType());
                // Only fields declared in classes outside this stub's assembly are copied, public
                // and private alike. Unity copies serialized fields, including those of its own
                // components such as a Text's text, and not private unserialized ones.
                for (Type t = c.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(cc, f.GetValue(c));
            }
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
            copy.SetActive(active);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting it runs no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    /// <summary>No rotation or scale enters position: it is the parent's position plus the local one.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + localPosition;
            set => localPosition = parent is null ? value : value - parent.position;
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays) position = world;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, sizeDelta;

        public Vector2 anchoredPosition
        {
            // Anchors and pivot play no part here, unlike Unity's anchoredPosition.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }
}
