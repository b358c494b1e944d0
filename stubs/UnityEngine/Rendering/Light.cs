// Stand-in for UnityEngine.Light: keeps its values, lights nothing.
namespace UnityEngine
{
  public sealed class Light : Behaviour
  {
    public float intensity = 1f;
  }
}
