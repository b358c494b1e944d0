using System.Collections.Generic;

/// <summary>
/// One column of the player data stream: saved under its key and merged entry by entry when
/// copies from several devices are loaded.
/// </summary>
public interface IPlayerDataEntry
{
    string key { get; }

    void UpdateFromDataString(string data);

    /// <summary>
    /// Null or empty means nothing to save; the entry is then left out of the stream.
    /// </summary>
    string ToDataString();

    /// <summary>
    /// Drops the data of the devices in resetSet.
    /// </summary>
    void ApplyReset(HashSet<string> resetSet);

    /// <summary>
    /// Clears the entry and adds every device whose data was dropped to resetSet.
    /// </summary>
    void ForceReset(HashSet<string> resetSet);
}
