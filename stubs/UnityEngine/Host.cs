// Stand-in for the Unity engine's player loop: the lifecycle messages (Awake, OnEnable, Start, FixedUpdate, Update,
// LateUpdate, OnDisable, OnDestroy, OnApplicationPause/Focus/Quit), coroutines, Invoke, Time, deferred Destroy,
// Instantiate's copy, and the scenes and prefabs that the start or a test registers in place of the ones the Unity
// editor would have built. Part of the plain .NET stand-in for Unity: nothing is drawn, no physics is simulated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine, driven by the start and the tests: scenes and prefabs registered by name,
    /// frames run one at a time, and the application messages the device would send.
    /// </summary>
    public static class Host
    {
        #region State

        /// <summary>Unscaled seconds each frame lasts.</summary>
        public static float FrameStep = 0.02f;

        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_routines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        private static readonly List<KeyValuePair<Object, float>> s_pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> s_prefabBuilders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        private static readonly Queue<KeyValuePair<string, AsyncOperation>> s_sceneLoads = new Queue<KeyValuePair<string, AsyncOperation>>();
        private static readonly Dictionary<string, List<GameObject>> s_sceneRoots = new Dictionary<string, List<GameObject>>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_messages = new Dictionary<(Type, string, int), MethodInfo>();
        private static int s_assetBuildDepth;

        internal static bool InFixedUpdate;

        internal static bool BuildingAssets { get { return s_assetBuildDepth > 0; } }

        #endregion

        #region Registration

        /// <summary>Registers what SceneManager.LoadSceneAsync(name) builds: the scene's objects, made by build.</summary>
        public static void RegisterScene(string name, Action build) { s_sceneBuilders[name] = build; }

        /// <summary>Registers what Resources.Load&lt;GameObject&gt;(path) returns: a prefab made by build.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            s_prefabBuilders[path] = build;
            s_prefabs.Remove(path);
        }

        /// <summary>
        /// A placeholder screen scene, as the editor would have made it: a root "ScreenObjects" holding one object
        /// with the given components (the view first).
        /// </summary>
        public static void RegisterScreenScene(string name, params Type[] components)
        {
            RegisterScene(name, () =>
            {
                var root = new GameObject("ScreenObjects");
                new GameObject(name, components).transform.SetParent(root.transform, false);
            });
        }

        #endregion

        #region Frames

        /// <summary>Runs one frame of the player loop.</summary>
        public static void RunFrame()
        {
            Time.BeginFrame(FrameStep);
            ProcessSceneLoad();
            RunStarts();
            while (Time.NextFixedStep())
            {
                InFixedUpdate = true;
                Broadcast("FixedUpdate");
                InFixedUpdate = false;
                ResumeRoutines(RoutinePhase.Fixed);
            }
            Broadcast("Update");
            ProcessInvokes();
            ResumeRoutines(RoutinePhase.Update);
            Broadcast("LateUpdate");
            ResumeRoutines(RoutinePhase.EndOfFrame);
            ProcessDestroys();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
                RunFrame();
        }

        /// <summary>Runs frames for that many unscaled seconds.</summary>
        public static void RunSeconds(float seconds) { RunFrames(Mathf.CeilToInt(seconds / FrameStep)); }

        /// <summary>Runs frames until the condition holds; false if it still does not after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                RunFrame();
            }
            return condition();
        }

        /// <summary>The device sends the application to the background (true) or brings it back (false).</summary>
        public static void SendApplicationPause(bool paused) { SendToAll("OnApplicationPause", paused); }

        /// <summary>The application loses (false) or gets back (true) the device's focus.</summary>
        public static void SendApplicationFocus(bool focused) { SendToAll("OnApplicationFocus", focused); }

        /// <summary>The application quits: OnApplicationQuit is sent and PlayerPrefs are written.</summary>
        public static void Quit()
        {
            SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>Destroys every object and forgets every registration, time and loaded preference: a new player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_gameObjects.ToArray().Where(g => g.transform.parent == null))
                DestroyNow(go);
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_routines.Clear();
            s_invokes.Clear();
            s_pendingDestroys.Clear();
            s_sceneBuilders.Clear();
            s_prefabBuilders.Clear();
            s_prefabs.Clear();
            s_sceneLoads.Clear();
            s_sceneRoots.Clear();
            s_assetBuildDepth = 0;
            Time.Reset();
            PlayerPrefs.Unload();
            AudioListener.pause = false;
        }

        #endregion

        #region Lifecycle

        internal static IEnumerable<GameObject> LiveGameObjects() { return s_gameObjects.Where(g => !g._destroyed).ToArray(); }

        internal static void RegisterGameObject(GameObject go)
        {
            s_gameObjects.Add(go);
            go._wasActiveInHierarchy = go.LiveInScene;
        }

        internal static void OnComponentAdded(Component component)
        {
            var mb = component as MonoBehaviour;
            if (mb == null)
                return;
            s_behaviours.Add(mb);
            if (mb.gameObject._wasActiveInHierarchy)
                Activate(mb);
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake");
            }
            if (mb._enabled && !mb._enabledNotified && !mb._destroyed && mb.gameObject._wasActiveInHierarchy)
            {
                mb._enabledNotified = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (!mb._enabledNotified)
                return;
            mb._enabledNotified = false;
            Send(mb, "OnDisable");
        }

        internal static void RefreshActiveState(GameObject go)
        {
            bool now = go.LiveInScene;
            if (now != go._wasActiveInHierarchy)
            {
                go._wasActiveInHierarchy = now;
                foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
                {
                    if (now)
                        Activate(mb);
                    else
                    {
                        Deactivate(mb);
                        StopCoroutines(mb, c => true);
                    }
                }
            }
            foreach (Transform child in go.transform.Children.ToArray())
                RefreshActiveState(child.gameObject);
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            var mb = behaviour as MonoBehaviour;
            if (mb == null || !mb.gameObject._wasActiveInHierarchy)
                return;
            if (mb._enabled)
                Activate(mb);
            else
                Deactivate(mb);
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb._started || !mb._enabledNotified || mb._destroyed)
                    continue;
                mb._started = true;
                object result = Send(mb, "Start");
                if (result is IEnumerator routine)
                    StartCoroutine(mb, routine);
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb._started && mb._enabledNotified && !mb._destroyed)
                    Send(mb, message);
            }
        }

        private static void SendToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb._awoken && !mb._destroyed)
                    Send(mb, message, args);
            }
        }

        /// <summary>Finds the method a message calls: declared on the class or a base class, public or not.</summary>
        internal static MethodInfo FindMessage(Type type, string message, int parameterCount)
        {
            var key = (type, message, parameterCount);
            MethodInfo method;
            if (s_messages.TryGetValue(key, out method))
                return method;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == parameterCount && !m.IsGenericMethod);
            }
            s_messages[key] = method;
            return method;
        }

        private static object Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo method = FindMessage(mb.GetType(), message, args.Length);
            if (method == null)
                return null;
            try
            {
                return method.Invoke(mb, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void ProcessDestroys()
        {
            foreach (var pending in s_pendingDestroys.ToArray())
            {
                if (pending.Value > Time.time)
                    continue;
                s_pendingDestroys.Remove(pending);
                if (!Object.IsNull(pending.Key))
                    DestroyNow(pending.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
            {
                if (go.transform.parent != null)
                    go.transform.parent.Children.Remove(go.transform);
                DestroyHierarchy(go);
                return;
            }
            var component = obj as Component;
            if (component == null)
            {
                obj._destroyed = true;
                return;
            }
            if (component is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            DestroyComponent(component);
            component.gameObject._components.Remove(component);
        }

        private static void DestroyHierarchy(GameObject go)
        {
            if (go._destroyed)
                return;
            foreach (Component component in go._components.ToArray())
                DestroyComponent(component);
            foreach (Transform child in go.transform.Children.ToArray())
                DestroyHierarchy(child.gameObject);
            go._destroyed = true;
            s_gameObjects.Remove(go);
        }

        private static void DestroyComponent(Component component)
        {
            var mb = component as MonoBehaviour;
            if (mb != null && !mb._destroyed)
            {
                Deactivate(mb);
                if (mb._awoken)
                    Send(mb, "OnDestroy");
                StopCoroutines(mb, c => true);
                CancelInvokes(mb, null);
                s_behaviours.Remove(mb);
            }
            component._destroyed = true;
        }

        #endregion

        #region Invoke

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            s_invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.time + delay });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        private static void ProcessInvokes()
        {
            foreach (InvokeEntry entry in s_invokes.ToArray())
            {
                if (entry.Due > Time.time || !s_invokes.Remove(entry))
                    continue;
                if (Object.IsNull(entry.Owner))
                    continue;
                if (FindMessage(entry.Owner.GetType(), entry.Method, 0) == null)
                    Debug.LogError("Trying to Invoke method: " + entry.Owner.GetType().Name + "." + entry.Method + " couldn't be called.");
                else
                    Send(entry.Owner, entry.Method);
            }
        }

        #endregion

        #region Coroutines

        private enum RoutinePhase { Fixed, Update, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            var coroutine = new Coroutine(owner, routine);
            if (!owner.gameObject._wasActiveInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                coroutine.Done = true;
                return coroutine;
            }
            s_routines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in s_routines.Where(c => c.Owner == (object)owner && which(c)).ToArray())
            {
                c.Done = true;
                s_routines.Remove(c);
            }
        }

        private static void Step(Coroutine c)
        {
            while (!c.Done)
            {
                IEnumerator top = c.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    c.Stack.Clear();
                }
                if (!moved)
                {
                    if (c.Stack.Count > 0)
                        c.Stack.Pop();
                    if (c.Stack.Count == 0)
                    {
                        c.Done = true;
                        s_routines.Remove(c);
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.Stack.Push(nested);
                    continue;
                }
                c.Wait = current;
                c.YieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait)
                    c.ResumeAt = Time.time + wait.Seconds;
                else if (current is WaitForSecondsRealtime realtimeWait)
                    c.ResumeAt = Time.realtimeSinceStartup + realtimeWait.waitTime;
                return;
            }
        }

        private static bool CanResume(Coroutine c, RoutinePhase phase)
        {
            object wait = c.Wait;
            if (wait is WaitForEndOfFrame)
                return phase == RoutinePhase.EndOfFrame;
            if (wait is WaitForFixedUpdate)
                return phase == RoutinePhase.Fixed;
            if (phase != RoutinePhase.Update)
                return false;
            if (wait is WaitForSeconds)
                return Time.time >= c.ResumeAt;
            if (wait is WaitForSecondsRealtime)
                return Time.realtimeSinceStartup >= c.ResumeAt;
            if (wait is Coroutine other)
                return other.Done;
            if (wait is AsyncOperation operation)
                return operation.isDone;
            if (wait is CustomYieldInstruction custom)
                return !custom.keepWaiting;
            return Time.frameCount > c.YieldFrame;
        }

        private static void ResumeRoutines(RoutinePhase phase)
        {
            foreach (Coroutine c in s_routines.ToArray())
            {
                if (c.Done || !s_routines.Contains(c))
                    continue;
                if (Object.IsNull(c.Owner) || !c.Owner.gameObject._wasActiveInHierarchy)
                {
                    c.Done = true;
                    s_routines.Remove(c);
                    continue;
                }
                if (CanResume(c, phase))
                    Step(c);
            }
        }

        #endregion

        #region Scenes and prefabs

        internal static AsyncOperation LoadScene(string name)
        {
            if (!s_sceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var operation = new AsyncOperation();
            s_sceneLoads.Enqueue(new KeyValuePair<string, AsyncOperation>(name, operation));
            return operation;
        }

        /// <summary>Builds the next scene asked for: one a frame, its objects awake and started before it reports done.</summary>
        private static void ProcessSceneLoad()
        {
            if (s_sceneLoads.Count == 0)
                return;
            var load = s_sceneLoads.Dequeue();
            // a prefab that the scene's building loads (a reference the scene holds) stays an asset, out of the scene
            List<GameObject> built = BuildAssets(() => { s_sceneBuilders[load.Key](); return null; })
                .Where(g => !s_prefabs.ContainsValue(g.transform.root.gameObject)).ToList();
            var roots = built.Where(g => g.transform.parent == null).ToList();
            s_sceneRoots[load.Key] = roots;
            foreach (GameObject go in built)
                go._isAsset = false;
            foreach (GameObject root in roots)
                RefreshActiveState(root);
            RunStarts();
            load.Value.Complete();
        }

        internal static GameObject[] SceneRoots(string name)
        {
            List<GameObject> roots;
            return s_sceneRoots.TryGetValue(name, out roots) ? roots.Where(r => !r._destroyed && r.transform.parent == null).ToArray() : new GameObject[0];
        }

        internal static bool UnloadScene(string name)
        {
            List<GameObject> roots;
            if (!s_sceneRoots.TryGetValue(name, out roots))
                return false;
            s_sceneRoots.Remove(name);
            foreach (GameObject root in roots.Where(r => !r._destroyed && r.transform.parent == null))
                DestroyNow(root);
            return true;
        }

        internal static GameObject LoadPrefab(string path)
        {
            GameObject prefab;
            if (s_prefabs.TryGetValue(path, out prefab) && prefab != null)
                return prefab;
            Func<GameObject> build;
            if (!s_prefabBuilders.TryGetValue(path, out build))
            {
                Debug.LogError("The prefab 'Resources/" + path + "' is not in the build.");
                return null;
            }
            GameObject root = null;
            BuildAssets(() => root = build());
            s_prefabs[path] = root;
            return root;
        }

        /// <summary>Runs build with the new objects kept out of the scene, then wires their serialized references.</summary>
        private static List<GameObject> BuildAssets(Func<GameObject> build)
        {
            int first = s_gameObjects.Count;
            s_assetBuildDepth++;
            try
            {
                build();
                List<GameObject> built = s_gameObjects.Skip(first).ToList();
                foreach (Component component in built.SelectMany(g => g._components).ToArray())
                    Serialization.FillReferences(component);
                return s_gameObjects.Skip(first).ToList();
            }
            finally
            {
                s_assetBuildDepth--;
            }
        }

        internal static Object CloneHierarchy(GameObject original, Transform parent, bool worldPositionStays, Dictionary<Object, Object> map)
        {
            GameObject copy;
            s_assetBuildDepth++;
            try
            {
                copy = Serialization.CopyHierarchy(original, map);
            }
            finally
            {
                s_assetBuildDepth--;
            }
            copy.name = original.name + "(Clone)";
            foreach (GameObject go in map.Values.OfType<GameObject>())
                go._isAsset = false;
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
                if (worldPositionStays)
                {
                    copy.transform.position = original.transform.position;
                    copy.transform.rotation = original.transform.rotation;
                }
            }
            else
            {
                copy.transform.position = original.transform.position;
                copy.transform.rotation = original.transform.rotation;
            }
            RefreshActiveState(copy);
            return copy;
        }

        #endregion
    }

    #region Coroutines and yield instructions

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal int YieldFrame;
        internal float ResumeAt;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            Owner = owner;
            Stack.Push(root);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _start = Time.realtimeSinceStartup;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting { get { return Time.realtimeSinceStartup < _start + waitTime; } }
    }

    #endregion

    /// <summary>Game time, advanced by the host's frames and scaled by timeScale.</summary>
    public static class Time
    {
        private static float s_deltaTime, s_unscaledDeltaTime, s_time, s_unscaledTime, s_fixedTime;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;

        public static float deltaTime { get { return Host.InFixedUpdate ? fixedDeltaTime : s_deltaTime; } }

        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }

        public static float time { get { return Host.InFixedUpdate ? s_fixedTime : s_time; } }

        public static float unscaledTime { get { return s_unscaledTime; } }

        public static float realtimeSinceStartup { get { return s_unscaledTime; } }

        public static int frameCount { get; private set; }

        internal static void BeginFrame(float step)
        {
            frameCount++;
            s_unscaledDeltaTime = step;
            s_deltaTime = step * timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += step;
            if (s_time - s_fixedTime > maximumDeltaTime)
                s_fixedTime = s_time - maximumDeltaTime;
        }

        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || s_fixedTime + fixedDeltaTime > s_time + 1e-5f)
                return false;
            s_fixedTime += fixedDeltaTime;
            return true;
        }

        internal static void Reset()
        {
            s_deltaTime = s_unscaledDeltaTime = s_time = s_unscaledTime = s_fixedTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
