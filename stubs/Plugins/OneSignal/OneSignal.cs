// Stand-in for the OneSignal push-notification SDK: plain, no push service here. Initialisation
// is logged; no notification and no device ids ever arrive.
using System.Collections.Generic;
using UnityEngine;

public static class OneSignal
{
  public enum OSInFocusDisplayOption
  {
    None
  }

  public delegate void NotificationReceived(OSNotification notification);
  public delegate void IdsAvailableCallback(string playerID, string pushToken);

  public sealed class UnityBuilder
  {
    internal string mAppId;

    public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display) { return this; }
    public UnityBuilder HandleNotificationReceived(NotificationReceived inNotificationReceivedDelegate) { return this; }
    public void EndInit() { Debug.Log("[OneSignal] initialised with app id " + mAppId); }
  }

  public static UnityBuilder StartInit(string appID)
  {
    return new UnityBuilder { mAppId = appID };
  }

  /// <summary>The ids never come, so the callback is never called.</summary>
  public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
  {
  }
}

public class OSNotification
{
  public bool isAppInFocus;
  public OSNotificationPayload payload = new OSNotificationPayload();
}

public class OSNotificationPayload
{
  public Dictionary<string, object> additionalData = new Dictionary<string, object>();
}
