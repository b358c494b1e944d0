// Stand-in for AudioController (audio toolkit, play by audio id): plays nothing, keeps the latest ids asked for.
using System.Collections.Generic;
using PluginStandIns;
using UnityEngine;

public static class AudioController
{
  static readonly RecentList<string> sPlayed = new RecentList<string>(64);

  public static void Play(string audioID) { sPlayed.Add(audioID); }
  public static void Play(string audioID, Vector3 worldPosition) { sPlayed.Add(audioID); }
  public static void Play(string audioID, Vector3 worldPosition, Transform parentObj) { sPlayed.Add(audioID); }
}
