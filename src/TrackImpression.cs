/*
 * Sends the named analytics event each time the object is enabled, unless no name is set.
 */
using UnityEngine;

public class TrackImpression : MonoBehaviour {

    public string eventName;

    void OnEnable() {
        if(string.IsNullOrEmpty(eventName)) { return; }
        AnalyticsProvider.CustomEvent(eventName);
    }

}
