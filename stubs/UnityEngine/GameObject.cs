// Stand-in for Unity's UnityEngine.GameObject (UnityEngine.CoreModule): components, active state, lookups, messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;
        private Transform transformValue;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, components, true)
        {
        }

        internal GameObject(string name, Type[] components, bool register)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            if (register)
            {
                UnityPlayerLoop.Register(this);
            }
            transformValue = rect ? new RectTransform() : new Transform();
            AttachComponent(transformValue);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform => transformValue;

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is stored and compared as is; Unity accepts only tags defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue)
                {
                    return false;
                }
                Transform parent = transformValue.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }
            UnityPlayerLoop.ChangeActivation(this, () => activeSelfValue = value);
        }

        internal void SetActiveWithoutNotify(bool value) => activeSelfValue = value;

        /// <summary>Calls the message on the object's active behaviours, as Unity does (e.g. OnMouseDown on a clicked collider's object).</summary>
        public void SendMessage(string methodName) => UnityPlayerLoop.SendToGameObject(this, methodName);

        internal void ReplaceTransform(Transform t)
        {
            components[components.IndexOf(transformValue)] = t;
            transformValue = t;
            t.owner = this;
        }

        internal void AttachComponent(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) && !(transformValue is RectTransform))
            {
                RectTransform rect = new RectTransform();
                transformValue.CopyTo(rect);
                ReplaceTransform(rect);
                return rect;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first type a RequireComponent names is added here; Unity also adds its
                // second and third types.
                if (require.m_Type0 != null && GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            // Nothing here refuses a second Transform or a second component of a type marked
            // DisallowMultipleComponent; Unity rejects such an add and returns null.
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Cloner.InitializeSerializedFields(component, 0);
            AttachComponent(component);
            UnityPlayerLoop.ComponentAdded(component);
            return component;
        }

        private IEnumerable<Component> Live => components.Where(c => !c.destroyed);

        public T GetComponent<T>() => Live.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => Live.OfType<T>().ToArray();

        private IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transformValue.children)
            {
                foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive))
                {
                    yield return go;
                }
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(SelfAndDescendants(includeInactive).SelectMany(go => go.Live.OfType<T>()));
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> results = new List<T>();
            for (Transform t = transformValue; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    results.AddRange(t.gameObject.Live.OfType<T>());
                }
            }
            return results.ToArray();
        }
    }
}
