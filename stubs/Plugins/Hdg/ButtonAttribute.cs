// Stand-in for Hdg.ButtonAttribute (an editor button for a method); an editor-only marker.
using System;

namespace Hdg
{
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class ButtonAttribute : Attribute { }
}
