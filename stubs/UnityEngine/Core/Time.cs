// Stand-in for UnityEngine.Time: advances by a fixed step per frame (scaled by timeScale), so runs repeat.
namespace UnityEngine
{
  public static class Time
  {
    static float sTime, sUnscaledTime, sDeltaTime, sUnscaledDelta, sFixedTime;
    static double sRealtime;
    static int sFrameCount;
    static bool sInFixedStep;

    public static float timeScale = 1f;
    public static float fixedDeltaTime = 0.02f;
    public static float maximumDeltaTime = 0.3333333f;

    public static float time { get { return sInFixedStep ? sFixedTime : sTime; } }
    public static float deltaTime { get { return sInFixedStep ? fixedDeltaTime : sDeltaTime; } }
    /// <summary>
    /// This is just the last frame's scaled delta, whereas Unity smooths it over recent frames.
    /// </summary>
    public static float smoothDeltaTime { get { return sDeltaTime; } }
    public static float unscaledTime { get { return sUnscaledTime; } }
    public static float unscaledDeltaTime { get { return sUnscaledDelta; } }
    public static float realtimeSinceStartup { get { return (float)sRealtime; } }
    public static int frameCount { get { return sFrameCount; } }

    internal static void Reset()
    {
      sTime = sUnscaledTime = sDeltaTime = sUnscaledDelta = sFixedTime = 0f;
      sRealtime = 0.0;
      sFrameCount = 0;
      sInFixedStep = false;
      timeScale = 1f;
      fixedDeltaTime = 0.02f;
    }

    internal static void BeginFrame(float step)
    {
      sFrameCount++;
      sUnscaledDelta = step;
      sUnscaledTime += step;
      // Real time also advances by the frame step here, not by the wall clock as in Unity.
      sRealtime += step;
      sDeltaTime = Mathf.Min(step, maximumDeltaTime) * timeScale;
      sTime += sDeltaTime;
    }

    internal static bool NextFixedStep()
    {
      if (fixedDeltaTime <= 0f || sFixedTime + fixedDeltaTime > sTime + 1e-6f) { sInFixedStep = false; return false; }
      sFixedTime += fixedDeltaTime;
      sInFixedStep = true;
      return true;
    }

    internal static void EndFixedSteps() { sInFixedStep = false; }
  }
}
