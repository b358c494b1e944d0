// Stand-in for HeadTrackingReceiver (a device head-tracking bridge): no tracker on this machine; the host may set values.
public static class HeadTrackingReceiver
{
  public sealed class HeadTrackingEvent
  {
    public bool isTracking;
    public float x, y, z;
  }

  public static bool isAvailable = false;
  public static HeadTrackingEvent lastEvent;
}
