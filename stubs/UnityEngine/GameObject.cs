// Stand-in for Unity (not Unity): GameObject, holding a Transform and components, with active
// state, tags, layers and component lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool isAsset;
        internal bool keepOnLoad;
        internal readonly int creationOrder = Engine.NextOrder();
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Engine.BuildingAsset;
            Engine.Register(this);
            AttachComponent(typeof(Transform));
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        public int layer { get; set; }

        public string tag
        {
            get => tagName;
            // Any string is accepted as a tag in this stub, and null or empty becomes "Untagged".
            // Unity throws when the tag is not defined in the project's tag list.
            set => tagName = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public bool CompareTag(string tag) => tagName == tag;

        /// <summary>
        /// This stub always gives the active scene. Unity gives the scene the object itself belongs
        /// to.
        /// </summary>
        public Scene scene => SceneManager.GetActiveScene();

        public bool activeSelf => activeFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeFlag) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value || isDestroyed) return;
            activeFlag = value;
            Engine.AfterActiveChange(this);
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return transform;
            if (componentType == typeof(RectTransform))
            {
                if (transform is RectTransform existing) return existing;
                return Transform.Promote(transform);
            }
            if (componentType.IsAbstract)
            {
                Debug.LogError($"Cannot add component of abstract type {componentType.Name} to {name}.");
                return null;
            }
            if (Attribute.IsDefined(componentType, typeof(DisallowMultipleComponent)) && GetComponent(componentType) != null)
            {
                Debug.LogError($"{componentType.Name} cannot be added twice to {name}.");
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { req.m_Type0, req.m_Type1 })
                {
                    if (needed != null && GetComponent(needed) == null && !needed.IsAbstract)
                        AddComponent(needed);
                }
            }
            var component = AttachComponent(componentType);
            Engine.OnComponentAdded(component);
            return component;
        }

        internal Component AttachComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.Attach(this);
            components.Add(component);
            Engine.Track(component);
            return component;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.isDestroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
            => transform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .Select(t => t.gameObject.GetComponent<T>())
                .FirstOrDefault(c => c != null);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => transform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.GetComponents<T>())
                .ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        // ---- Find ----

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                foreach (var root in Engine.SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
                {
                    var prefix = root.name + "/";
                    if (!name.StartsWith(prefix)) continue;
                    var found = root.transform.Find(name.Substring(prefix.Length));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// This stub matches tags as plain strings, so a tag that is not defined just finds
        /// nothing. Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
            => Engine.SceneObjects().FirstOrDefault(g => g.tagName == tag && g.activeInHierarchy);

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Engine.SceneObjects().Where(g => g.tagName == tag && g.activeInHierarchy).ToArray();
    }
}
