// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement,
// UnityEngine.EventSystems). Unity cannot run here, so this holds only what src/ and example/ call:
// objects and components, the frame loop (Engine), coroutines, queued scene loads, WWW over
// HttpClient and files, and a plain text AssetBundle format (one prefab name a line).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The frame loop that Unity runs; the host and tests call Frame.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static string pendingScene;
        internal static string activeScene = "";
        public static readonly StringBuilder Output = new StringBuilder();

        // Nothing left for a frame to do: no coroutine waits, no scene load is queued, no Start is due.
        public static bool Idle => coroutines.Count == 0 && pendingScene == null
            && !Live<MonoBehaviour>().Any(behaviour => !behaviour.started && behaviour.enabled);

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            if (pendingScene != null)
            {
                activeScene = pendingScene;
                pendingScene = null;
                foreach (GameObject go in objects.ToList())
                    if (go.transform.parent == null && !go.kept) go.Kill();
                SceneManager.Loaded(new Scene { name = activeScene });
            }
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
                if (!behaviour.started && behaviour.enabled && !behaviour.destroyed)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
                if (behaviour.started && behaviour.enabled && !behaviour.destroyed) Call(behaviour, "Update");
            foreach (Coroutine coroutine in coroutines.ToList())
                if (!coroutine.Step()) coroutines.Remove(coroutine);
        }

        // Everything back to an empty engine, as a fresh run of the player.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList()) go.Kill();
            coroutines.Clear();
            pendingScene = null;
            activeScene = "";
            PlayerPrefs.DeleteAll();
            Input.touches = new Touch[0];
            AndroidJavaClass.calls.Clear();
            Vuforia.VuforiaManager.Instance.Deinit();
            Output.Clear();
        }

        internal static void Print(string line)
        {
            Console.WriteLine(line);
            Output.AppendLine(line);
        }

        internal static List<T> Live<T>() =>
            objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().ToList();


        internal static void Call(Component component, string method)
        {
            MethodInfo info = component.GetType().GetMethod(method,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (info != null) Invoke(() => info.Invoke(component, null));
        }

        // A script's exception is printed and the frame goes on, as in Unity.
        internal static void Invoke(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Debug.LogError(cause.GetType().Name + ": " + cause.Message);
            }
        }
    }

    public class Object
    {
        private string _name;
        internal bool destroyed;
        public virtual string name { get { return _name; } set { _name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aGone = a is null || a.destroyed, bGone = b is null || b.destroyed;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>
        /// Destroys at once in this stub, unlike Unity, which defers destruction until after the
        /// current Update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject go) go.Kill();
            else if (o is Component component)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
        }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go) go.kept = true;
        }

        /// <summary>
        /// Accepts only a GameObject here, while Unity can also clone a component along with its
        /// GameObject.
        /// </summary>
        public static Object Instantiate(Object original) => ((GameObject)original).Clone(null);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) =>
            Engine.Live<Component>().FirstOrDefault(c => type.IsInstanceOfType(c));
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        private readonly bool live;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name) : this(name, true) { }

        // A prefab of an asset bundle is not live: no Awake, Start or Update, and Find does not see it.
        internal GameObject(string name, bool live)
        {
            this.name = name;
            this.live = live;
            if (live) Engine.objects.Add(this);
            transform = Attach(new Transform());
        }

        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject Find(string name) =>
            Engine.objects.FirstOrDefault(go => go.activeInHierarchy && go.name == name);

        public T AddComponent<T>() where T : Component, new() => Attach(new T());

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            if (live) Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>() =>
            (activeInHierarchy ? GetComponents<T>() : new T[0])
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();

        /// <summary>
        /// Only sets the flag in this stub, whereas Unity also calls OnEnable or OnDisable on the
        /// object's scripts.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        // The host's UnitySendMessage: every component that has the method runs it.
        public void SendMessage(string methodName, object value)
        {
            // A method that no component has does nothing here, while Unity's default
            // RequireReceiver option logs an error.
            foreach (Component component in components.ToList())
                foreach (MethodInfo info in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    int count = info.GetParameters().Length;
                    if (info.Name == methodName && count <= 1)
                    {
                        Engine.Invoke(() => info.Invoke(component, count == 0 ? null : new[] { value }));
                        break;
                    }
                }
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(parent is null ? name + "(Clone)" : name);
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localEulerAngles = transform.localEulerAngles;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => !(c is Transform)))
                copy.Attach(component.Copy());
            foreach (Transform child in transform.children.ToList()) child.gameObject.Clone(copy.transform);
            return copy;
        }

        internal void Kill()
        {
            destroyed = true;
            foreach (Transform child in transform.children.ToList()) child.gameObject.Kill();
            foreach (Component component in components) component.destroyed = true;
            transform.parent = null;
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        internal Component Copy()
        {
            Component copy = (Component)MemberwiseClone();
            if (copy is MonoBehaviour behaviour) behaviour.started = false;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            if (coroutine.Step()) Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo info = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)info.Invoke(this, new[] { value }));
        }
    }

    public sealed class Coroutine
    {
        private readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private object waiting;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // Runs to the next yield; false once it has ended. A WWW is waited for until it is done.
        internal bool Step()
        {
            if (owner.destroyed) return false;
            if (waiting is WWW www)
            {
                if (www.disposed) return false;
                if (!www.isDone) return true;
            }
            bool more = false;
            Engine.Invoke(() => more = routine.MoveNext());
            waiting = more ? routine.Current : null;
            return more;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return _parent; }
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }

        /// <summary>
        /// Built from the local angles alone, whereas Unity's rotation is in world space and
        /// includes the parents'.
        /// </summary>
        public Quaternion rotation => new Quaternion { eulerAngles = localEulerAngles };

        public Transform FindChild(string name) => children.FirstOrDefault(child => child.name == name);

        /// <summary>
        /// The angles are added whatever relativeTo is, unlike Unity, which composes the rotation
        /// in the given space.
        /// </summary>
        public void Rotate(Vector3 eulers, Space relativeTo) { localEulerAngles = localEulerAngles + eulers; }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly Task download;
        private long read, length;
        internal bool disposed;

        public string url { get; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("file:"))
            {
                try { bytes = File.ReadAllBytes("/" + url.Substring(5).TrimStart('/')); }
                catch (Exception e) { error = e.Message; }
            }
            else download = Download();
        }

        private async Task Download()
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        return;
                    }
                    length = response.Content.Headers.ContentLength ?? 0;
                    Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token);
                    MemoryStream memory = new MemoryStream();
                    byte[] buffer = new byte[8192];
                    int count;
                    while ((count = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                    {
                        memory.Write(buffer, 0, count);
                        read += count;
                    }
                    bytes = memory.ToArray();
                }
            }
            catch (Exception e) { error = e.Message; }
        }

        public bool isDone => download == null || download.IsCompleted;
        public float progress => isDone ? 1 : length > 0 ? (float)read / length : 0;
        public string text => Encoding.UTF8.GetString(bytes);
        public AssetBundle assetBundle => new AssetBundle(text);

        public void Dispose()
        {
            disposed = true;
            cancel.Cancel();
        }
    }

    // This stand-in's bundle format: UTF-8 text, one asset name a line, each a prefab with one
    // MeshRenderer whose material brings its own copy of the shader "Standard".
    public class AssetBundle
    {
        private readonly List<string> assets;

        internal AssetBundle(string text)
        {
            assets = text.Split('\n').Select(line => line.Trim()).Where(line => line != "").ToList();
        }

        public Object LoadAsset(string name) => assets.Contains(name) ? Prefab(name) : null;
        public Object[] LoadAllAssets() => assets.Select(Prefab).ToArray();
        /// <summary>
        /// The argument is ignored; Unity's Unload(true) also destroys the objects already loaded
        /// from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { assets.Clear(); }

        private static Object Prefab(string asset)
        {
            GameObject prefab = new GameObject(Path.GetFileNameWithoutExtension(asset), false);
            prefab.AddComponent<MeshRenderer>().material = new Material(new Shader("Standard"));
            return prefab;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[0];
        /// <summary>
        /// Returns the shared material, while Unity's material getter gives the renderer its own
        /// copy.
        /// </summary>
        public Material material { get { return materials[0]; } set { materials = new[] { value }; } }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture mainTexture => textures.TryGetValue("_MainTex", out Texture texture) ? texture : null;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();
        internal Shader(string name) { this.name = name; }

        public static Shader Find(string name)
        {
            // An unknown name creates a new shader here, whereas Unity's Shader.Find returns null.
            if (!loaded.TryGetValue(name, out Shader shader)) loaded[name] = shader = new Shader(name);
            return shader;
        }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Rect textureRect { get; private set; }
        /// <summary>
        /// Only the rect is kept; the texture and pivot that Unity stores are ignored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { textureRect = rect };
    }

    public class Canvas : Behaviour { }
    public class Rigidbody : Component { public bool freezeRotation; }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public override string ToString() => "(" + x.ToString("F1") + ", " + y.ToString("F1") + ", " + z.ToString("F1") + ")";
    }

    // Plain: holds the Euler angles it was made from.
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public override string ToString() => eulerAngles.ToString();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 deltaPosition;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum Space { World, Self }
    public enum RuntimePlatform { OSXEditor, WindowsEditor, LinuxEditor, Android }

    // A phone: no mouse; the host sets the touches of a frame, and a touch counts as a key.
    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static bool anyKey => touches.Length > 0;
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        /// <summary>
        /// Always false, unlike Unity, whose default simulateMouseWithTouches reports a touch as
        /// button 0.
        /// </summary>
        public static bool GetMouseButton(int button) => false;
        public static float GetAxis(string axisName) => 0;
    }

    public static class Time { public static float deltaTime; }
    public static class Mathf { public static float Sqrt(float f) => (float)Math.Sqrt(f); }
    public static class Screen { public static int width, height; }

    public static class Application
    {
        public static string persistentDataPath;
        public static RuntimePlatform platform;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in memory for the process only, whereas Unity saves them to disk across
        /// runs.
        /// </summary>
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static string GetString(string key) => values.TryGetValue(key, out object value) ? value as string ?? "" : "";
        public static int GetInt(string key) => values.TryGetValue(key, out object value) && value is int i ? i : 0;
        public static void SetString(string key, string value) { values[key] = value; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void DeleteAll() { values.Clear(); }
    }

    // Unity's cache of downloaded bundles; this stand-in keeps none.
    public static class Caching { public static bool CleanCache() => true; }
    /// <summary>
    /// Does nothing and returns nothing, while Unity's call unloads unreferenced assets and returns
    /// an AsyncOperation.
    /// </summary>
    public static class Resources { public static void UnloadUnusedAssets() { } }

    public static class Debug
    {
        public static void Log(object message) { Engine.Print(message?.ToString()); }
        public static void LogError(object message) { Engine.Print("Error: " + message); }
    }

    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class WaitForEndOfFrame { }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color;
        public Sprite sprite;
    }

    public class Text : Behaviour { public string text; }
    public class CanvasScaler : Behaviour { public Vector2 referenceResolution; }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
        internal static void Loaded(Scene scene) { sceneLoaded?.Invoke(scene, LoadSceneMode.Single); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public class PointerEventData { }
}
