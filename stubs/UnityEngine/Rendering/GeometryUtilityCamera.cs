// Stand-in for GeometryUtility.CalculateFrustumPlanes(Camera): the camera's real view frustum.
namespace UnityEngine
{
  public static partial class GeometryUtility
  {
    /// <summary>The six planes (left, right, bottom, top, near, far) of the camera's view, normals inward.</summary>
    public static Plane[] CalculateFrustumPlanes(Camera camera)
    {
      return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
    }
  }
}
