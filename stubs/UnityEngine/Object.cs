// A plain stand-in for Unity's engine: objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public class Object
  {
    internal bool destroyed;
    public string name { get; set; }

    public static bool operator ==(Object a, Object b)
    {
      bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
      return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public override bool Equals(object o) { return ReferenceEquals(this, o) || o == null && destroyed; }
    public override int GetHashCode() { return base.GetHashCode(); }
    /// <summary>
    /// The type is given by its bare name, as "Cube (GameObject)", whereas Unity writes the full
    /// name, as "Cube (UnityEngine.GameObject)".
    /// </summary>
    public override string ToString() { return name + " (" + GetType().Name + ")"; }

    /// <summary>
    /// The delay t is ignored here, and the object only joins the engine's queue, whereas Unity
    /// waits t seconds before destroying it.
    /// </summary>
    public static void Destroy(Object obj, float t = 0)
    {
      if (obj != null && !Engine.destroyQueue.Contains(obj))
        Engine.destroyQueue.Add(obj);
    }

    public static void DontDestroyOnLoad(Object obj)
    {
      GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
      if (go != null)
        go.transform.root.gameObject.keepOnLoad = true;
    }

    public static T Instantiate<T>(T original) where T : Object
    {
      if (original is GameObject go)
        return (T)(Object)Clone(go, null);
      if (original is Component c)
        return (T)(Object)Clone(c.gameObject, null).components[c.gameObject.components.IndexOf(c)];
      var copy = (T)original.MemberwiseClone();
      foreach (FieldInfo f in Fields(copy.GetType()))
        f.SetValue(copy, Remap(f.GetValue(copy), new Dictionary<Object, Object>()));
      return copy;
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
      GameObject go = original as GameObject ?? ((Component)(Object)original).gameObject;
      GameObject clone = Clone(go, t => { t.position = position; t.rotation = rotation; });
      return original is GameObject ? (T)(Object)clone : (T)(Object)clone.components[go.components.IndexOf((Component)(Object)original)];
    }

    public static T FindObjectOfType<T>() where T : class { return FindObjectsOfType<T>().FirstOrDefault(); }

    public static T[] FindObjectsOfType<T>() where T : class
    {
      return Engine.objects.ToArray().SelectMany(g => g.transform.Hierarchy()).Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.components).Where(c => !c.destroyed).OfType<T>().ToArray();
    }

    internal static IEnumerable<FieldInfo> Fields(Type type)
    {
      for (; type != null && type != typeof(Object); type = type.BaseType)
        foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          yield return f;
    }

    // Copies a hierarchy: fields as Unity serializes them (engine components keep all their state), arrays, lists and
    // dictionaries as copies, with references into the hierarchy pointed at the copies. The clone wakes once it stands
    // where it was asked to.
    static GameObject Clone(GameObject original, Action<Transform> place)
    {
      var map = new Dictionary<Object, Object>();
      var pairs = new List<(Component from, Component to)>();
      GameObject root = CloneObject(original, null, map, pairs);
      place?.Invoke(root.transform);
      foreach (var (from, to) in pairs)
      {
        foreach (FieldInfo f in Fields(from.GetType()))
        {
          bool engine = f.DeclaringType.Assembly == typeof(Object).Assembly;
          if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.DeclaringType == typeof(MonoBehaviour) || f.Name == "<gameObject>k__BackingField")
            continue;
          if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
            continue;
          f.SetValue(to, Remap(f.GetValue(from), map));
        }
      }
      if (!Engine.building)
        Engine.Awake(root);
      return root;
    }

    static GameObject CloneObject(GameObject original, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
    {
      var go = new GameObject(original.name + (parent == null ? "(Clone)" : ""), false);
      go.tag = original.tag;
      go.layer = original.layer;
      go.activeSelf = original.activeSelf;
      map[original] = go;
      map[original.transform] = go.transform;
      go.transform.parentInternal = parent;
      parent?.children.Add(go.transform);
      go.transform.localPosition = original.transform.localPosition;
      go.transform.localRotation = original.transform.localRotation;
      go.transform.localScale = original.transform.localScale;
      foreach (Component c in original.components.Skip(1))
      {
        var copy = (Component)Activator.CreateInstance(c.GetType(), true);
        copy.gameObject = go;
        go.components.Add(copy);
        map[c] = copy;
        pairs.Add((c, copy));
      }
      foreach (Transform child in original.transform.children.ToArray())
        CloneObject(child.gameObject, go.transform, map, pairs);
      if (parent == null)
        Engine.Register(go);
      return go;
    }

    static object Remap(object value, Dictionary<Object, Object> map)
    {
      if (value is Object o)
        return map.TryGetValue(o, out Object copy) ? copy : o;
      if (value is Array array)
      {
        var copy = (Array)array.Clone();
        for (int i = 0; i < copy.Length; i++)
          copy.SetValue(Remap(copy.GetValue(i), map), i);
        return copy;
      }
      if (value is IDictionary dictionary)
      {
        var copy = (IDictionary)Activator.CreateInstance(value.GetType());
        foreach (DictionaryEntry entry in dictionary)
          copy[entry.Key] = Remap(entry.Value, map);
        return copy;
      }
      if (value is IList list && value.GetType().IsGenericType)
      {
        var copy = (IList)Activator.CreateInstance(value.GetType());
        foreach (object item in list)
          copy.Add(Remap(item, map));
        return copy;
      }
      return value;
    }
  }

  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }
    public Transform transform { get { return gameObject.transform; } }
    /// <summary>
    /// tag and name have no setters here, whereas Unity lets a component set both, which changes
    /// them on its GameObject.
    /// </summary>
    public string tag { get { return gameObject.tag; } }
    public new string name { get { return gameObject.name; } }
    public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    internal virtual void OnFrame() { }
  }

  public class Behaviour : Component
  {
    bool isEnabled = true;
    /// <summary>
    /// This only stores the flag, whereas Unity also calls OnEnable or OnDisable when a behaviour's
    /// enabled state changes.
    /// </summary>
    public virtual bool enabled { get { return isEnabled; } set { isEnabled = value; } }
  }

  public class MonoBehaviour : Behaviour
  {
    internal bool awoken, started;
  }

  public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

  public sealed class GameObject : Object
  {
    internal List<Component> components = new List<Component>();
    internal bool keepOnLoad, isPrefab;
    public string tag = "Untagged";
    public int layer;
    public bool activeSelf { get; internal set; } = true;

    public GameObject(string name) : this(name, true) { }

    internal GameObject(string name, bool register)
    {
      this.name = name;
      components.Add(new Transform { gameObject = this });
      if (register)
        Engine.Register(this);
    }

    public Transform transform { get { return (Transform)components[0]; } }
    public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
    /// <summary>
    /// This only stores the flag, whereas Unity also sends OnEnable or OnDisable to the components
    /// of the object and its children whose active state changes.
    /// </summary>
    public void SetActive(bool value) { activeSelf = value; }

    public T GetComponent<T>() { return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault(); }
    public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
    public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

    /// <summary>
    /// This stub also searches inactive objects, whereas Unity's overload without includeInactive
    /// skips components on inactive GameObjects.
    /// </summary>
    public T GetComponentInChildren<T>()
    {
      T found = GetComponent<T>();
      foreach (Transform child in transform.children)
        if (found == null)
          found = child.gameObject.GetComponentInChildren<T>();
      return found;
    }

    public T GetComponentInParent<T>()
    {
      for (Transform t = transform; t != null; t = t.parent)
        if (t.GetComponent<T>() is T found)
          return found;
      return default;
    }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

    public Component AddComponent(Type type)
    {
      foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
        if (GetComponent(require.m_Type0) == null)
          AddComponent(require.m_Type0);
      var component = (Component)Activator.CreateInstance(type, true);
      component.gameObject = this;
      components.Add(component);
      if (component is MonoBehaviour behaviour && !transform.root.gameObject.isPrefab && !Engine.building)
        Engine.Awake(behaviour);
      return component;
    }

    /// <summary>
    /// The options argument is ignored, so nothing reports a message that no component receives,
    /// unlike Unity with RequireReceiver, which logs an error.
    /// </summary>
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
      foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
        Engine.Send(behaviour, methodName, value);
    }

    /// <summary>
    /// This stub matches the whole name only, whereas Unity treats a name holding '/' as a path
    /// down the hierarchy.
    /// </summary>
    public static GameObject Find(string name)
    {
      return Engine.objects.SelectMany(g => g.transform.Hierarchy()).Select(t => t.gameObject).FirstOrDefault(g => g.name == name && g.activeInHierarchy && !g.destroyed);
    }

    public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }

    /// <summary>
    /// A tag that is not defined gives an empty array in this stub, whereas Unity throws.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string tag)
    {
      return Engine.objects.SelectMany(g => g.transform.Hierarchy()).Select(t => t.gameObject).Where(g => g.tag == tag && g.activeInHierarchy && !g.destroyed).ToArray();
    }
  }

  public class Transform : Component, IEnumerable
  {
    internal Transform parentInternal;
    internal List<Transform> children = new List<Transform>();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Transform parent { get { return parentInternal; } set { SetParent(value); } }

    public void SetParent(Transform value, bool worldPositionStays = true)
    {
      Vector3 pos = position, scale = lossyScale;
      Quaternion rot = rotation;
      if (parentInternal == null)
        Engine.objects.Remove(gameObject);
      else
        parentInternal.children.Remove(this);
      parentInternal = value;
      if (value == null)
        Engine.objects.Add(gameObject);
      else
        value.children.Add(this);
      if (worldPositionStays)
      {
        position = pos;
        rotation = rot;
        Vector3 parentScale = value == null ? Vector3.one : value.lossyScale;
        localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
      }
    }

    internal IEnumerable<Transform> Hierarchy()
    {
      yield return this;
      foreach (Transform child in children.ToArray())
        foreach (Transform t in child.Hierarchy())
          yield return t;
    }

    public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    public Transform root { get { return parent == null ? this : parent.root; } }

    public Transform Find(string path)
    {
      Transform t = this;
      foreach (string part in path.Split('/'))
      {
        t = t.children.FirstOrDefault(c => c.gameObject.name == part);
        if (t == null)
          return null;
      }
      return t;
    }

    public Matrix4x4 localToWorldMatrix
    {
      get
      {
        Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
        return parent == null ? local : parent.localToWorldMatrix * local;
      }
    }
    public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

    public Vector3 position
    {
      get { return parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
      set { localPosition = parent == null ? value : parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
    }
    public Quaternion rotation
    {
      get { return parent == null ? localRotation : parent.rotation * localRotation; }
      set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
    }
    public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
    public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
    public Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }
    public Vector3 forward { get { return rotation * Vector3.forward; } }
    public Vector3 right { get { return rotation * Vector3.right; } }
    public Vector3 up { get { return rotation * Vector3.up; } }

    public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
    public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
    public Vector3 TransformPoint(Vector3 point) { return localToWorldMatrix.MultiplyPoint3x4(point); }
    public Vector3 InverseTransformPoint(Vector3 point) { return worldToLocalMatrix.MultiplyPoint3x4(point); }
    public Vector3 TransformVector(Vector3 vector) { return localToWorldMatrix.MultiplyVector(vector); }
  }
}
