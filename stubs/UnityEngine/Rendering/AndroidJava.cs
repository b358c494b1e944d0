// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass: no Java device here; calls return default values.
using System;

namespace UnityEngine
{
  /// <summary>
  /// Every call answers with the default of its type, except that a Java-object result is a new
  /// stand-in (so chained calls go on); strings are null, so callers take their non-Android path.
  /// </summary>
  public class AndroidJavaObject : IDisposable
  {
    readonly string mClassName;

    public AndroidJavaObject(string className, params object[] args) { mClassName = className; }

    public void Call(string methodName, params object[] args) { }
    public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Result<ReturnType>(methodName); }
    public void CallStatic(string methodName, params object[] args) { }
    public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Result<ReturnType>(methodName); }
    public FieldType Get<FieldType>(string fieldName) { return Result<FieldType>(fieldName); }
    public FieldType GetStatic<FieldType>(string fieldName) { return Result<FieldType>(fieldName); }
    public void Set<FieldType>(string fieldName, FieldType val) { }
    public void SetStatic<FieldType>(string fieldName, FieldType val) { }

    static T Result<T>(string member)
    {
      if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass(member);
      if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(member);
      return default(T);
    }

    public void Dispose() { }
  }

  public class AndroidJavaClass : AndroidJavaObject
  {
    public AndroidJavaClass(string className) : base(className) { }
  }
}
