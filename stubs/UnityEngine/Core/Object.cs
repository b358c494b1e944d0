// Stand-in for UnityEngine.Object: identity, "destroyed equals null", Destroy, Instantiate, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public class Object
  {
    static int sNextId;
    [NonSerialized] internal int mInstanceId = ++sNextId;
    [NonSerialized] internal bool mDestroyed;
    [NonSerialized] string mName = "";
    [NonSerialized] public HideFlags hideFlags;

    public virtual string name { get { return mName; } set { mName = value ?? ""; } }

    public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }
    public override int GetHashCode() { return mInstanceId; }

    static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.mDestroyed; }

    public static bool operator ==(Object a, Object b)
    {
      bool an = IsNull(a), bn = IsNull(b);
      if (an || bn) return an && bn;
      return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public static implicit operator bool(Object o) { return !IsNull(o); }

    public static void Destroy(Object obj) { Destroy(obj, 0f); }
    public static void Destroy(Object obj, float t)
    {
      if (IsNull(obj)) return;
      EngineHost.ScheduleDestroy(obj, t);
    }
    public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
    {
      // allowDestroyingAssets is ignored here, so any object is destroyed at once, whereas Unity
      // refuses to destroy an asset unless that flag is true.
      if (IsNull(obj)) return;
      EngineHost.DestroyNow(obj);
    }
    public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

    public static void DontDestroyOnLoad(Object target)
    {
      GameObject go = target as GameObject ?? (target as Component)?.gameObject;
      if (IsNull(go)) return;
      EngineHost.KeepOnLoad(go);
    }

    public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null, null); }
    public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, null, null); }
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, true, position, rotation); }
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, true, position, rotation); }
    public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
    public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

    public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
    public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
    public static Object[] FindObjectsOfType(Type type)
    {
      var found = new List<Object>();
      foreach (GameObject go in EngineHost.LiveObjects())
      {
        if (!go.activeInHierarchy) continue;
        if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
        foreach (Component c in go.mComponents)
        {
          if (type.IsInstanceOfType(c)) found.Add(c);
        }
      }
      foreach (ScriptableObject so in EngineHost.LiveScriptableObjects())
      {
        if (type.IsInstanceOfType(so)) found.Add(so);
      }
      return found.ToArray();
    }
  }

  /// <summary>
  /// Only two of Unity's HideFlags values are defined, with Unity's numbers.
  /// </summary>
  public enum HideFlags
  {
    NotEditable = 8,
    HideAndDontSave = 61
  }

  public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

  public enum Space { World = 0, Self = 1 }
}
