/*
 * Keeps a save in step with Google Play Games saved games. Once the social user is authenticated
 * it opens the named snapshot, reads its bytes, publishes them through a BehaviorSubject when they
 * differ from the last published save, and then writes the locally queued save back. Save only
 * queues data in mLatestSave, and nothing reaches the cloud until the next Synchronize.
 * mOpenedSave holds the open snapshot between the open callback and the read, and it is cleared
 * after each read.
 */
#define LOGGED

using System;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;

using UniRx;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;


public class GoogleCloudSaveProvider : ICloudSaveProvider {

    private string mFileName;
    private CloudSave mLatestSave = new CloudSave();
    /// <summary>
    /// Starts with an empty save, so new subscribers get a value at once and HandleData always has
    /// a Value to compare against.
    /// </summary>
    private BehaviorSubject<CloudSave> mCloudSave = new BehaviorSubject<CloudSave>(new CloudSave());
    private ISavedGameMetadata mOpenedSave;

    public GoogleCloudSaveProvider(string fileName) {
        mFileName = fileName;
        SocialManager.Activate();

        SocialManager.Instance.localUser.Subscribe(localUser => {
            if (localUser.authenticated) {
                Synchronize();
            }

        });
    }

    public IObservable<CloudSave> cloudSave {
        get { return mCloudSave; }
    }

    /// <summary>
    /// Only remembers the save in memory and skips identical content; it is uploaded during the
    /// next sync.
    /// </summary>
    public void Save(CloudSave cloudSave) {
        if (CloudSave.Compare(mLatestSave, cloudSave))
            return;

        mLatestSave = cloudSave;
    }

    private CloudSave HandleData(byte[] saveData) {
        var maybeCloudSave = new CloudSave(saveData);
        // Equal content is returned without OnNext, so subscribers never get the same payload
        // twice in a row.
        if (CloudSave.Compare(mCloudSave.Value, maybeCloudSave)) {
            return maybeCloudSave;
        }

        mCloudSave.OnNext(maybeCloudSave);

        return maybeCloudSave;
    }

    public void Synchronize() {
        if (Social.Active == null || !PlayGamesPlatform.Instance.IsAuthenticated()) {
            return;
        }

        var savedGameClient = PlayGamesPlatform.Instance.SavedGame;

        if (savedGameClient != null) {
            // A snapshot that is still open is read again instead of being reopened.
            if (mOpenedSave != null && mOpenedSave.IsOpen) {
                SyncWithOpenSave();
                return;
            }

            // The true argument asks the library to prefetch both versions on conflict, so their
            // bytes reach the conflict callback.
            savedGameClient.OpenWithManualConflictResolution(mFileName,
                DataSource.ReadCacheOrNetwork, true,
                (resolver, original, originalData, unmerged, unmergedData) => {
                    // Both versions are published in turn, so subscribers end with the unmerged
                    // data as current, while the cloud conflict is resolved by keeping the
                    // original metadata.
                    HandleData(originalData);
                    HandleData(unmergedData);
                    resolver.ChooseMetadata(original);
                },
                (openStatus, metaData) => {
                    if (openStatus == SavedGameRequestStatus.Success) {
                        mOpenedSave = metaData;
                        SyncWithOpenSave();
                    } else {
                        Debug.Log("[GoogleCloudSaveProvider] failed to open cloud save: " + openStatus);
                    }
                });
        }
    }

    private void SyncWithOpenSave() {
        if (mOpenedSave == null) //Opening in progress
            return;

        var savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.ReadBinaryData(mOpenedSave, (status, data) => {
            if (status == SavedGameRequestStatus.Success) {
                var cloudSave = HandleData(data);

                var noUpdate = new SavedGameMetadataUpdate.Builder().Build();
                // Writes the pending local save over the cloud copy right after reading it; the
                // metadata is unchanged and the result is ignored. With no local save yet the
                // cloud copy is left as it is.
                if (!mLatestSave.isEmpty)
                    savedGameClient.CommitUpdate(mOpenedSave, noUpdate, mLatestSave.data, (saveStatus, savedMetadata) => {
                    });

                // Cleared on success and on failure alike, so the next Synchronize opens the
                // snapshot again.
                mOpenedSave = null;
            } else {
                Debug.Log("[GoogleCloudSaveProvider] failed to read binary data from cloud: " + status);
                mOpenedSave = null;
            }
        });
    }

}
