// Stand-in for GooglePlayGames' local user (ILocalUser): the fixed test player while signed in, empty otherwise.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
  internal sealed class PlayGamesLocalUser : ILocalUser
  {
    readonly PlayGamesPlatform mPlatform;

    internal PlayGamesLocalUser(PlayGamesPlatform platform)
    {
      mPlatform = platform;
    }

    public string id { get { return StandInPlayGames.SignedIn ? StandInPlayGames.PlayerId : ""; } }
    public string userName { get { return StandInPlayGames.SignedIn ? StandInPlayGames.PlayerName : ""; } }
    /// <summary>
    /// This stub always gives null; the real local user loads the player's avatar.
    /// </summary>
    public Texture2D image { get { return null; } }
    public bool authenticated { get { return StandInPlayGames.SignedIn; } }

    public void Authenticate(Action<bool> callback)
    {
      mPlatform.Authenticate(callback, false);
    }
  }
}
