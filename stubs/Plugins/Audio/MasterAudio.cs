// Stand-in for the game's MasterAudio (PlaySound by a SoundType enum): plays nothing, keeps the latest sounds asked for.
using System.Collections.Generic;
using PluginStandIns;

public static class MasterAudio
{
  public enum SoundType
  {
    FailedSound
  }

  static readonly RecentList<SoundType> sPlayed = new RecentList<SoundType>(64);

  /// <summary>Host side: the latest sounds played, oldest first.</summary>
  public static IReadOnlyList<SoundType> Played { get { return sPlayed; } }

  public static void PlaySound(SoundType sound)
  {
    sPlayed.Add(sound);
  }
}
