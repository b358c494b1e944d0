// Part of the engine stand-in: calls script methods by name (Unity messages, SendMessage), private ones too.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
  internal static class Messages
  {
    const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly Dictionary<(Type, string), MethodInfo[]> sCache = new Dictionary<(Type, string), MethodInfo[]>();

    static MethodInfo[] Find(Type type, string name)
    {
      lock (sCache)
      {
        if (sCache.TryGetValue((type, name), out var found)) return found;
        var list = new List<MethodInfo>();
        for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
        {
          foreach (MethodInfo m in t.GetMethods(kFlags))
          {
            if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
            if (list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition())) continue;
            list.Add(m);
          }
        }
        found = list.ToArray();
        sCache[(type, name)] = found;
        return found;
      }
    }


    static MethodInfo Pick(MethodInfo[] methods, object arg, bool hasArg)
    {
      MethodInfo none = null, one = null;
      foreach (MethodInfo m in methods)
      {
        ParameterInfo[] ps = m.GetParameters();
        if (ps.Length == 0) { if (none == null) none = m; continue; }
        Type pt = ps[0].ParameterType;
        bool fits = arg == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(arg);
        if (one == null && (fits || !hasArg)) one = m;
      }
      if (hasArg) return one ?? none;
      return none ?? one;
    }

    /// <summary>Calls the method if it exists; returns its result. Exceptions are logged, as the engine does.</summary>
    public static object Call(object target, string name, object arg, bool hasArg)
    {
      return Call(target, name, arg, hasArg, out _);
    }

    public static object Call(object target, string name, object arg, bool hasArg, out bool found)
    {
      MethodInfo m = Pick(Find(target.GetType(), name), arg, hasArg);
      found = m != null;
      if (m == null) return null;
      object[] args;
      if (m.GetParameters().Length == 0) args = Array.Empty<object>();
      else
      {
        Type pt = m.GetParameters()[0].ParameterType;
        object a = arg;
        if (a == null && pt.IsValueType) a = Activator.CreateInstance(pt);
        args = new[] { a };
      }
      try
      {
        return m.Invoke(target, args);
      }
      catch (TargetInvocationException e)
      {
        EngineHost.ReportException(e.InnerException ?? e);
        return null;
      }
    }

    /// <summary>SendMessage on one object: every script on it that has the method.</summary>
    public static bool SendToObject(GameObject go, string name, object arg)
    {
      if (go == null || !go.activeInHierarchy) return false;
      bool any = false;
      foreach (Component c in go.mComponents.ToArray())
      {
        if (c.mDestroyed || !(c is MonoBehaviour)) continue;
        Call(c, name, arg, true, out bool found);
        any |= found;
      }
      return any;
    }
  }
}
