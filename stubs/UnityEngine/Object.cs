// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform,
// RectTransform, Behaviour and MonoBehaviour, with Unity's lifecycle (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy) run by Engine, the stand-in's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped here; Unity's RangeAttribute keeps them in its min and max
        /// fields, which the Inspector uses to draw a slider.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    public class Object
    {
        internal bool m_destroyed;
        string m_name = string.Empty;

        public virtual string name { get => m_name; set => m_name = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives only the name here; Unity's Object.ToString also adds the type in parentheses
        /// after the name.
        /// </summary>
        public override string ToString() => name;

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => Instantiate(original, parent, true, position, rotation);

        static T Instantiate<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            Engine.Clone(source, parent, place, position, rotation, map);
            return (T)map[original];
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;

        public Transform transform { get; private set; }
        /// <summary>
        /// Any int is taken here; Unity logs an error when a layer outside 0 to 31 is set.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted here; in Unity, setting a tag that is not defined in the Tag
        /// Manager throws.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            SetTransform(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            Engine.Register(this);
            foreach (var type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            SetTransform(transform);
            Engine.Register(this);
        }

        internal void SetTransform(Transform t)
        {
            Transform old = transform;
            transform = t;
            t.gameObject = this;
            if (old != null)
            {
                m_components[m_components.IndexOf(old)] = t;
                t.TakeOver(old);
            }
            else
            {
                m_components.Add(t);
            }
        }

        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => Engine.SetActive(this, value);

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
            {
                if (c is T t) return t;
            }
            return default(T);
        }

        public Component GetComponent(Type type) => m_components.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_components)
            {
                if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(UI.Graphic).IsAssignableFrom(type) && !(transform is RectTransform))
            {
                SetTransform(new RectTransform());
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
            Engine.OnComponentAdded(component);
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object, as Unity does for
        /// button clicks, animation events and OnMouseDown; not sent to an inactive object.
        /// Returns the last result, if any.</summary>
        public object SendMessage(string methodName, object value = null)
        {
            object result = null;
            if (!activeInHierarchy) return null;
            foreach (var c in m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed)
                {
                    MethodInfo method = Engine.FindMethod(mb.GetType(), methodName);
                    // A missing method is skipped silently here; Unity's SendMessage, with its
                    // default RequireReceiver option, logs an error when no component has the
                    // method.
                    if (method == null) continue;
                    var parameters = method.GetParameters();
                    object[] args = parameters.Length == 0 ? null
                        : new[] { value == null ? (parameters[0].HasDefaultValue ? parameters[0].DefaultValue : null)
                            : Convert.ChangeType(value, parameters[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
                    result = Engine.Invoke(method, mb, args);
                    if (result is IEnumerator routine) { mb.StartCoroutine(routine); result = null; }
                }
            }
            return result;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        /// <summary>
        /// Read-only here; in Unity, Component.tag can also be set, which sets the tag of its
        /// GameObject.
        /// </summary>
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);

        /// <summary>A copy for Instantiate; references are remapped by the engine afterwards.</summary>
        internal virtual Component CloneComponent() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        internal bool m_awake, m_enabledCalled;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_awake && gameObject.activeInHierarchy) SendEnabled(value);
            }
        }

        /// <summary>Sends OnEnable or OnDisable once for each change of the enabled state.</summary>
        internal void SendEnabled(bool value)
        {
            if (value == m_enabledCalled) return;
            m_enabledCalled = value;
            if (value) EngineEnable(); else EngineDisable();
        }

        public bool isActiveAndEnabled => m_enabledCalled && !m_destroyed;

        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        internal override void EngineAwake() => Engine.Call(this, "Awake");
        internal override void EngineEnable() => Engine.Call(this, "OnEnable");
        internal override void EngineDisable() => Engine.Call(this, "OnDisable");

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;
        Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        internal void TakeOver(Transform old)
        {
            m_localPosition = old.m_localPosition;
            m_localRotation = old.m_localRotation;
            m_localScale = old.m_localScale;
            m_children = old.m_children;
            foreach (var c in m_children) c.m_parent = this;
            m_parent = old.m_parent;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(old)] = this;
        }

        public Transform parent
        {
            get => m_parent;
            set => SetParent(value);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
            // Only the world position is kept here; with worldPositionStays true, Unity also keeps
            // the world rotation and scale by changing the local ones.
            if (worldPositionStays) position = world;
        }

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        /// <summary>
        /// Set-only here; in Unity, localEulerAngles can also be read back.
        /// </summary>
        public Vector3 localEulerAngles { set => m_localRotation = Quaternion.Euler(value); }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, point);
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = (m_parent == null ? point : m_parent.InverseTransformPoint(point)) - m_localPosition;
            local = m_localRotation.inverse * local;
            return new Vector3(Div(local.x, m_localScale.x), Div(local.y, m_localScale.y), Div(local.z, m_localScale.z));
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Transform GetChild(int index) => m_children[index];

        /// <summary>A direct child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.m_children.Find(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        internal override Component CloneComponent()
        {
            var copy = (Transform)MemberwiseClone();
            copy.m_parent = null;
            copy.m_children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax;

        /// <summary>The x and y of the local position; the anchors are not laid out.</summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }
}
