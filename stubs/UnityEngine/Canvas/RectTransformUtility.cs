// Stand-in for UnityEngine.RectTransformUtility: world to screen point through the camera.
namespace UnityEngine
{
  public sealed class RectTransformUtility
  {
    RectTransformUtility() { }

    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
    {
      if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
      Vector3 p = cam.WorldToScreenPoint(worldPoint);
      return new Vector2(p.x, p.y);
    }
  }
}
