// Stand-in for AudioController (audio toolkit, play by audio id): plays nothing.
using UnityEngine;

public static class AudioController
{
  public static void Play(string audioID) { }
  public static void Play(string audioID, Vector3 worldPosition) { }
  public static void Play(string audioID, Vector3 worldPosition, Transform parentObj) { }
}
