// Stand-in for UnityEngine.ScriptableObject: data assets whose Awake/OnEnable run once per instance.
using System;

namespace UnityEngine
{
  public class ScriptableObject : Object
  {
    [NonSerialized] internal bool mEnabled;

    public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    public static ScriptableObject CreateInstance(Type type)
    {
      var so = (ScriptableObject)Activator.CreateInstance(type, true);
      so.name = "";
      EngineHost.RegisterNew(so);
      return so;
    }
  }

  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  public sealed class CreateAssetMenuAttribute : Attribute
  {
    public string menuName { get; set; }
    public string fileName { get; set; }
    public int order { get; set; }
  }
}
