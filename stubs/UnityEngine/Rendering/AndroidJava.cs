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

    public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Result<ReturnType>(methodName); }
    public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Result<ReturnType>(methodName); }
    public FieldType GetStatic<FieldType>(string fieldName) { return Result<FieldType>(fieldName); }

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
