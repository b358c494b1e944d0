/*
 * Keeps a single persistent component that supplies a hardware identifier and a generated device
 * identifier, created on first use of ManagerInstance. Awake reads the Android secure setting id
 * through JNI, falls back to Unity's deviceUniqueIdentifier, and stores the result in PlayerPrefs.
 * When the stored hardware id is missing or different, or no device id is stored yet, a new GUID
 * device id is made and saved. It also turns times into milliseconds since the Unix epoch.
 */
using System;
using UnityEngine;

public class DeviceManager : MonoBehaviour, IDeviceManager
{
    private static DeviceManager msInstance;

    private string mDeviceId;

    private string mHardwareId;

    private bool mHasValidHardwareId;

    //Instance
    public static IDeviceManager Instance
    {
        get { return ManagerInstance; }
    }

    //Manager Instance
    public static DeviceManager ManagerInstance
    {
        get
        {
            if (msInstance == null)
            {
                GameObject managerObject = new GameObject("DeviceManager");
                // AddComponent runs Awake at once, and Awake assigns msInstance before this getter
                // returns it.
                managerObject.AddComponent<DeviceManager>(); //it will create Instance for us automatically
            }

            return msInstance;
        }
    }

    private void GetHardwareId()
    {
        try
        {
            // Walks the JNI chain from the current activity to its content resolver and then to
            // Settings.Secure.getString for android_id, disposing each wrapper in reverse order.
            // Off Android or on any failure the exception is logged and mHardwareId keeps its
            // previous value.
            using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var actObject = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (var contRes = actObject.Call<AndroidJavaObject>("getContentResolver"))
                    {
                        using (var secure = new AndroidJavaClass("android.provider.Settings$Secure"))
                        {
                            string android_id = secure.CallStatic<string>("getString", contRes, "android_id");
                            mHardwareId = android_id;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
        
        // An empty or missing Android id is replaced by Unity's identifier, and HasValidHardwareId
        // then reports false.
        if (string.IsNullOrEmpty(mHardwareId))
        {
            mHardwareId = SystemInfo.deviceUniqueIdentifier;
            mHasValidHardwareId = false;
        }
        else
        {
            mHasValidHardwareId = true;
        }
    }

    private void Awake()
    {
        // A later instance destroys its own GameObject, so only the first one survives scene
        // loads.
        if (msInstance != null)
        {
            GameObject.DestroyObject(gameObject);
            return;
        }

        DontDestroyOnLoad(this);

        msInstance = this;

        //current device check
        bool deviceChanging = false;
        GetHardwareId();
        // A first run or a changed hardware id marks the device as changed, which forces a new
        // device id below even if one is stored.
        if (!PlayerPrefs.HasKey("HardwareId") || PlayerPrefs.GetString("HardwareId") != mHardwareId)
        {
            PlayerPrefs.SetString("HardwareId", mHardwareId);
            deviceChanging = true;
        }

        mDeviceId = PlayerPrefs.GetString("DeviceId", string.Empty);
        if (string.IsNullOrEmpty(mDeviceId) || deviceChanging)
        {
            ForceDeviceChange();
        }
    }

    public string GetDeviceId()
    {
        return mDeviceId;
    }

    public string ForceDeviceChange()
    {
        // Format "N" gives 32 hex digits without hyphens; saving right away keeps the id across
        // restarts.
        mDeviceId = Guid.NewGuid().ToString("N");
        PlayerPrefs.SetString("DeviceId", mDeviceId);
        PlayerPrefs.Save();

        return mDeviceId;
    }

    public static bool HasValidHardwareId
    {
        get { return ManagerInstance.mHasValidHardwareId; }
    }

    public static string HardwareId
    {
        get { return ManagerInstance.mHardwareId; }
    }

    public static string DeviceId
    {
        get { return Instance.GetDeviceId(); }
    }

    public long GetTicks()
    {
        // Fractional milliseconds are cut off by the cast, e.g. 1.5 seconds after the epoch gives
        // 1500.
        return (long)(DateTime.UtcNow - ksEpoch).TotalMilliseconds;
    }

    /// <summary>
    /// DateTime subtraction ignores Kind, so a Local or Unspecified value is measured as if it were
    /// UTC; times before the epoch give negative results.
    /// </summary>
    public static long GetTicks(DateTime dateTime)
    {
        return (long)(dateTime - ksEpoch).TotalMilliseconds;
    }

    static readonly DateTime ksEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	
}
