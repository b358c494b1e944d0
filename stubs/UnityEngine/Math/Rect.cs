// Stand-in for Unity's Rect (UnityEngine math types).
using System;
using System.Globalization;

namespace UnityEngine
{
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

    public Rect(Vector2 position, Vector2 size)
    {
      mXMin = position.x;
      mYMin = position.y;
      mWidth = size.x;
      mHeight = size.y;
    }

    public Rect(Rect source)
    {
      mXMin = source.mXMin;
      mYMin = source.mYMin;
      mWidth = source.mWidth;
      mHeight = source.mHeight;
    }

    public static Rect zero { get { return new Rect(0.0F, 0.0F, 0.0F, 0.0F); } }

    public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }

    public void Set(float x, float y, float width, float height)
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

    public Vector2 position
    {
      get { return new Vector2(mXMin, mYMin); }
      set { mXMin = value.x; mYMin = value.y; }
    }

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

    public Vector2 min
    {
      get { return new Vector2(xMin, yMin); }
      set { xMin = value.x; yMin = value.y; }
    }

    public Vector2 max
    {
      get { return new Vector2(xMax, yMax); }
      set { xMax = value.x; yMax = value.y; }
    }

    public float xMin
    {
      get { return mXMin; }
      set
      {
        float oldXMax = xMax;
        mXMin = value;
        mWidth = oldXMax - mXMin;
      }
    }

    public float yMin
    {
      get { return mYMin; }
      set
      {
        float oldYMax = yMax;
        mYMin = value;
        mHeight = oldYMax - mYMin;
      }
    }

    public float xMax
    {
      get { return mWidth + mXMin; }
      set { mWidth = value - mXMin; }
    }

    public float yMax
    {
      get { return mHeight + mYMin; }
      set { mHeight = value - mYMin; }
    }

    public bool Contains(Vector2 point)
    {
      return (point.x >= xMin) && (point.x < xMax) && (point.y >= yMin) && (point.y < yMax);
    }

    public bool Contains(Vector3 point)
    {
      return (point.x >= xMin) && (point.x < xMax) && (point.y >= yMin) && (point.y < yMax);
    }

    public bool Contains(Vector3 point, bool allowInverse)
    {
      if (!allowInverse)
      {
        return Contains(point);
      }

      bool xAxis = (width < 0F && (point.x <= xMin) && (point.x > xMax)) || (width >= 0F && (point.x >= xMin) && (point.x < xMax));
      bool yAxis = (height < 0F && (point.y <= yMin) && (point.y > yMax)) || (height >= 0F && (point.y >= yMin) && (point.y < yMax));
      return xAxis && yAxis;
    }

    static Rect OrderMinMax(Rect rect)
    {
      if (rect.xMin > rect.xMax)
      {
        float temp = rect.xMin;
        rect.xMin = rect.xMax;
        rect.xMax = temp;
      }

      if (rect.yMin > rect.yMax)
      {
        float temp = rect.yMin;
        rect.yMin = rect.yMax;
        rect.yMax = temp;
      }

      return rect;
    }

    public bool Overlaps(Rect other)
    {
      return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
    }

    public bool Overlaps(Rect other, bool allowInverse)
    {
      Rect self = this;
      if (allowInverse)
      {
        self = OrderMinMax(self);
        other = OrderMinMax(other);
      }

      return self.Overlaps(other);
    }

    public static Vector2 NormalizedToPoint(Rect rectangle, Vector2 normalizedRectCoordinates)
    {
      return new Vector2(Mathf.Lerp(rectangle.x, rectangle.xMax, normalizedRectCoordinates.x), Mathf.Lerp(rectangle.y, rectangle.yMax, normalizedRectCoordinates.y));
    }

    public static Vector2 PointToNormalized(Rect rectangle, Vector2 point)
    {
      return new Vector2(Mathf.InverseLerp(rectangle.x, rectangle.xMax, point.x), Mathf.InverseLerp(rectangle.y, rectangle.yMax, point.y));
    }

    public static bool operator ==(Rect lhs, Rect rhs)
    {
      return lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
    }

    public static bool operator !=(Rect lhs, Rect rhs) { return !(lhs == rhs); }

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
