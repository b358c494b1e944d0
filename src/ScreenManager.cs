/*
 * Treats each direct child that has an Animator as a named panel and tracks one open panel,
 * driving an "Open" bool on its animator. OpenPanel activates the new panel, closes the current
 * one and saves the UI selection to restore on close. A coroutine deactivates a closed panel once
 * its animator reaches the "Closed" state. The first manager to run Start is published through
 * Active and OnceActive.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;

public class ScreenManager : MonoBehaviour
{
	static ScreenManager msActive;
	public static ScreenManager Active { get { return msActive; } }


	static AsyncSubject<ScreenManager> msOnBecomeActive;
	public static IObservable<ScreenManager> OnceActive 
	{
		get
		{
			// Callers that arrive before any manager starts share one AsyncSubject, which Start
			// fills and completes. Later callers get an observable that returns the active manager
			// at once.
			if (msActive != null)
			{
				return Observable.Return(msActive);
			}
			else
			{
				if (msOnBecomeActive == null)
				{
					msOnBecomeActive = new AsyncSubject<ScreenManager>();
				}
				return msOnBecomeActive;
			}
		}
	}

	private Animator m_Open;
	private int m_OpenParameterId;
	private GameObject m_PreviouslySelected;

	const string k_OpenTransitionName = "Open";
	const string k_ClosedStateName = "Closed";

	Dictionary<string,Animator> m_ScreensByName = new Dictionary<string,Animator>();

	Animator mPreviouslySelectedScreen;

	void Awake()
	{
		m_OpenParameterId = Animator.StringToHash(k_OpenTransitionName);

		for (int i = 0; i < transform.childCount; i++) {
			var panel = transform.GetChild(i);
			// Every child starts inactive. Animated children need unique names, since
			// Dictionary.Add throws on a repeated key.
			panel.gameObject.SetActive(false);

			var anim = panel.GetComponent<Animator>();
			if (anim != null)
			{
				m_ScreensByName.Add(panel.gameObject.name, anim);
			}
		}
	}

	void OnValidate()
	{
		foreach (var anim in GetComponentsInChildren<Animator>(true))
		{
			// Unscaled time lets panel animations run while Time.timeScale is 0.
			anim.updateMode = AnimatorUpdateMode.UnscaledTime;
		}
	}
	
	void Start()
	{
		if (msActive == null) {
			msActive = this;
			if (msOnBecomeActive != null)
			{
				msOnBecomeActive.OnNext(this);
				msOnBecomeActive.OnCompleted();
				msOnBecomeActive = null;
			}
		} else {
			// Only the first manager becomes Active; later ones log this and are not published.
			Debug.LogError ("[ScreenManager] warning: multiple screen managers active!");
		}
	}

	void OnDestroy()
	{
		if (msActive == this) {
			msActive = null;
		}
	}

	public Animator OpenPanel(string name)
	{
		Animator anim;
		if (!m_ScreensByName.TryGetValue(name, out anim)) {
			Debug.LogError("[ScreenManager] screen not found: " + name);
			return null;
		}
		OpenPanel (anim);
		return anim;
	}

	public void OpenPanel(Animator anim)
	{
		if (m_Open == anim) {
			return;
		}

		var cg = anim.GetComponent<CanvasGroup> ();
		if (cg != null) {
			cg.alpha = 0;
		}

		anim.gameObject.SetActive (true);
		// The selection is read before CloseCurrent restores the old panel's saved selection, and
		// it is kept for when this panel closes.
		var previouslySelected = EventSystem.current.currentSelectedGameObject;
		anim.transform.SetAsLastSibling();

		// Only one step is remembered, so repeated GoBackOneScreen calls switch back and forth
		// between the same two panels.
		mPreviouslySelectedScreen = m_Open;
		CloseCurrent();
		m_PreviouslySelected = previouslySelected;
		
		m_Open = anim;
		m_Open.SetBool(m_OpenParameterId, true);

        GameObject go = FindFirstEnabledSelectable(anim.gameObject);
		
		SetSelected(go);
	}

	public void GoBackOneScreen()
	{
		if (mPreviouslySelectedScreen == null) {
			Debug.LogError("tried to go back one screen, but no previous detected");
			return;
		}
		Debug.Log("Go back to screen:" + mPreviouslySelectedScreen.name);
		OpenPanel(mPreviouslySelectedScreen);
	}

	static GameObject FindFirstEnabledSelectable (GameObject gameObject)
	{
		GameObject go = null;
		var selectables = gameObject.GetComponentsInChildren<Selectable> (true);
		foreach (var selectable in selectables) {
			// Inactive children are searched too, but only an active, interactable Selectable is
			// picked; if none qualifies, the result is null.
			if (selectable.IsActive () && selectable.IsInteractable ()) {
				go = selectable.gameObject;
				break;
			}
		}
		return go;
	}

	public void CloseCurrent()
	{
		if (m_Open == null) {
			return;
		}
		
		m_Open.SetBool (m_OpenParameterId, false);
		SetSelected(m_PreviouslySelected);
		StartCoroutine(DisablePanelDeleyed(m_Open));
		m_Open = null;
	}

	IEnumerator DisablePanelDeleyed(Animator anim)
	{
		bool closedStateReached = false;
		bool wantToClose = true;
		// Polled each frame. The loop ends when the animator settles in Closed or when Open is set
		// true again. Only the first case deactivates the panel, so a panel reopened mid-close
		// stays active.
		while (!closedStateReached && wantToClose)
		{
			if (!anim.IsInTransition(0))
				closedStateReached = anim.GetCurrentAnimatorStateInfo(0).IsName(k_ClosedStateName);
			
			wantToClose = !anim.GetBool(m_OpenParameterId);
			
			yield return new WaitForEndOfFrame();
		}
		
		if (wantToClose) {
			anim.gameObject.SetActive(false);
		}
	}
	
	void SetSelected(GameObject go)
	{
		EventSystem.current.SetSelectedGameObject (go);
		
		StandaloneInputModule module = EventSystem.current.currentInputModule as StandaloneInputModule;
		// The selection is kept only for a StandaloneInputModule in button mode; with any other
		// module or mode it is cleared again.
		if (module != null && module.inputMode == StandaloneInputModule.InputMode.Buttons) { return; }
		
		EventSystem.current.SetSelectedGameObject(null);
	}
}
