// Stand-in for the Unity engine: the world, the frame loop, scene loading and message dispatch,
// driven by a host program (the player) that registers scenes and feeds input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        static List<MonoBehaviour> s_PendingAwake;
        static int s_PendingLevel = -1;
        static int s_Frame;

        internal static bool BuildingPrefab;
        internal static bool QuitRequested;

        /// <summary>Errors logged by Debug.LogError and exceptions thrown from messages.</summary>
        public static readonly List<string> Errors = new List<string>();
        /// <summary>When false, Debug.Log output is not written to standard error.</summary>
        public static bool LogEnabled = true;

        public static bool IsQuitRequested { get { return QuitRequested; } }
        public static int FrameCount { get { return s_Frame; } }
        public static IList<GameObject> Objects { get { return s_Objects.AsReadOnly(); } }

        /// <summary>Forgets the whole world: objects, scenes, preferences, time, input and GUI state.</summary>
        public static void Reset()
        {
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Scenes.Clear();
            s_PendingAwake = null;
            s_PendingLevel = -1;
            s_Frame = 0;
            QuitRequested = false;
            BuildingPrefab = false;
            Errors.Clear();
            Application.s_LoadedLevel = 0;
            Time.s_Time = 0;
            PlayerPrefs.DeleteAll();
            Input.Reset();
            GUI.ResetAll();
            Physics.Reset();
            LayerMask.Reset();
            Screen.fullScreen = true;
        }

        public static void SetScreen(int width, int height)
        {
            Screen.s_Width = width;
            Screen.s_Height = height;
        }

        public static void RegisterScene(string name, Action build)
        {
            s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        /// <summary>Builds a prefab: the objects made by build stay out of the scene until Instantiate copies them.</summary>
        public static GameObject CreatePrefab(Func<GameObject> build)
        {
            BuildingPrefab = true;
            try { return build(); }
            finally { BuildingPrefab = false; }
        }

        internal static string SceneName(int index)
        {
            return index >= 0 && index < s_Scenes.Count ? s_Scenes[index].Key : string.Empty;
        }

        internal static int SceneIndex(string name)
        {
            for (int i = 0; i < s_Scenes.Count; i++)
                if (s_Scenes[i].Key == name) return i;
            return -1;
        }

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= s_Scenes.Count)
                Debug.LogError("Level '" + index + "' couldn't be loaded because it has not been added to the build settings.");
            else
                s_PendingLevel = index;
        }

        /// <summary>Loads a scene at once: objects not kept are destroyed, the scene is built and woken.</summary>
        public static void LoadLevel(int index)
        {
            bool first = s_Frame == 0 && s_Objects.Count == 0;
            foreach (GameObject go in new List<GameObject>(s_Objects))
                if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroy) go.DestroyObject();
            Application.s_LoadedLevel = index;
            s_PendingAwake = new List<MonoBehaviour>();
            try { s_Scenes[index].Value(); }
            finally
            {
                List<MonoBehaviour> pending = s_PendingAwake;
                s_PendingAwake = null;
                foreach (MonoBehaviour mb in pending) Wake(mb);
            }
            if (!first)
                foreach (MonoBehaviour mb in new List<MonoBehaviour>(s_Behaviours))
                    Send(mb, "OnLevelWasLoaded", index);
        }

        internal static void Register(GameObject go)
        {
            if (!go.m_IsPrefab) s_Objects.Add(go);
        }

        internal static void Unregister(GameObject go) { s_Objects.Remove(go); }

        internal static void Added(MonoBehaviour mb)
        {
            if (mb.gameObject.m_IsPrefab) return;
            s_Behaviours.Add(mb);
            if (s_PendingAwake != null) s_PendingAwake.Add(mb);
            else Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Awoken || mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
            mb.m_Awoken = true;
            Send(mb, "Awake");
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            if (go.m_IsPrefab) return;
            foreach (Component c in new List<Component>(go.m_Components))
                if (c is MonoBehaviour mb)
                {
                    if (s_PendingAwake != null) s_PendingAwake.Add(mb);
                    else Wake(mb);
                }
            foreach (Transform child in new List<Transform>(go.transform.m_Children)) AwakeHierarchy(child.gameObject);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb && mb.m_Awoken)
            {
                if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnDisable");
                Send(mb, "OnDestroy");
            }
            Forget(c);
            c.gameObject.m_Components.Remove(c);
        }

        internal static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour b)
            {
                s_Behaviours.Remove(b);
                StopCoroutines(b);
            }
        }

        internal static IEnumerable<Component> LiveComponents(Type type)
        {
            foreach (GameObject go in new List<GameObject>(s_Objects))
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.m_Destroyed && mb.m_Awoken && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        /// <summary>Calls a message method (public or private) by name if the behaviour has one.</summary>
        public static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            Type type = mb.GetType();
            string key = type.FullName + ":" + message;
            MethodInfo method;
            if (!s_Methods.TryGetValue(key, out method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == message && m.GetParameters().Length == args.Length) { method = m; break; }
                s_Methods[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Sends a message to every live behaviour.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in new List<MonoBehaviour>(s_Behaviours))
                if (!mb.m_Destroyed && mb.m_Awoken) Send(mb, message, args);
        }

        /// <summary>Runs one frame: trigger enters, pending Starts, Updates, coroutines, OnGUI, then a pending level load.</summary>
        public static void Frame()
        {
            s_Frame++;
            // Time advances by the fixed deltaTime each frame, not by wall-clock time.
            Time.s_Time += Time.deltaTime;
            Physics.UpdateTriggers();

            List<MonoBehaviour> behaviours = new List<MonoBehaviour>(s_Behaviours);
            foreach (MonoBehaviour mb in behaviours)
                if (Runs(mb) && !mb.m_Started) { mb.m_Started = true; Send(mb, "Start"); }
            // Only Update is sent in the loop, while Unity also sends FixedUpdate and LateUpdate
            // each frame, so those methods never run in this stub.
            foreach (MonoBehaviour mb in behaviours)
                if (Runs(mb) && mb.m_Started) Send(mb, "Update");

            StepCoroutines();

            GUI.BeginFrame();
            foreach (MonoBehaviour mb in new List<MonoBehaviour>(s_Behaviours))
            {
                if (!Runs(mb) || !mb.m_Started) continue;
                GUI.BeginBehaviour();
                Send(mb, "OnGUI");
            }
            GUI.EndFrame();

            if (s_PendingLevel >= 0)
            {
                int level = s_PendingLevel;
                s_PendingLevel = -1;
                LoadLevel(level);
            }
            Input.EndFrame();
        }

        /// <summary>Sends OnApplicationQuit, then destroys every object as the engine does when it closes.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            foreach (GameObject go in new List<GameObject>(s_Objects))
                if (!go.m_Destroyed && go.transform.parent == null) go.DestroyObject();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine, m_LastFrame = s_Frame };
            Step(c);
            if (!c.m_Done) s_Coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines)
                if (c.m_Owner == (object)owner) c.m_Done = true;
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (more) c.m_Wait = c.m_Routine.Current;
            else c.m_Done = true;
        }

        static void StepCoroutines()
        {
            foreach (Coroutine c in new List<Coroutine>(s_Coroutines))
            {
                if (c.m_Done || c.m_Owner.m_Destroyed) { c.m_Done = true; continue; }
                if (c.m_LastFrame >= s_Frame) continue;
                if (c.m_Wait is WWW www && !www.isDone) continue;
                // Any other yielded value resumes the routine one frame later. In Unity, yield
                // instructions such as WaitForSeconds can hold it much longer.
                if (c.m_Wait is Coroutine inner && !inner.m_Done) continue;
                c.m_LastFrame = s_Frame;
                Step(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        /// <summary>Copies a GameObject hierarchy (references inside it pointed at the copy) or a texture.</summary>
        internal static Object Clone(Object original)
        {
            // Only textures and GameObjects are copied, and anything else gives null, while
            // Unity's Instantiate also clones a component together with its GameObject and returns
            // the copied component.
            if (original is Texture2D tex) return tex.Copy();
            GameObject source = original as GameObject;
            if (source == null) return null;

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> copies = new List<Component>();
            GameObject root = CopyHierarchy(source, null, map, copies);
            foreach (Component c in copies) Remap(c, map);
            AwakeHierarchy(root);
            return root;
        }

        static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> copies)
        {
            GameObject go = new GameObject(source.name + (parent == null ? "(Clone)" : string.Empty));
            go.layer = source.layer;
            go.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            Transform t = go.transform;
            t.SetParentRaw(parent);
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform) continue;
                Component copy = c.CloneComponent();
                copy.m_GameObject = go;
                if (copy is MonoBehaviour mb) { mb.m_Awoken = false; mb.m_Started = false; }
                go.m_Components.Add(copy);
                map[c] = copy;
                copies.Add(copy);
            }
            foreach (Transform child in source.transform.m_Children) CopyHierarchy(child.gameObject, t, map, copies);
            foreach (Component c in go.m_Components)
                if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
            return go;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    // Only plain Object fields and arrays of Objects are redirected to the copies,
                    // so a List of Objects keeps pointing into the original hierarchy, whereas
                    // Unity also remaps references held in serialized lists.
                    if (value is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
                    else if (value is Array arr && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        Array copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object me)) copy.SetValue(me, i);
                        f.SetValue(c, copy);
                    }
                }
            }
        }
    }
}
