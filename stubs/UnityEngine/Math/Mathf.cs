// Stand-in for Unity's Mathf (UnityEngine math types).
using System;

namespace UnityEngine
{
  public struct Mathf
  {
    public const float PI = (float)Math.PI;
    public const float Infinity = float.PositiveInfinity;
    public const float Deg2Rad = PI * 2F / 360F;
    public const float Rad2Deg = 1F / Deg2Rad;
    public static readonly float Epsilon = float.Epsilon;

    public static float Sin(float f) { return (float)Math.Sin(f); }
    public static float Cos(float f) { return (float)Math.Cos(f); }
    public static float Asin(float f) { return (float)Math.Asin(f); }
    public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
    public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
    public static float Abs(float f) { return Math.Abs(f); }
    public static int Abs(int value) { return Math.Abs(value); }

    public static float Min(float a, float b) { return a < b ? a : b; }

    public static int Min(int a, int b) { return a < b ? a : b; }

    public static int Min(params int[] values)
    {
      int len = values.Length;
      if (len == 0)
      {
        return 0;
      }

      int m = values[0];
      for (int i = 1; i < len; i++)
      {
        if (values[i] < m)
        {
          m = values[i];
        }
      }

      return m;
    }

    public static float Max(float a, float b) { return a > b ? a : b; }

    public static int Max(int a, int b) { return a > b ? a : b; }

    public static int Max(params int[] values)
    {
      int len = values.Length;
      if (len == 0)
      {
        return 0;
      }

      int m = values[0];
      for (int i = 1; i < len; i++)
      {
        if (values[i] > m)
        {
          m = values[i];
        }
      }

      return m;
    }

    public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
    public static float Ceil(float f) { return (float)Math.Ceiling(f); }
    public static float Floor(float f) { return (float)Math.Floor(f); }
    public static int RoundToInt(float f) { return (int)Math.Round(f); }

    public static float Sign(float f) { return f >= 0F ? 1F : -1F; }

    public static float Clamp(float value, float min, float max)
    {
      if (value < min)
      {
        value = min;
      }
      else if (value > max)
      {
        value = max;
      }

      return value;
    }

    public static int Clamp(int value, int min, int max)
    {
      if (value < min)
      {
        value = min;
      }
      else if (value > max)
      {
        value = max;
      }

      return value;
    }

    public static float Clamp01(float value)
    {
      if (value < 0F)
      {
        return 0F;
      }

      if (value > 1F)
      {
        return 1F;
      }

      return value;
    }

    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

    public static float MoveTowards(float current, float target, float maxDelta)
    {
      if (Math.Abs(target - current) <= maxDelta)
      {
        return target;
      }

      return current + Sign(target - current) * maxDelta;
    }

    public static float SmoothStep(float from, float to, float t)
    {
      t = Clamp01(t);
      t = -2.0F * t * t * t + 3.0F * t * t;
      return to * t + from * (1F - t);
    }

    public static float Repeat(float t, float length) { return Clamp(t - Floor(t / length) * length, 0.0F, length); }

    public static bool Approximately(float a, float b)
    {
      return Math.Abs(b - a) < Math.Max(0.000001F * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8);
    }
  }
}
