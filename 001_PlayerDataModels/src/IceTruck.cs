using UnityEngine;

/// <summary>
/// The ice-cream truck: its music plays from the start of the game until the truck crashes.
/// SoundBtnPlayer sets the music's volume (the mute toggle). Only this truck gets cones on the road
/// (Autobahn.SpawnCollectables).
/// </summary>
public class IceTruck : MonoBehaviour
{
    public AudioSource music;

    void OnGameStart()
    {
        if (music != null)
        {
            music.Play();
        }
    }

    void OnCrashed()
    {
        if (music != null)
        {
            music.Stop();
        }
    }
}
