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
  }
}
