// Stand-in for the Play Games saved-game service: one file per saved-game name in StandInPlayGames.SavedGamesFolder, which two data folders ("devices") can share.
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
  internal sealed class StandInSavedGameMetadata : ISavedGameMetadata
  {
    internal StandInSavedGameMetadata(string filename, bool isOpen)
    {
      Filename = filename;
      IsOpen = isOpen;
    }

    public string Filename { get; private set; }
    public bool IsOpen { get; internal set; }
  }

  /// <summary>
  /// Callbacks run at once. Every call needs a signed-in player (else AuthenticationError). The
  /// last commit wins: the stand-in keeps one copy per name, so it never reports a conflict.
  /// </summary>
  internal sealed class StandInSavedGameClient : ISavedGameClient
  {
    // The service accepts 1-100 characters of [a-zA-Z0-9-._~].
    static readonly Regex sValidName = new Regex("^[a-zA-Z0-9\\-._~]{1,100}$");

    public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
    {
      if (completedCallback == null)
      {
        return;
      }
      if (!StandInPlayGames.SignedIn)
      {
        completedCallback(SavedGameRequestStatus.AuthenticationError, null);
        return;
      }
      if (filename == null || !sValidName.IsMatch(filename))
      {
        completedCallback(SavedGameRequestStatus.BadInputError, null);
        return;
      }
      completedCallback(SavedGameRequestStatus.Success, new StandInSavedGameMetadata(filename, true));
    }

    public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
    {
      if (completedCallback == null)
      {
        return;
      }
      if (!StandInPlayGames.SignedIn)
      {
        completedCallback(SavedGameRequestStatus.AuthenticationError, null);
        return;
      }
      var open = metadata as StandInSavedGameMetadata;
      if (open == null || !open.IsOpen)
      {
        completedCallback(SavedGameRequestStatus.BadInputError, null);
        return;
      }
      byte[] data;
      try
      {
        string path = PathFor(open.Filename);
        data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
      }
      catch (IOException e)
      {
        Debug.LogWarning("[PlayGames] saved game read failed: " + e.Message);
        completedCallback(SavedGameRequestStatus.InternalError, null);
        return;
      }
      completedCallback(SavedGameRequestStatus.Success, data);
    }

    public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
    {
      SavedGameRequestStatus status;
      ISavedGameMetadata result = null;
      var open = metadata as StandInSavedGameMetadata;
      if (!StandInPlayGames.SignedIn)
      {
        status = SavedGameRequestStatus.AuthenticationError;
      }
      else if (open == null || !open.IsOpen || updatedBinaryData == null)
      {
        // The service refuses a commit without data or on a saved game that is not open.
        status = SavedGameRequestStatus.BadInputError;
      }
      else
      {
        try
        {
          string path = PathFor(open.Filename);
          Directory.CreateDirectory(Path.GetDirectoryName(path));
          string temp = path + ".tmp";
          File.WriteAllBytes(temp, updatedBinaryData);
          File.Move(temp, path, true);
          // A commit closes the saved game; it has to be opened again for the next change.
          open.IsOpen = false;
          result = new StandInSavedGameMetadata(open.Filename, false);
          status = SavedGameRequestStatus.Success;
        }
        catch (IOException e)
        {
          Debug.LogWarning("[PlayGames] saved game commit failed: " + e.Message);
          status = SavedGameRequestStatus.InternalError;
        }
      }
      if (callback != null)
      {
        callback(status, result);
      }
    }

    static string PathFor(string filename)
    {
      return Path.Combine(StandInPlayGames.SavedGamesFolder, filename + ".sav");
    }
  }
}
