// Stand-in for UnityEngine.RenderSettings (fog and ambient light): values kept for the scene, nothing rendered.
namespace UnityEngine.Rendering
{
  public enum AmbientMode { Skybox = 0, Flat = 3 }
}

namespace UnityEngine
{
  public enum FogMode { Linear = 1, ExponentialSquared = 3 }

  public sealed class RenderSettings : Object
  {
    RenderSettings() { }

    public static bool fog;
    public static FogMode fogMode = FogMode.ExponentialSquared;
    public static float fogStartDistance = 0f;
    public static float fogEndDistance = 300f;

    public static Rendering.AmbientMode ambientMode = Rendering.AmbientMode.Skybox;
    public static Color ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
  }
}
