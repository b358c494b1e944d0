/*
 * Singleton that persists across scene loads and starts the screen transition. Awake keeps the
 * first instance and destroys later copies. StartTransition hands the fade-to-black callback and
 * skip flag to the Transition, then activates it. If a transition is already running, the request
 * is refused.
 */
using System;
using UnityEngine;

public class TransitionManager : MonoBehaviour {

    protected static TransitionManager msInstance;
    public  static TransitionManager Instance   { get { return msInstance; } }

    [SerializeField]
    private Transition m_Transition;

    void Awake() {
        if(msInstance != null) {
            Destroy(gameObject);
            return;
        }
        msInstance              = this;
        DontDestroyOnLoad(this);
    }

    void Start() {

    }

    void OnDestroy() {
        if(msInstance == this) {
            msInstance          = null;
        }
    }

    private void DoStartTransition(Action<Transition> onFadeOutToBlack, bool skipToBlack) {
        // A request that arrives while the transition object is active is only logged; its
        // callback never runs.
        if(m_Transition.gameObject.activeInHierarchy) {
            Debug.LogError("Transition already active!");
            return;
        }

        m_Transition.onFadeToBlack = 
            () => {
                if(onFadeOutToBlack != null) {
                    onFadeOutToBlack(m_Transition);
                }
            };
        m_Transition.SetSkipToBlack(skipToBlack);
        m_Transition.gameObject.SetActive(true);
    }

    public static void StartTransition(Action<Transition> onFadeOutToBlack, bool skipToBlack = false) {
        if(msInstance != null) {
            msInstance.DoStartTransition(onFadeOutToBlack, skipToBlack);
        } else if(onFadeOutToBlack != null) {
            Debug.Log("[TransitionManager] TransitionManager instance not set");
            onFadeOutToBlack(null);
        }
    }
}
