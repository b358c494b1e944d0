// Stand-ins for the Unity attributes the scripts carry (inspector and serialization markers).
using System;

namespace UnityEngine
{
  [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
  [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
  [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

  // One class for both spellings: [RequireComponent(..)] and [RequireComponentAttribute(..)].
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class RequireComponentAttribute : Attribute
  {
    public Type m_Type0, m_Type1, m_Type2;
    /// <summary>
    /// Only the one-type constructor exists, so m_Type1 and m_Type2 stay null; Unity also accepts
    /// two or three types.
    /// </summary>
    public RequireComponentAttribute(Type requiredComponent) { m_Type0 = requiredComponent; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AddComponentMenu : Attribute
  {
    /// <summary>
    /// menuName is dropped here; Unity keeps it.
    /// </summary>
    public AddComponentMenu(string menuName) { }
  }

  public abstract class PropertyAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class RangeAttribute : PropertyAttribute
  {
    public readonly float min, max;
    public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
  }
}

namespace UnityEngine.Serialization
{
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public class FormerlySerializedAsAttribute : Attribute
  {
    public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    public string oldName { get; }
  }
}
