/*
 * Animator state behaviour that sends OnStateEnter and OnStateExit messages to the animator's
 * GameObject, each carrying the configured state name.
 */
using UnityEngine;

public class StateMachineEventTrigger : StateMachineBehaviour 
{
	[SerializeField]
	private string	m_StateName;
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// An empty name disables both messages. DontRequireReceiver means no error is raised if
		// nothing handles them.
		if (string.IsNullOrEmpty(m_StateName))
		{
			return;
		}
		
		animator.SendMessage("OnStateEnter", m_StateName, SendMessageOptions.DontRequireReceiver);
	}
	
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (string.IsNullOrEmpty(m_StateName))
		{
			return;
		}
		
		animator.SendMessage("OnStateExit", m_StateName, SendMessageOptions.DontRequireReceiver);
	}
}
