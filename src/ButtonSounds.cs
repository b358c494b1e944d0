using UnityEngine;

/// <summary>
/// Audio id a button's animator plays when it enters its pressed state (see PlayAudioOnEnter).
/// </summary>
public class ButtonSounds : MonoBehaviour
{
    public string pressedAudioId;
}
