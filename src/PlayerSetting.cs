/*
 * MonoBehaviour whose Start and Update bodies are empty, so it has no runtime effect.
 */
using UnityEngine;

public class PlayerSetting : MonoBehaviour {
    
	void Start () {
	}

    void Update()
    {
    }
}
