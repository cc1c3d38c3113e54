// Stand-in for the Unity engine's platform services: Debug (one line a message on standard output), Application
// (a desktop platform; persistentDataPath under the user's home as Unity's Linux player has it, or the folder
// UNITY_PERSISTENT_DATA_PATH names), PlayerPrefs (a file there), Resources (the data files shipped in the game's
// Resources folders, the prefabs the host registered, blank placeholders for art), scenes, input, asset bundles
// served from a local folder, web requests, and the Android/iOS bridges, which compile but are not reached here.
// Part of the plain .NET stand-in for Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    #region Log

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        private static void Write(LogType type, string message, string stackTrace = "")
        {
            Console.Out.WriteLine("[" + type + "] " + message.Replace("\r", "").Replace("\n", " | "));
            Console.Out.Flush();
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) { Write(LogType.Log, message + ""); }

        public static void LogWarning(object message) { Write(LogType.Warning, message + ""); }

        public static void LogError(object message) { Write(LogType.Error, message + ""); }

        public static void LogException(Exception exception)
        {
            string stackTrace = exception.StackTrace ?? "";
            string firstFrame = stackTrace.Split('\n')[0].Trim();
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message + (firstFrame.Length > 0 ? " (" + firstFrame + ")" : ""), stackTrace);
        }
    }

    #endregion

    #region Application

    public enum RuntimePlatform { OSXEditor = 0, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum ThreadPriority { Low = 0, Normal = 2 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static string version { get { return "1.0"; } }

        public static string companyName { get { return "DefaultCompany"; } }

        public static string productName { get { return "Drift Racing"; } }

        public static string identifier { get { return "com." + companyName + ".DriftRacing"; } }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                    if (string.IsNullOrEmpty(config))
                        config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                    path = Path.Combine(config, "unity3d", companyName, productName);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>There is no browser or mail client here: the address is written to the log.</summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }

    public static class Screen
    {
        public static int width { get { return 1280; } }

        public static int height { get { return 720; } }
    }

    public enum KeyCode { None = 0, Space = 32 }

    /// <summary>No keyboard, mouse or touch screen here: nothing is ever pressed.</summary>
    public static class Input
    {
        public static bool GetKey(KeyCode key) { return false; }
    }

    #endregion

    #region PlayerPrefs

    /// <summary>Preferences kept in the file "prefs" under persistentDataPath, written by Save and on quit.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> s_values;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs"); } }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return s_values;
            }
        }

        internal static void Unload() { s_values = null; }

        private static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); }

        public static void SetString(string key, string value) { Set(key, value); }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            JsonElement value;
            return Values.TryGetValue(key, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : defaultValue;
        }

        public static void Save()
        {
            if (s_values != null)
                File.WriteAllText(FilePath, JsonSerializer.Serialize(s_values));
        }
    }

    #endregion

    #region Assets

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text); }

        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }
    }

    /// <summary>A sound: no file is decoded here, so a clip is a blank placeholder that lasts no time.</summary>
    public class AudioClip : Object
    {
        public float length { get { return 0f; } }
    }

    public class Font : Object { }

    public abstract class Texture : Object
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; } = new Texture2D(1, 1);

        public Rect rect { get { return new Rect(0, 0, texture.width, texture.height); } }

        public float pixelsPerUnit { get; set; } = 100f;

        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }
    }

    public static class Resources
    {
        private static readonly Type[] s_art = { typeof(AudioClip), typeof(Sprite), typeof(Texture), typeof(Texture2D), typeof(Material), typeof(Font), typeof(Mesh) };

        internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object) && !HasFile(path))
                return Host.LoadPrefab(path);
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
                return LoadText(Folder, path);
            if (s_art.Contains(systemTypeInstance))
                return Placeholder(systemTypeInstance, path);
            var prefab = Host.LoadPrefab(path);
            return prefab != null ? prefab.GetComponent(systemTypeInstance) : null;
        }

        private static bool HasFile(string path) { return FindFile(Folder, path) != null; }

        internal static string FindFile(string folder, string path)
        {
            string directory = Path.Combine(folder, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(directory))
                return null;
            return Directory.GetFiles(directory).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
        }

        internal static TextAsset LoadText(string folder, string path)
        {
            string file = FindFile(folder, path);
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }

        /// <summary>Art is not shipped here: a blank object of the asked type stands for it.</summary>
        internal static Object Placeholder(Type type, string path)
        {
            var asset = (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
            asset.name = Path.GetFileName(path);
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        public float progress { get; private set; }

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }

    #endregion

    #region Asset bundles

    public struct Hash128
    {
        private readonly string _value;

        public Hash128(string value) { _value = value; }

        public override string ToString() { return _value ?? ""; }
    }

    /// <summary>A bundle is a local folder here: its assets are the files in it.</summary>
    public class AssetBundle : Object
    {
        internal string Folder;

        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        public Object LoadAsset(string name, Type type)
        {
            if (Resources.FindFile(Folder, name) == null)
                return null;
            return type == typeof(TextAsset) || type == typeof(Object) ? Resources.LoadText(Folder, name) : Resources.Placeholder(type, name);
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            Object asset = LoadAsset(name, typeof(T));
            return new AssetBundleRequest(asset, asset == null ? new Object[0] : new[] { asset });
        }

        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            T asset = LoadAsset<T>(name);
            return asset == null ? new T[0] : new[] { asset };
        }

        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object { return LoadAssetAsync<T>(name); }

        public void Unload(bool unloadAllLoadedObjects) { Folder = null; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset, Object[] all)
        {
            this.asset = asset;
            allAssets = all;
            Complete();
        }

        public Object asset { get; private set; }

        public Object[] allAssets { get; private set; }
    }

    public static class Caching
    {
        internal static readonly HashSet<string> Cached = new HashSet<string>();

        public static bool IsVersionCached(string url, Hash128 hash) { return Cached.Contains(url + "#" + hash); }
    }

    /// <summary>Downloads of asset bundles, from file:// addresses of local folders.</summary>
    public class WWW : IDisposable
    {
        private WWW() { }

        public bool isDone { get; private set; }

        public float progress { get { return isDone ? 1f : 0f; } }

        public string error { get; private set; }

        public AssetBundle assetBundle { get; private set; }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
        {
            var www = new WWW { isDone = true };
            string folder = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            if (Directory.Exists(folder))
            {
                www.assetBundle = new AssetBundle { Folder = folder, name = Path.GetFileName(folder) };
                Caching.Cached.Add(url + "#" + hash);
            }
            else
                www.error = "Cannot connect to destination host " + url;
            return www;
        }

        public void Dispose() { }
    }

    #endregion

    #region Android and iOS bridges

    public delegate void AndroidJavaRunnable();

    /// <summary>Java objects exist only on Android: never reached on this platform.</summary>
    public class AndroidJavaObject : IDisposable
    {
        protected AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) { throw new PlatformNotSupportedException(methodName); }

        public void CallStatic(string methodName, params object[] args) { throw new PlatformNotSupportedException(methodName); }

        public T CallStatic<T>(string methodName, params object[] args) { throw new PlatformNotSupportedException(methodName); }

        public T GetStatic<T>(string fieldName) { throw new PlatformNotSupportedException(fieldName); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw new PlatformNotSupportedException("AndroidJavaClass " + className); }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { }
    }

    #endregion
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        /// <summary>Builds the scene the host registered under that name, in a coming frame; null, with an error, if none.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return Host.LoadScene(sceneName);
        }

        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName) { return Host.UnloadScene(sceneName); }

        public static Scene GetSceneByName(string name) { return new Scene(name); }
    }

    /// <summary>A loaded scene, by its name: its root objects are the ones its building made that still stand as roots.</summary>
    public struct Scene
    {
        private readonly string _name;

        internal Scene(string name) { _name = name; }

        public GameObject[] GetRootGameObjects() { return Host.SceneRoots(_name); }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>A web request over .NET's HTTP client; it completes in the background while frames run.</summary>
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private Task _task;

        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private UnityWebRequest(string url) { this.url = url; }

        public string url { get; private set; }

        public Result result { get; private set; }

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public bool isDone { get { return _task != null && _task.IsCompleted; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _task = Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await s_client.GetAsync(url))
                    {
                        responseCode = (long)response.StatusCode;
                        downloadHandler.Text = await response.Content.ReadAsStringAsync();
                        result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                        if (!response.IsSuccessStatusCode)
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.GetBaseException().Message;
                }
            });
            return new UnityWebRequestAsyncOperation(this);
        }

        public void Dispose() { }
    }

    public class DownloadHandler
    {
        internal string Text = "";

        public string text { get { return Text; } }
    }

    public class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; private set; }

        public override bool keepWaiting { get { return !webRequest.isDone; } }
    }
}

namespace AOT
{
    /// <summary>Marks a static method that native code calls back (iOS): no effect here.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
