// Stand-in for the OneSignal push-notification SDK: plain, no push service here. Initialisation is kept;
// a notification or the device ids arrive only when the host or a test hands them in.
using System;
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
  static string sPlayerId, sPushToken;

  public static UnityBuilder StartInit(string appID)
  {
    return new UnityBuilder { mAppId = appID };
  }

  static void Init(UnityBuilder builder)
  {
    sInitialized = builder;
    Debug.Log("[OneSignal] initialised with app id " + builder.mAppId);
  }

  /// <summary>The callback gets the ids when they are known (at once if they already are).</summary>
  public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
  {
    if (inIdsAvailableDelegate == null) return;
    if (sPlayerId != null) Call(() => inIdsAvailableDelegate(sPlayerId, sPushToken));
    else sIdsCallbacks.Add(inIdsAvailableDelegate);
  }

  static void Call(Action action)
  {
    try { action(); }
    catch (Exception e) { EngineHost.ReportException(e); }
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
