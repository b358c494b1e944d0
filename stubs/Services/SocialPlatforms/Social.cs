// Stand-in for UnityEngine.Social: the active social platform (a platform with no sign-in service until one, such as PlayGamesPlatform, is activated).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
  public static class Social
  {
    static ISocialPlatform sActive;

    public static ISocialPlatform Active
    {
      get
      {
        if (sActive == null)
        {
          sActive = new NoServicePlatform();
        }
        return sActive;
      }
      set { sActive = value; }
    }

    public static ILocalUser localUser { get { return Active.localUser; } }

    internal static void ResetToDefault()
    {
      sActive = null;
    }

    /// <summary>The default platform: there is no service behind it, so sign-in answers false.</summary>
    sealed class NoServicePlatform : ISocialPlatform, ILocalUser
    {
      public ILocalUser localUser { get { return this; } }
      public string id { get { return ""; } }
      public string userName { get { return ""; } }
      public Texture2D image { get { return null; } }
      public bool authenticated { get { return false; } }

      public void Authenticate(Action<bool> callback)
      {
        if (callback != null)
        {
          callback(false);
        }
      }
    }
  }
}
