// Stand-ins for the EasyEditor inspector attributes ([Inspector(group = ...)] and [ReadOnly]); editor-only markers.
using System;

namespace EasyEditor
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Method)]
  public sealed class InspectorAttribute : Attribute
  {
    public string group { get; set; }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class ReadOnlyAttribute : Attribute { }
}
