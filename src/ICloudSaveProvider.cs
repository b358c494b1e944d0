using System;

/// <summary>
/// Keeps a copy of the player data in the cloud.
/// </summary>
public interface ICloudSaveProvider
{
    /// <summary>
    /// The latest save read from the cloud.
    /// </summary>
    IObservable<CloudSave> cloudSave { get; }

    /// <summary>
    /// Records the save to upload on the next Synchronize.
    /// </summary>
    void Save(CloudSave cloudSave);

    void Synchronize();
}
