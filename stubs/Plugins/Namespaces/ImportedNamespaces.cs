// Stand-ins for plug-in namespaces that the game only imports (`using Lean;`, `using P31;`,
// `using P31.analytics;`) and takes nothing from: a namespace needs a type to exist.
namespace Lean
{
  internal static class NamespaceMarker { }
}

namespace P31
{
  internal static class NamespaceMarker { }
}

namespace P31.analytics
{
  internal static class NamespaceMarker { }
}

namespace UnityEngine.Networking
{
  internal static class NetworkingNamespaceMarker { }
}
