// Stand-in for Unity's Random (UnityEngine math types), backed by System.Random.
using System;

namespace UnityEngine
{
  public static class Random
  {
    static readonly object sLock = new object();
    static int sSeed = Environment.TickCount;
    static System.Random sRandom = new System.Random(sSeed);

    public static void InitState(int seed)
    {
      lock (sLock)
      {
        sSeed = seed;
        sRandom = new System.Random(seed);
      }
    }

    public static int seed
    {
      get { return sSeed; }
      set { InitState(value); }
    }

    // Uniform in [0, 1], both ends included like Unity.
    static float Next01()
    {
      lock (sLock)
      {
        return (float)(sRandom.Next() / (double)(int.MaxValue - 1));
      }
    }

    public static float value { get { return Next01(); } }

    // Both ends included; the order of min and max does not matter.
    public static float Range(float minInclusive, float maxInclusive)
    {
      float t = Next01();
      return t * maxInclusive + (1.0F - t) * minInclusive;
    }

    // max excluded; when min > max the result is in (max, min]; when min == max it is min.
    public static int Range(int minInclusive, int maxExclusive)
    {
      if (minInclusive == maxExclusive)
      {
        return minInclusive;
      }

      long lo = Math.Min(minInclusive, maxExclusive);
      long hi = Math.Max(minInclusive, maxExclusive);
      long r;
      lock (sLock)
      {
        r = sRandom.NextInt64(hi - lo);
      }

      return minInclusive < maxExclusive ? (int)(minInclusive + r) : (int)(minInclusive - r);
    }

    public static Vector3 insideUnitSphere
    {
      get
      {
        while (true)
        {
          Vector3 v = new Vector3(Range(-1F, 1F), Range(-1F, 1F), Range(-1F, 1F));
          if (v.sqrMagnitude <= 1F)
          {
            return v;
          }
        }
      }
    }

    public static Vector2 insideUnitCircle
    {
      get
      {
        while (true)
        {
          Vector2 v = new Vector2(Range(-1F, 1F), Range(-1F, 1F));
          if (v.sqrMagnitude <= 1F)
          {
            return v;
          }
        }
      }
    }

    public static Vector3 onUnitSphere
    {
      get
      {
        while (true)
        {
          Vector3 v = insideUnitSphere;
          float sqr = v.sqrMagnitude;
          if (sqr > 1e-6F)
          {
            return v / (float)Math.Sqrt(sqr);
          }
        }
      }
    }

    // Uniformly distributed rotation (Shoemake's method).
    public static Quaternion rotation
    {
      get
      {
        double u1 = Next01();
        double u2 = Next01() * Math.PI * 2.0;
        double u3 = Next01() * Math.PI * 2.0;
        double a = Math.Sqrt(1.0 - u1);
        double b = Math.Sqrt(u1);
        return Quaternion.Normalize(new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3))));
      }
    }

    public static Quaternion rotationUniform { get { return rotation; } }

    public static Color ColorHSV() { return ColorHSV(0F, 1F, 0F, 1F, 0F, 1F, 1F, 1F); }
    public static Color ColorHSV(float hueMin, float hueMax) { return ColorHSV(hueMin, hueMax, 0F, 1F, 0F, 1F, 1F, 1F); }

    public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax)
    {
      return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0F, 1F, 1F, 1F);
    }

    public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
    {
      return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1F, 1F);
    }

    public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
    {
      float h = Mathf.Lerp(hueMin, hueMax, value);
      float s = Mathf.Lerp(saturationMin, saturationMax, value);
      float v = Mathf.Lerp(valueMin, valueMax, value);
      Color result = Color.HSVToRGB(h, s, v, true);
      result.a = Mathf.Lerp(alphaMin, alphaMax, value);
      return result;
    }
  }
}
