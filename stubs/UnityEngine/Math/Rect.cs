// Stand-in for Unity's Rect (UnityEngine math types).
using System;
using System.Globalization;

namespace UnityEngine
{
  /// <summary>
  /// Unlike Unity's Rect, this stub defines no == or != operator, so two Rects can only be compared
  /// through Equals.
  /// </summary>
  public struct Rect : IEquatable<Rect>, IFormattable
  {
    float mXMin;
    float mYMin;
    float mWidth;
    float mHeight;

    public Rect(float x, float y, float width, float height)
    {
      mXMin = x;
      mYMin = y;
      mWidth = width;
      mHeight = height;
    }

    public float x { get { return mXMin; } set { mXMin = value; } }
    public float y { get { return mYMin; } set { mYMin = value; } }
    public float width { get { return mWidth; } set { mWidth = value; } }
    public float height { get { return mHeight; } set { mHeight = value; } }

    public Vector2 size
    {
      get { return new Vector2(mWidth, mHeight); }
      set { mWidth = value.x; mHeight = value.y; }
    }

    public Vector2 center
    {
      get { return new Vector2(x + mWidth / 2F, y + mHeight / 2F); }
      set { mXMin = value.x - mWidth / 2F; mYMin = value.y - mHeight / 2F; }
    }

    public override bool Equals(object other)
    {
      if (!(other is Rect))
      {
        return false;
      }

      return Equals((Rect)other);
    }

    public bool Equals(Rect other)
    {
      return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
    }

    public override int GetHashCode()
    {
      return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
    }

    public override string ToString() { return ToString(null, null); }
    public string ToString(string format) { return ToString(format, null); }

    public string ToString(string format, IFormatProvider formatProvider)
    {
      if (string.IsNullOrEmpty(format))
      {
        format = "F2";
      }

      if (formatProvider == null)
      {
        formatProvider = CultureInfo.InvariantCulture.NumberFormat;
      }

      return string.Format("(x:{0}, y:{1}, width:{2}, height:{3})", x.ToString(format, formatProvider), y.ToString(format, formatProvider),
        width.ToString(format, formatProvider), height.ToString(format, formatProvider));
    }
  }
}
