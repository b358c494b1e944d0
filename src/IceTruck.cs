using UnityEngine;

/// <summary>
/// Marks the ice-cream truck player car and holds its music, whose volume SoundBtnPlayer switches.
/// Only this truck gets cones on the road (Autobahn.SpawnCollectables).
/// </summary>
public class IceTruck : MonoBehaviour
{
    public AudioSource music;
}
