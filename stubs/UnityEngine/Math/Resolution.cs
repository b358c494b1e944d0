// Stand-in for Unity's Resolution (UnityEngine math types).
namespace UnityEngine
{
  public struct Resolution
  {
    int mWidth;
    int mHeight;
    int mRefreshRate;

    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }
    public int refreshRate { get { return mRefreshRate; } set { mRefreshRate = value; } }

    public override string ToString() { return string.Format("{0} x {1} @ {2}Hz", mWidth, mHeight, mRefreshRate); }
  }
}
