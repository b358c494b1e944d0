/*
 * Sets up the menu scene on Start: it switches to the menu mixer snapshot at once. As soon as the
 * ScreenManager is active, it opens the panel named in initiallyOpen, or the main menu screen when
 * none is set.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using Solvaro;
using UniRx;

[RequireComponent(typeof(SceneManager))]
public class MenuSceneManager : MonoBehaviour
{
    public AudioMixerSnapshot menuMixer;

    public string mainMenuScreen = "MainMenu";

    public static string initiallyOpen; // used when returning from game (used by GameOverScreen)

    private void Start()
    {
        if (menuMixer)
        {
            menuMixer.TransitionTo(0f);
        }

        ScreenManager.OnceActive.Subscribe(screenManager =>
        {
            if (!string.IsNullOrEmpty(initiallyOpen))
            {
                screenManager.OpenPanel(initiallyOpen);
                // Cleared after use, so later menu loads fall back to the main menu unless a
                // caller sets it again.
                initiallyOpen = null;
                return;
            }

            screenManager.OpenPanel(mainMenuScreen);
        }).AddTo(this);
    }
}
