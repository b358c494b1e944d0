/// <summary>
/// Keeps the encoded player data on the device.
/// </summary>
public interface ILocalSaveProvider
{
    /// <summary>
    /// Null or empty when nothing was saved yet.
    /// </summary>
    string ReadData();

    void WriteData(string data);
}
