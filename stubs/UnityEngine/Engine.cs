// A plain stand-in for Unity's engine: the frame loop the host drives, and the engine's services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
  public static class Engine
  {
    internal static List<GameObject> objects = new List<GameObject>();
    internal static List<Object> destroyQueue = new List<Object>();
    internal static bool building;
    static float fixedLag;
    static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

    internal static void Register(GameObject go) { objects.Add(go); }

    // Takes a hierarchy out of the scene: a template that never wakes nor updates, to be cloned by Instantiate.
    public static GameObject Prefab(GameObject root)
    {
      root.transform.parent = null;
      objects.Remove(root);
      root.isPrefab = true;
      return root;
    }

    internal static void Awake(GameObject root)
    {
      foreach (Transform t in root.transform.Hierarchy())
        foreach (MonoBehaviour behaviour in t.gameObject.GetComponents<MonoBehaviour>())
          Awake(behaviour);
    }

    internal static void Awake(MonoBehaviour behaviour)
    {
      if (behaviour.awoken)
        return;
      behaviour.awoken = true;
      Send(behaviour, "Awake", null);
    }

    internal static void Send(MonoBehaviour behaviour, string name, object arg)
    {
      Type type = behaviour.GetType();
      if (!messages.TryGetValue((type, name), out MethodInfo method))
      {
        for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
          method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
        messages[(type, name)] = method;
      }
      if (method == null)
        return;
      try
      {
        method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { arg });
      }
      catch (TargetInvocationException e)
      {
        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
      }
    }

    static IEnumerable<Component> Live()
    {
      return objects.ToArray().SelectMany(g => g.transform.Hierarchy()).Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components.ToArray());
    }

    static void Run(List<MonoBehaviour> behaviours, string message, Func<MonoBehaviour, bool> when = null)
    {
      foreach (MonoBehaviour b in behaviours)
        if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy && (when == null || when(b)))
          Send(b, message, message == "OnAnimatorIK" ? (object)0 : null);
    }

    public static void Frame(float dt)
    {
      LoadPendingScene();
      Time.Advance(dt);
      var components = Live().ToList();
      var behaviours = components.OfType<MonoBehaviour>().ToList();
      Run(behaviours, "Start", b => !b.started && (b.started = true));
      // Fixed steps of fixedDeltaTime of scaled time, as many as this frame's share: none while the time scale is 0.
      for (fixedLag += Time.deltaTime; Time.fixedDeltaTime > 0f && fixedLag >= Time.fixedDeltaTime; fixedLag -= Time.fixedDeltaTime)
      {
        // During these calls Time.deltaTime still gives the frame's scaled delta, while Unity
        // reports fixedDeltaTime inside FixedUpdate.
        Run(behaviours, "FixedUpdate");
        Physics.Simulate(Time.fixedDeltaTime);
      }
      foreach (Component c in components)
        if (!c.destroyed && c.gameObject.activeInHierarchy)
          c.OnFrame();
      Run(behaviours, "Update");
      Run(behaviours, "LateUpdate");
      // This runs after LateUpdate, and once only, with layer 0, for behaviours whose object has
      // an enabled Animator. Unity calls OnAnimatorIK during the animation update between Update
      // and LateUpdate, once for each layer with an IK pass.
      Run(behaviours, "OnAnimatorIK", b => b.GetComponent<Animator>() is Animator a && a.enabled);
      GUI.labels.Clear();
      GUI.textures.Clear();
      Run(behaviours, "OnGUI");
      ProcessDestroys();
      LoadPendingScene();
    }

    static void ProcessDestroys()
    {
      while (destroyQueue.Count > 0)
      {
        Object[] queue = destroyQueue.ToArray();
        destroyQueue.Clear();
        foreach (Object o in queue)
          DestroyNow(o);
      }
    }

    static void DestroyNow(Object o)
    {
      if (o.destroyed)
        return;
      if (o is GameObject go)
      {
        foreach (Transform t in go.transform.Hierarchy().ToArray())
          foreach (Component c in t.gameObject.components.ToArray())
            DestroyNow(c);
        foreach (Transform t in go.transform.Hierarchy().ToArray())
          t.gameObject.destroyed = true;
        if (go.transform.parent == null)
          objects.Remove(go);
        else
          go.transform.parent.children.Remove(go.transform);
        return;
      }
      if (o is MonoBehaviour b && b.awoken)
        Send(b, "OnDestroy", null);
      o.destroyed = true;
      if (o is Component component && !(o is Transform) && !component.gameObject.destroyed)
        component.gameObject.components.Remove(component);
    }

    static void LoadPendingScene()
    {
      int? index = SceneManager.pending;
      if (index == null)
        return;
      SceneManager.pending = null;
      foreach (GameObject go in objects.ToArray())
        if (!go.keepOnLoad)
          DestroyNow(go);
      ProcessDestroys();
      var kept = objects.ToList();
      objects.Clear();
      SceneManager.active = index.Value;
      building = true;
      try
      {
        SceneManager.scenes[index.Value]();
      }
      finally
      {
        building = false;
      }
      var built = objects.ToList();
      objects.AddRange(kept);
      foreach (GameObject go in built)
        Awake(go);
    }
  }

  public static class Time
  {
    public static float unscaledDeltaTime, time, unscaledTime, timeScale = 1, fixedDeltaTime = 0.02f;
    // Follows timeScale at once, so a script that resumes the game moves this very frame.
    public static float deltaTime { get { return unscaledDeltaTime * timeScale; } }

    internal static void Advance(float dt)
    {
      unscaledDeltaTime = dt;
      unscaledTime += dt;
      time += deltaTime;
    }
  }

  public static class Random
  {
    static System.Random random = new System.Random();
    public static void InitState(int seed) { random = new System.Random(seed); }
    public static int Range(int min, int max) { return min < max ? random.Next(min, max) : min; }
    public static float Range(float min, float max) { return min + (max - min) * value; }
    /// <summary>
    /// NextDouble stays below 1, so value never reaches 1 and the float Range never reaches max.
    /// Unity's Random.value and float Random.Range can return 1 and max.
    /// </summary>
    public static float value { get { return (float)random.NextDouble(); } }
  }

  public enum KeyCode
  {
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    UpArrow = 273, DownArrow, RightArrow, LeftArrow,
    RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    Mouse0 = 323, Mouse1, Mouse2,
  }

  public static class Input
  {
    static HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
    static Dictionary<string, float> axes = new Dictionary<string, float>();
    public static string inputString = "";

    // Set by the host before each frame: the keys and buttons held, the aim move and the letters typed.
    public static void Set(IEnumerable<KeyCode> keys, float aimX, float aimY, string typed)
    {
      var now = new HashSet<KeyCode>(keys);
      pressed = new HashSet<KeyCode>(now.Except(held));
      held = now;
      axes["AimX"] = aimX;
      axes["AimY"] = aimY;
      inputString = typed;
    }

    public static bool GetKey(KeyCode key) { return held.Contains(key); }
    public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
    public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
    public static bool GetMouseButtonDown(int button) { return pressed.Contains(KeyCode.Mouse0 + button); }
    /// <summary>
    /// Input.Set only ever fills AimX and AimY, so any other name gives 0 here. Unity throws for an
    /// axis that is not set up in its input settings.
    /// </summary>
    public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0; }
  }

  public enum LogType { Error, Assert, Warning, Log, Exception }

  public static class Application
  {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;
    public static bool isPlaying = true, isFocused = true;
    public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data");

    internal static void Log(object message, LogType type)
    {
      if (logMessageReceived != null)
        logMessageReceived(message + "", "", type);
      else
        Console.WriteLine(message);
    }
  }

  public static class Debug
  {
    public static void Log(object message) { Application.Log(message, LogType.Log); }
    public static void LogError(object message) { Application.Log(message, LogType.Error); }
    public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
  }

  public static class Screen
  {
    /// <summary>
    /// This is a fixed size that nothing here changes, while Unity reports the current window or
    /// screen size.
    /// </summary>
    public static int width = 1280, height = 720;
  }

  public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

  public class GUIStyle
  {
    public TextAnchor alignment;
  }

  public class GUISkin
  {
    public GUIStyle label = new GUIStyle();
  }

  public static class GUI
  {
    // The labels drawn this frame: the screen's text, for the host to read.
    public static List<string> labels = new List<string>();
    // The textures drawn this frame, likewise.
    public static List<Texture> textures = new List<Texture>();
    public static Color color = Color.white;
    public static GUISkin skin = new GUISkin();
    public static void Label(Rect position, string text) { labels.Add(text); }
    public static void DrawTexture(Rect position, Texture image) { textures.Add(image); }
  }

  public struct LayerMask
  {
    /// <summary>
    /// Layer names come from this fixed table, while Unity reads them from the project's settings.
    /// </summary>
    static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Static", "Dynamic", "Trigger", "Weapon", "Player", "EnemyMesh", "Gibs", "Barrel", "Viewmodel" };
    public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
    public static int GetMask(params string[] layerNames) { return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l); }
  }

  public class TextAsset : Object
  {
    public byte[] bytes;
  }

  public static class Resources
  {
    static Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

    // Loads from the Resources folder beside the game: a .bytes file as a TextAsset, a .prefab placeholder as
    // an empty GameObject template, any other file as a blank one-second AudioClip.
    public static T Load<T>(string path) where T : Object
    {
      if (loaded.TryGetValue((path, typeof(T)), out Object asset))
        return (T)asset;
      string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
      string dir = Path.GetDirectoryName(full);
      string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*") : new string[0];
      string name = Path.GetFileName(path);
      foreach (string file in files)
      {
        string ext = Path.GetExtension(file);
        if (typeof(T) == typeof(TextAsset) && ext == ".bytes")
          asset = new TextAsset { name = name, bytes = File.ReadAllBytes(file) };
        else if (typeof(T) == typeof(GameObject) && ext == ".prefab")
          asset = Engine.Prefab(new GameObject(name));
        else if (typeof(T) == typeof(AudioClip) && ext != ".bytes" && ext != ".prefab")
          asset = AudioClip.Create(name, 44100, 1, 44100, false);
      }
      loaded[(path, typeof(T))] = asset;
      return (T)asset;
    }
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class RequireComponent : Attribute
  {
    public Type m_Type0;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
  }

  public class ExecuteInEditMode : Attribute { }
  public class SerializeField : Attribute { }

  public class RangeAttribute : Attribute
  {
    /// <summary>
    /// The limits are dropped here, while Unity's attribute keeps them in its min and max fields.
    /// </summary>
    public RangeAttribute(float min, float max) { }
  }
}

namespace UnityEngine.SceneManagement
{
  public struct Scene
  {
    public int buildIndex;
  }

  public static class SceneManager
  {
    internal static Dictionary<int, Action> scenes = new Dictionary<int, Action>();
    internal static int? pending;
    internal static int active = -1;

    // The host registers each level as a builder that makes the scene's objects, with their fields set, in order.
    public static void Register(int buildIndex, Action build) { scenes[buildIndex] = build; }
    public static void LoadScene(int sceneBuildIndex) { pending = sceneBuildIndex; }
    public static Scene GetActiveScene() { return new Scene { buildIndex = active }; }
  }
}
