/// <summary>
/// Audio helpers over AudioController.
/// </summary>
public static class AudioExtensions {

    /// <summary>
    /// Plays the audio id; a null or empty id (an audio left unset in the inspector) plays nothing.
    /// </summary>
    public static void PlayAudio(string audioId) {
        if (!string.IsNullOrEmpty(audioId)) {
            AudioController.Play(audioId);
        }
    }
}
