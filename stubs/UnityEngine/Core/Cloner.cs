// Part of the engine stand-in: Object.Instantiate as a deep copy of an object tree, with references
// that point inside the tree pointed at the copies (what Unity's serializer does).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
  internal static class Cloner
  {
    const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly Assembly sEngine = typeof(Object).Assembly;
    static readonly Dictionary<Type, FieldInfo[]> sFieldCache = new Dictionary<Type, FieldInfo[]>();

    public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
    {
      if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
      if (original is ScriptableObject so)
      {
        var copy = (ScriptableObject)CreateLike(so);
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [so] = copy };
        CopyFields(so, copy, map);
        copy.name = so.name + "(Clone)";
        EngineHost.RegisterNew(copy);
        return copy;
      }
      GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
      var objects = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
      GameObject clone = CloneTree(srcGo, objects);
      clone.name = srcGo.name + "(Clone)";
      foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(objects))
      {
        if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, objects);
      }
      Transform t = clone.mTransform;
      if (position.HasValue)
      {
        t.mLocalPosition = position.Value;
        t.mLocalRotation = rotation.Value;
        if (parent != null) t.SetParent(parent, true);
      }
      else if (parent == null)
      {
        // a root copy keeps the original's world pose
        t.mLocalPosition = srcGo.mTransform.position;
        t.mLocalRotation = srcGo.mTransform.rotation;
      }
      else
      {
        if (worldSpace)
        {
          Transform st = srcGo.mTransform;
          t.mLocalPosition = st.position; t.mLocalRotation = st.rotation;
          t.SetParent(parent, true);
        }
        else t.SetParent(parent, false);
      }
      EngineHost.ClonedTree(clone);
      return original is GameObject ? (Object)clone : (Object)objects[original];
    }

    static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
    {
      var go = new GameObject(src.name, false);
      go.tag = src.tag;
      go.layer = src.layer;
      go.isStatic = src.isStatic;
      go.mActiveSelf = src.mActiveSelf;
      map[src] = go;
      Transform st = src.mTransform;
      if (st is RectTransform srt)
      {
        var rt = new RectTransform { mGameObject = go };
        rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.sizeDelta = srt.sizeDelta; rt.pivot = srt.pivot;
        go.mComponents[0] = rt;
        go.mTransform = rt;
      }
      go.mTransform.mLocalPosition = st.mLocalPosition;
      go.mTransform.mLocalRotation = st.mLocalRotation;
      go.mTransform.mLocalScale = st.mLocalScale;
      map[st] = go.mTransform;
      foreach (Component c in src.mComponents)
      {
        if (c is Transform || c.mDestroyed) continue;
        var copy = (Component)CreateLike(c);
        copy.mGameObject = go;
        go.mComponents.Add(copy);
        map[c] = copy;
      }
      foreach (Transform child in st.mChildren)
      {
        if (child.mDestroyed) continue;
        GameObject cc = CloneTree(child.mGameObject, map);
        cc.mTransform.mParent = go.mTransform;
        go.mTransform.mChildren.Add(cc.mTransform);
      }
      return go;
    }

    static object CreateLike(object o)
    {
      Type t = o.GetType();
      try { return Activator.CreateInstance(t, true); }
      catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
    }

    static FieldInfo[] Fields(Type type)
    {
      lock (sFieldCache)
      {
        if (sFieldCache.TryGetValue(type, out var fs)) return fs;
        var list = new List<FieldInfo>();
        for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
        {
          foreach (FieldInfo f in t.GetFields(kFields))
          {
            if (f.IsStatic || f.IsNotSerialized || f.IsLiteral) continue;
            if (t.Assembly != sEngine)
            {
              // game scripts: what Unity serializes (public or [SerializeField], not readonly)
              if (f.IsInitOnly) continue;
              if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
              if (!Serializable(f.FieldType)) continue;
            }
            list.Add(f);
          }
        }
        fs = list.ToArray();
        sFieldCache[type] = fs;
        return fs;
      }
    }

    static bool Serializable(Type t)
    {
      if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
      // Jagged arrays and lists of lists pass this recursive check and are copied, though Unity's
      // serializer does not serialize nested collections.
      if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
      if (t.Assembly == sEngine && t.IsValueType) return true;
      if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
      return t.IsSerializable || t.GetCustomAttribute<SerializableAttribute>() != null;
    }

    static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
    {
      foreach (FieldInfo f in Fields(src.GetType()))
      {
        f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
      }
    }

    static object CopyValue(object v, Dictionary<object, object> map, int depth)
    {
      if (v == null) return null;
      if (v is Object uo) return map.TryGetValue(uo, out object mapped) ? mapped : uo;
      Type t = v.GetType();
      // Past ten levels of nesting, a value is shared with the original instead of copied; Unity's
      // serializer has a depth limit and does not carry deeper data over.
      if (t.IsPrimitive || t.IsEnum || v is string || depth > 10) return v;
      if (v is Array a)
      {
        Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
        for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
        return copy;
      }
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
      {
        var list = (IList)Activator.CreateInstance(t);
        foreach (object item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
        return list;
      }
      if (t.IsValueType)
      {
        if (t.Assembly == sEngine && !HasObjectFields(t)) return v;
        object boxed = v;
        object copy = RuntimeHelpers.GetUninitializedObject(t);
        CopyFields(boxed, copy, map, depth + 1);
        return copy;
      }
      if (Serializable(t))
      {
        object copy = CreateLike(v);
        CopyFields(v, copy, map, depth + 1);
        return copy;
      }
      return v;
    }

    static bool HasObjectFields(Type t)
    {
      foreach (FieldInfo f in Fields(t)) if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != typeof(string)) return true;
      return false;
    }
  }
}
