/*
 * Plays a sound when the animator enters the state this behaviour is attached to. A ButtonSounds
 * component on the animator's object replaces the configured id with its pressedAudioId; a null or
 * empty id plays nothing.
 */
using UnityEngine;

public class PlayAudioOnEnter : StateMachineBehaviour
{
    [SerializeField] private string m_AudioId;     // name of fx to play
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		string id = m_AudioId;
		ButtonSounds btnSound = animator.GetComponent<ButtonSounds> ();
		if (btnSound != null) {
			id = btnSound.pressedAudioId;
		}
		if (!string.IsNullOrEmpty (id)) {
            Debug.Log ("Playing audio on enter: " + id);
			AudioController.Play (id);
		}
	}
}
