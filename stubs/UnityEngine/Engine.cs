// Stand-in for Unity (not Unity): the player loop. It keeps the scene's objects, calls the
// scripts' messages by name (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable,
// OnDestroy), runs coroutines and Invoke, destroys objects at the end of the frame and copies
// objects for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        static int orderCounter;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static Component[] sorted = new Component[0];
        static bool sortedDirty;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<(Object target, float due)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
        static int deferDepth;
        static int assetDepth;
        static float fixedAccumulator;

        internal static int Frame { get; private set; }
        internal static bool InFrame { get; private set; }
        internal static bool BuildingAsset => assetDepth > 0;

        // Runs at the start of each frame, after the input state is read (the Input System uses it).
        internal static event Action EarlyUpdate;

        internal static int NextOrder() => ++orderCounter;

        class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float repeat;
            public int frame;
        }

        // ---- Registration ----

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void Track(Component c)
        {
            if (c.gameObject.isAsset) return;
            components.Add(c);
            sortedDirty = true;
        }

        internal static IEnumerable<GameObject> SceneObjects()
            => objects.Where(g => !g.isDestroyed && !g.isAsset).ToArray();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- Building (scene load, prefab assets) ----

        // Objects made inside build get their Awake and OnEnable only after build returns, as a
        // loaded scene's objects have their inspector fields set before Awake.
        internal static void Build(Action build)
        {
            deferDepth++;
            try { build(); }
            finally { deferDepth--; }
            if (deferDepth == 0)
                foreach (var go in SceneObjects().OrderBy(g => g.creationOrder))
                    AfterActiveChange(go);
        }

        internal static GameObject BuildAsset(Func<GameObject> build)
        {
            assetDepth++;
            try { return build(); }
            finally { assetDepth--; }
        }

        internal static void OnComponentAdded(Component c)
        {
            if (deferDepth > 0 || c.gameObject.isAsset) return;
            if (c.gameObject.activeInHierarchy) Awaken(c);
        }

        static void Awaken(Component c)
        {
            c.awoken = true;
            Send(c, "Awake");
            RefreshLive(c);
        }

        internal static void AfterActiveChange(GameObject go)
        {
            if (deferDepth > 0 || go.isAsset || go.isDestroyed) return;
            foreach (var t in go.transform.SelfAndDescendants())
            {
                var g = t.gameObject;
                bool active = g.activeInHierarchy;
                foreach (var c in g.components.ToArray())
                {
                    if (c.isDestroyed) continue;
                    if (active && !c.awoken) Awaken(c);
                    else RefreshLive(c);
                    if (!active && c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
                }
            }
        }

        internal static void RefreshLive(Component c)
        {
            if (deferDepth > 0 || c.gameObject == null || c.gameObject.isAsset) return;
            bool should = !c.isDestroyed && c.awoken && c.gameObject.activeInHierarchy && c.SelfEnabled;
            if (should == c.live) return;
            c.live = should;
            Send(c, should ? "OnEnable" : "OnDisable");
        }

        // ---- Messages ----

        internal static MethodInfo FindMethod(Type type, string name, int argCount = -1)
        {
            var key = (type, name, argCount);
            if (methodCache.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsGenericMethodDefinition)
                    .Where(m => argCount < 0 || m.GetParameters().Length == argCount)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault();
            }
            methodCache[key] = found;
            return found;
        }

        // Calls a message on a component; exceptions are logged, as Unity does, and the loop goes on.
        internal static void Send(Component c, string message, params object[] args)
        {
            var method = FindMethod(c.GetType(), message);
            if (method == null) return;
            var parameters = method.GetParameters();
            if (parameters.Length > args.Length) return;
            try
            {
                object result = method.Invoke(c, parameters.Length == 0 ? null : args.Take(parameters.Length).ToArray());
                // Here any message that returns an IEnumerator runs as a coroutine, Awake
                // included. Unity runs Start and some event messages as coroutines, but not Awake.
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, message);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        // Sends a message to every script on the object, enabled or not, as Unity does for
        // trigger, collision and controller-hit messages.
        internal static void SendToObject(GameObject go, string message, object arg)
        {
            if (go == null || go.isAsset) return;
            foreach (var c in go.components.ToArray())
                if (!c.isDestroyed && c is MonoBehaviour) Send(c, message, arg);
        }

        static int ExecutionOrder(Type t)
        {
            if (!executionOrder.TryGetValue(t, out int order))
            {
                var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder));
                executionOrder[t] = order = attr?.order ?? 0;
            }
            return order;
        }

        static Component[] Sorted()
        {
            if (sortedDirty)
            {
                components.RemoveAll(c => c.isDestroyed);
                sorted = components.OrderBy(c => ExecutionOrder(c.GetType())).ThenBy(c => c.creationOrder).ToArray();
                sortedDirty = false;
            }
            return sorted;
        }

        static void Broadcast(string message)
        {
            foreach (var c in Sorted())
                if (c.live && c.started && !c.isDestroyed) Send(c, message);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (var c in Sorted())
                {
                    if (!c.live || c.started || c.isDestroyed) continue;
                    c.started = true;
                    any = true;
                    Send(c, "Start");
                }
                if (!any) return;
            }
        }

        // ---- The frame ----

        internal static void Step(float dt)
        {
            InFrame = true;
            try
            {
                Frame++;
                Time.Advance(dt);
                InputState.BeginFrame(dt);
                EarlyUpdate?.Invoke();
                RunStarts();

                fixedAccumulator += dt * Time.timeScale;
                int steps = 0;
                // At most 50 fixed steps run per frame, and leftover time stays in the accumulator
                // for later frames. With dt 2 and fixedDeltaTime 0.02, 50 steps run and 1 second
                // carries over. Unity instead drops the excess by clamping the frame time to
                // Time.maximumDeltaTime.
                while (fixedAccumulator >= Time.fixedDeltaTime && steps++ < 50)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.inFixedStep = true;
                    try
                    {
                        Broadcast("FixedUpdate");
                        Physics.Simulate(Time.fixedDeltaTime);
                    }
                    finally { Time.inFixedStep = false; }
                }

                RunStarts();
                Broadcast("Update");
                RunCoroutinesAndInvokes();
                foreach (var c in Sorted())
                    if (c.live && !c.isDestroyed) c.EngineUpdate();
                Broadcast("LateUpdate");
                EndOfFrame();
            }
            finally { InFrame = false; }
        }

        static void EndOfFrame()
        {
            DestroyDue();
            SceneManager.LoadPending();
        }

        // Runs the Destroy calls that are due; a scene load runs it too, so objects destroyed in
        // their Awake are gone before the next frame starts them.
        internal static void DestroyDue()
        {
            var due = destroyQueue.Where(d => d.due <= Time.time).ToList();
            destroyQueue.RemoveAll(d => d.due <= Time.time);
            foreach (var (target, _) in due) DestroyNow(target);
        }

        // ---- Coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.isDestroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == (object)owner && !co.done && match(co)) co.Stop();
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
            => invokes.Add(new PendingInvoke { owner = owner, method = method, due = Time.time + time, repeat = repeat, frame = Frame });

        internal static void CancelInvokes(MonoBehaviour owner, string method)
            => invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => invokes.Any(i => i.owner == (object)owner && i.method == method);

        static void RunCoroutinesAndInvokes()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.owner.isDestroyed) co.Stop();
                if (co.Ready) co.Advance();
            }
            coroutines.RemoveAll(c => c.done);

            foreach (var inv in invokes.ToArray())
            {
                if (inv.owner.isDestroyed)
                {
                    invokes.Remove(inv);
                    continue;
                }
                if (inv.frame >= Frame || Time.time < inv.due || !invokes.Contains(inv)) continue;
                if (inv.repeat > 0f) inv.due += inv.repeat;
                else invokes.Remove(inv);
                var method = FindMethod(inv.owner.GetType(), inv.method, 0);
                if (method == null)
                {
                    Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.method} couldn't be called.");
                    continue;
                }
                try { method.Invoke(inv.owner, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object target, float delay)
        {
            destroyQueue.Add((target, Time.time + Mathf.Max(0f, delay)));
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null) return;
            switch (target)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    target.isDestroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = go.transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    if (c.live)
                    {
                        c.live = false;
                        Send(c, "OnDisable");
                    }
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    DestroyComponent(c);
            go.transform.Detach();
            foreach (var g in all)
            {
                g.isDestroyed = true;
                objects.Remove(g);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.isDestroyed) return;
            if (c.live)
            {
                c.live = false;
                Send(c, "OnDisable");
            }
            if (c.awoken) Send(c, "OnDestroy");
            c.isDestroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, _ => true);
                CancelInvokes(mb, null);
            }
            sortedDirty = true;
        }

        // Tears the whole world down (the host's reset and scene loads use it).
        internal static void DestroyAll(bool keepMarked)
        {
            foreach (var go in objects.Where(g => !g.isDestroyed && !g.isAsset && g.transform.parent == null).ToArray())
                if (!(keepMarked && go.keepOnLoad)) DestroyGameObject(go);
            destroyQueue.Clear();
            if (!keepMarked)
            {
                objects.Clear();
                components.Clear();
                coroutines.Clear();
                invokes.Clear();
                sortedDirty = true;
                fixedAccumulator = 0f;
                Frame = 0;
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceRoot = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject root;

            deferDepth++;
            try
            {
                root = CopyObject(sourceRoot, map);
                root.name = sourceRoot.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);

                Transform rt = root.transform, st = sourceRoot.transform;
                if (position.HasValue)
                {
                    rt.SetParent(parent, false);
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
                else if (parent != null && !worldSpace)
                {
                    rt.SetParent(parent, false);
                }
                else
                {
                    rt.SetParent(parent, false);
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
            }
            finally { deferDepth--; }

            if (deferDepth == 0) AfterActiveChange(root);
            return map[original];
        }

        static GameObject CopyObject(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.activeFlag = source.activeFlag;
            map[source] = go;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Skip(1))
            {
                if (c.isDestroyed) continue;
                map[c] = go.AttachComponent(c.GetType());
            }
            foreach (var child in source.transform.children.ToArray())
            {
                var childCopy = CopyObject(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static bool IsStandIn(Type t) => t.Assembly == typeof(Engine).Assembly;

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Object) && t != null; t = t.BaseType)
            {
                if (t == typeof(Behaviour) || t == typeof(Transform)) break;
                CopyDeclaredFields(t, from, to, map, 0);
            }
            to.SelfEnabled = from.SelfEnabled;
        }

        static void CopyDeclaredFields(Type t, object from, object to, Dictionary<Object, Object> map, int depth)
        {
            // For types from this assembly, every instance field except delegates is copied,
            // private runtime state included. A cloned Animator keeps its trigger counts and a
            // cloned AudioSource its playing flag. Unity's Instantiate copies only serialized
            // state.
            bool standIn = IsStandIn(t);
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!standIn && !IsSerialized(f)) continue;
                if (standIn && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                f.SetValue(to, CloneValue(f.GetValue(from), map, depth + 1));
            }
        }

        // Unity copies public and [SerializeField] fields of serializable types; other fields
        // keep the values the new instance starts with.
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || Attribute.IsDefined(f, typeof(NonSerializedAttribute))) return false;
            if (!f.IsPublic && !Attribute.IsDefined(f, typeof(SerializeField))) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            // Jagged arrays and lists of lists pass this check by recursion, so such fields are
            // copied. Unity does not serialize nested collections, so there the clone keeps the
            // value its new instance starts with.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t == typeof(Coroutine)) return false;
            return IsStandIn(t) || Attribute.IsDefined(t, typeof(SerializableAttribute));
        }

        static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > 12) return value;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || typeof(Delegate).IsAssignableFrom(t)) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(CloneValue(item, map, depth + 1));
                return copy;
            }
            if (value is IDictionary dict && t.IsGenericType)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) copy[e.Key] = CloneValue(e.Value, map, depth + 1);
                return copy;
            }
            if (!IsSerializableType(t) || t == typeof(Coroutine)) return value;
            object clone = t.IsValueType ? value : (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t));
            for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
                CopyDeclaredFields(bt, value, clone, map, depth);
            return clone;
        }
    }
}
