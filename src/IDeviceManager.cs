/// <summary>
/// Device identity and time source of the player data.
/// </summary>
public interface IDeviceManager
{
    string GetDeviceId();

    /// <summary>
    /// Makes a new device id and returns it.
    /// </summary>
    string ForceDeviceChange();

    long GetTicks();
}
