/// <summary>
/// API meant to be used to write platform-specific code. Encapsulates low-level preprocessor directives.
/// </summary>
public class GamePlatform
{
    /// <summary>
    /// Gets a value indicating whether this is a TV platform app.
    /// </summary>
    public static bool IsTV
    {
        // True whenever the bindings report a TV device.
        get
        {
            return BundleVersionBindings.IsDeviceTV;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is running on a TV device implemented with a 
    /// button remote, flat, and small rectangular surface. True for Apple TV, false for KitKat TV.
    /// </summary>
    public static bool IsButtonRemoteTV
    {
        // Reads the same binding as IsTV, so every TV device counts as a button remote here.
        get
        {
            return BundleVersionBindings.IsDeviceTV;
        }
    }


    /// <summary>
    /// Gets a value indicating whether this application runs on an Apple TV device.
    /// </summary>
    public static bool isAppleTV
    {
        // Always false.
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this platform has a keyboard, and is not a mobile
    /// device that can present an on-screen keyboard.
    /// </summary>
    public static bool HasKeyInput
    {
        // Also follows the TV binding, so key input is assumed exactly on TV devices.
        get
        {
            return BundleVersionBindings.IsDeviceTV;
        }
    }
}
