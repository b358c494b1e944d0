/*
 * Keeps a global registry of root scene objects keyed by object name, so code can reach them and
 * their children without scene references. Awake registers in play mode, OnDestroy unregisters,
 * and lookups throw instead of returning null.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnchoredObject : MonoBehaviour {
    private static Dictionary<string, GameObject> msObjects = new Dictionary<string, GameObject>();
    private string mPath;
    
    private void Awake() {
        mPath = gameObject.name;
        if(transform.parent != null) {
            Debug.LogError("Anchored objects must be root objects!");
        }
        if (Application.isPlaying) {
            msObjects[mPath] = gameObject;
        }
    }

    /// <summary>
    /// Removes the entry only if it still points to this object, so destroying an earlier
    /// same-named object does not unregister a later one.
    /// </summary>
    private void OnDestroy() {
        GameObject owner;
        if (Application.isPlaying && msObjects.TryGetValue(mPath, out owner) && owner == gameObject) {
            msObjects.Remove(mPath);
        }
    }

    /// <summary>
    /// Throws if nothing is registered under the name or the registered object has been destroyed.
    /// </summary>
    public static GameObject FindAnchorGameObject(string anchorName) {
        GameObject obj = null;
        msObjects.TryGetValue(anchorName, out obj);
        if (obj == null) {
            throw new System.Exception("Cannot find global anchor object with name: " + anchorName);
        }
        return obj;
    }

    public static T FindAnchor<T>(string anchorName) {
        var obj = FindAnchorGameObject(anchorName);
        return obj.AssertComponent<T>();
    }

    public static GameObject FindObject(string anchorName, string childName) {
        var anchor = FindAnchorGameObject(anchorName);
        var t = anchor.transform.Find(childName);
        if (t == null) {
            throw new System.Exception("Cannot find child object " + childName + " in anchor object " + anchorName);
        }
        return t.gameObject;
    }

    public static T FindObject<T>(string anchorName, string childName) {
        var obj = FindObject(anchorName, childName);
        return obj.AssertComponent<T>();
    }
}
