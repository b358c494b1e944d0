/*
 * Wraps the transition animator. OnStateEnter runs one-shot callbacks by state name: onFadeToBlack
 * at "Black" and onComplete at "Idle", where the object may also deactivate. Each callback is
 * cleared after it runs, so it fires once per assignment.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class Transition : MonoBehaviour {

    public Action onFadeToBlack;
    public Action onComplete;

    public bool disableOnComplete   = true;

    void OnEnable() {
        // Unscaled time keeps the animation running even when the time scale is zero.
        GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
    }

    void OnStateEnter(string stateName) {
        if(stateName == "Black") {
            if(onFadeToBlack != null) {
                onFadeToBlack();
                onFadeToBlack = null;
            }
        } else if(stateName == "Idle") {
            if(onComplete != null) {
                onComplete();
                onComplete = null;
            }

            if(disableOnComplete) {
                gameObject.SetActive(false);
            }
        }
    }

    public void Continue() {
        GetComponent<Animator>().updateMode = AnimatorUpdateMode.Normal;
        GetComponent<Animator>().SetTrigger("Ready");
    }

    public void SetSkipToBlack(bool skipToBlack) {
        // Clears any trigger left from earlier use before setting the new choice.
        GetComponent<Animator>().ResetTrigger("SkipToBlack");
        if(skipToBlack) {
            GetComponent<Animator>().SetTrigger("SkipToBlack");
        }
    }
}
