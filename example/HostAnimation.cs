using UnityEngine;

namespace Example
{
	// The animator controllers and clips of the project are assets the stand-in does not play. These
	// small components do their part where the scripts wait on it: they enter the states the
	// controller would enter and raise the animation events the clips hold. Each sits beside the
	// Animator it drives and is added after it.

	/// <summary>
	/// A ScreenManager panel's controller: the "Open" bool leads to the state "Open", its absence
	/// to "Closed" (which ScreenManager waits for before it hides the panel).
	/// </summary>
	public class PanelAnimator : MonoBehaviour
	{
		static readonly int ksOpen = Animator.StringToHash("Open");

		void Update()
		{
			Animator animator = GetComponent<Animator>();
			animator.Play(animator.GetBool(ksOpen) ? "Open" : "Closed");
		}
	}

	/// <summary>
	/// A canvas whose show clip plays when it is enabled and raises showEvent at its end, and whose
	/// hide clip (entered by the script) raises hideEvent at its end.
	/// </summary>
	public class ClipEvents : MonoBehaviour
	{
		public string showState = "PanelShow";
		public string showEvent = "OnShownAnimationCompleted";
		public string hideState = "PanelHide";
		public string hideEvent = "Disable";

		private int mState;
		private bool mRaised;

		void OnEnable()
		{
			GetComponent<Animator>().Play(showState, 0, 0.0f);
			mState = 0;
		}

		void Update()
		{
			AnimatorStateInfo info = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
			if (info.fullPathHash != mState)
			{
				mState = info.fullPathHash;
				mRaised = false;
			}
			if (mRaised || info.normalizedTime < 1.0f)
			{
				return;
			}
			mRaised = true;
			if (info.IsName(showState))
			{
				SendMessage(showEvent, SendMessageOptions.DontRequireReceiver);
			}
			else if (info.IsName(hideState))
			{
				SendMessage(hideEvent, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// The screen fade's controller: FadeOut (skipped by the "SkipToBlack" trigger), Black until the
	/// "Ready" trigger, FadeIn, Idle. Entering Black and Idle runs the state scripts
	/// (StateMachineEventTrigger) the controller holds there.
	/// </summary>
	public class TransitionAnimator : MonoBehaviour
	{
		public StateMachineEventTrigger blackState;
		public StateMachineEventTrigger idleState;

		void OnEnable()
		{
			Animator animator = GetComponent<Animator>();
			if (animator.GetBool("SkipToBlack"))
			{
				Enter(animator, "Black", blackState);
			}
			else
			{
				animator.Play("FadeOut", 0, 0.0f);
			}
		}

		void Update()
		{
			Animator animator = GetComponent<Animator>();
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
			if (info.IsName("FadeOut") && info.normalizedTime >= 1.0f)
			{
				Enter(animator, "Black", blackState);
			}
			else if (info.IsName("Black") && animator.GetBool("Ready"))
			{
				animator.Play("FadeIn", 0, 0.0f);
			}
			else if (info.IsName("FadeIn") && info.normalizedTime >= 1.0f)
			{
				Enter(animator, "Idle", idleState);
			}
		}

		static void Enter(Animator animator, string state, StateMachineEventTrigger script)
		{
			animator.Play(state, 0, 0.0f);
			script.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
		}
	}
}
