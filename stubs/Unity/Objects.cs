// Stands in for Unity's object model (UnityEngine): Object with its "fake null", Instantiate and Destroy;
// GameObject, Component, Behaviour and MonoBehaviour; HideFlags; the RequireComponent attribute.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    /// <summary>AddComponent adds the named component first (a RectTransform replaces the Transform).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Only the one-type form exists here; Unity also has constructors taking two or three
        /// types, which it stores in m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type type) { m_Type0 = type; }
    }

    public class Object
    {
        private static int s_nextId;
        private int m_id = ++s_nextId;
        private string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get => m_name; set => m_name = value; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_id;

        // Unity's "fake null": a destroyed object compares equal to null and reads as false.
        private static bool Dead(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;
        public override int GetHashCode() => m_id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>
        /// A GameObject (or a component's GameObject) is cloned with its whole hierarchy: every object is
        /// copied field by field, and fields, arrays and lists that point inside the hierarchy point at the
        /// clones. Arrays and lists are copied, other generic collections start empty (Unity does not
        /// serialise them). The root is named "X(Clone)", sits at the scene root where the original was,
        /// and the clones' active behaviours get Awake. Other objects (Mesh, Material...) are copied.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Clone(original, null, true, position, rotation);

        /// <summary>The clone keeps the original's local placement under the new parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)Clone(original, parent, false, default, default);

        private Object Copy()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_id = ++s_nextId;
            return copy;
        }

        private static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            GameObject go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                Object copy = original.Copy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var order = new List<Object>();
            CloneTree(go, map, order);
            foreach (Object o in order) Remap(o, map);

            var root = (GameObject)map[go];
            root.name = go.name + "(Clone)";
            Transform t = root.transform;
            t.m_parent = null;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            else
            {
                t.m_localPosition = placed ? position : go.transform.position;
                t.m_localRotation = placed ? rotation : go.transform.rotation;
            }
            foreach (Object o in order)
                if (o is Component c) PlayerLoop.Register(c);
            root.Wake();
            return map[original];
        }

        private static void CloneTree(GameObject go, Dictionary<Object, Object> map, List<Object> order)
        {
            Object copy = go.Copy();
            map[go] = copy;
            order.Add(copy);
            foreach (Component c in go.m_components)
            {
                var cc = (Component)c.Copy();
                if (cc is MonoBehaviour b) b.m_awoken = b.m_started = false;
                map[c] = cc;
                order.Add(cc);
            }
            foreach (Transform child in go.transform.m_children) CloneTree(child.gameObject, map, order);
        }

        private static readonly Dictionary<Type, FieldInfo[]> s_refFields = new Dictionary<Type, FieldInfo[]>();

        private static void Remap(Object obj, Dictionary<Object, Object> map)
        {
            Type type = obj.GetType();
            if (!s_refFields.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null; t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.FieldType.IsValueType));
                s_refFields[type] = fields = list.ToArray();
            }

            foreach (FieldInfo f in fields)
            {
                object v = f.GetValue(obj);
                Type vt = v?.GetType();
                if (v is Object o)
                {
                    if (map.TryGetValue(o, out Object c)) f.SetValue(obj, c);
                }
                else if (v is Array a)
                {
                    var copy = (Array)a.Clone();
                    if (!vt.GetElementType().IsValueType)
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object c)) copy.SetValue(c, i);
                    f.SetValue(obj, copy);
                }
                else if (v is IList list && vt.IsGenericType)
                {
                    var copy = (IList)Activator.CreateInstance(vt);
                    foreach (object e in list) copy.Add(e is Object eo && map.TryGetValue(eo, out Object c) ? c : e);
                    f.SetValue(obj, copy);
                }
                else if (vt != null && vt.IsGenericType && vt.Namespace == "System.Collections.Generic")
                {
                    f.SetValue(obj, Activator.CreateInstance(vt));
                }
            }
        }

        /// <summary>
        /// Removes at once: OnDestroy runs on the behaviours that had their Awake, then the object (and
        /// for a GameObject, its components and children) reads as null and leaves the player loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // A Transform is passed over silently here, while Unity refuses it with an error.
            // Unity also waits until after the current Update loop to destroy an object, whereas
            // this stub removes it during the call.
            if (obj == null || obj is Transform) return;
            if (obj is GameObject go)
            {
                var all = go.GetComponentsInChildren<Component>(true);
                foreach (Component c in all)
                    if (c is MonoBehaviour b && b.m_awoken) PlayerLoop.Send(b, PlayerLoop.OnDestroyMessage);
                foreach (Component c in all)
                {
                    c.m_destroyed = c.gameObject.m_destroyed = true;
                    PlayerLoop.Unregister(c);
                }
                go.transform.m_parent?.m_children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.m_awoken) PlayerLoop.Send(b, PlayerLoop.OnDestroyMessage);
                c.m_destroyed = true;
                c.gameObject.m_components.Remove(c);
                PlayerLoop.Unregister(c);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;

        public GameObject() : this("New Game Object") { }

        /// <summary>A RectTransform among the components makes the transform a RectTransform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_transform = components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? new RectTransform() : new Transform();
            Attach(m_transform);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for anything
        /// else.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in the project's
        /// tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
            => !m_destroyed && m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy);

        public bool CompareTag(string t) => tag == t;

        /// <summary>Activating runs the Awake still owed to behaviours that now are active in the hierarchy.</summary>
        public void SetActive(bool value)
        {
            // Neither OnEnable nor OnDisable is sent here when the state changes, unlike Unity,
            // which sends them to the behaviours whose active state changes.
            m_activeSelf = value;
            if (value) Wake();
        }

        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in m_components.ToArray())
                if (c is MonoBehaviour b && !b.m_awoken && !b.m_destroyed) PlayerLoop.Awake(b);
            foreach (Transform child in m_transform.m_children.ToArray()) child.gameObject.Wake();
        }

        private void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            PlayerLoop.Register(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component; a behaviour gets Awake now if the object is active in the hierarchy, else on activation.</summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_transform is RectTransform)) UseRectTransform();
                return m_transform;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);

            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour b && activeInHierarchy) PlayerLoop.Awake(b);
            return c;
        }

        /// <summary>Swaps the Transform for a RectTransform in place, as UI components require.</summary>
        private void UseRectTransform()
        {
            Transform old = m_transform;
            var rt = new RectTransform
            {
                m_gameObject = this, m_parent = old.m_parent, m_children = old.m_children,
                m_localPosition = old.m_localPosition, m_localRotation = old.m_localRotation, m_localScale = old.m_localScale
            };
            foreach (Transform child in rt.m_children) child.m_parent = rt;
            if (rt.m_parent != null) rt.m_parent.m_children[rt.m_parent.m_children.IndexOf(old)] = rt;
            m_components[m_components.IndexOf(old)] = rt;
            m_transform = rt;
            old.m_destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>This object first, then its children depth first; inactive objects only when asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive, false);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in m_components)
            {
                if (!(c is T t)) continue;
                found.Add(t);
                if (firstOnly) return;
            }
            foreach (Transform child in m_transform.m_children)
            {
                if (firstOnly && found.Count > 0) return;
                child.gameObject.Collect(found, includeInactive, firstOnly);
            }
        }

        /// <summary>This object first, then its parents.</summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && !m_destroyed && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Its messages (Awake, Start, FixedUpdate, Update, LateUpdate, OnDestroy), public or private, are found
    /// by reflection and sent by the player loop.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;
    }
}
