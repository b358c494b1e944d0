// Stand-in for the namespace UnityEngine.Advertisements.Android, which Autobahn.cs imports and does not use: one internal type makes it exist.
namespace UnityEngine.Advertisements.Android
{
  internal static class NamespaceMarker
  {
  }
}
