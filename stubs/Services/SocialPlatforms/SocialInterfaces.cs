// Stand-in for UnityEngine.SocialPlatforms' ISocialPlatform, ILocalUser and IUserProfile (the members the game reads).
using System;

namespace UnityEngine.SocialPlatforms
{
  public interface IUserProfile
  {
    string id { get; }
    string userName { get; }
    Texture2D image { get; }
  }

  public interface ILocalUser : IUserProfile
  {
    bool authenticated { get; }
    void Authenticate(Action<bool> callback);
  }

  public interface ISocialPlatform
  {
    ILocalUser localUser { get; }
  }
}
