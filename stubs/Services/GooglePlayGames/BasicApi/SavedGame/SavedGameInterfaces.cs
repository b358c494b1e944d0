// Stand-in for the Play Games saved-game API (GooglePlayGames.BasicApi.SavedGame): ISavedGameClient, ISavedGameMetadata, IConflictResolver, ConflictCallback.
using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
  public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);

  public interface IConflictResolver
  {
    void ChooseMetadata(ISavedGameMetadata chosenMetadata);
  }

  /// <summary>
  /// Only IsOpen and Filename exist here; the real metadata also has a description, time played and
  /// last-modified time.
  /// </summary>
  public interface ISavedGameMetadata
  {
    bool IsOpen { get; }
    string Filename { get; }
  }

  public interface ISavedGameClient
  {
    void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
    void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
    void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
  }
}
