// Stand-in for the OneSignal push-notification SDK: plain, no push service here. Initialisation is kept;
// no notification and no device ids ever arrive.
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
    internal OSInFocusDisplayOption mDisplay;
    internal NotificationReceived mReceived;

    public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display) { mDisplay = display; return this; }
    public UnityBuilder HandleNotificationReceived(NotificationReceived inNotificationReceivedDelegate) { mReceived = inNotificationReceivedDelegate; return this; }
    public void EndInit() { Init(this); }
  }

  static UnityBuilder sInitialized;
  static readonly List<IdsAvailableCallback> sIdsCallbacks = new List<IdsAvailableCallback>();

  public static UnityBuilder StartInit(string appID)
  {
    return new UnityBuilder { mAppId = appID };
  }

  static void Init(UnityBuilder builder)
  {
    sInitialized = builder;
    Debug.Log("[OneSignal] initialised with app id " + builder.mAppId);
  }

  /// <summary>The callback is queued for ids that never come.</summary>
  public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
  {
    if (inIdsAvailableDelegate == null) return;
    sIdsCallbacks.Add(inIdsAvailableDelegate);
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
