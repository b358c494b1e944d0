/*
 * Reads and writes one string under a single PlayerPrefs key fixed at construction.
 */
using UnityEngine;

public class PlayerPrefsSaveProvider : ILocalSaveProvider
{
    private string mPlayerPrefsKey;
    
    public PlayerPrefsSaveProvider(string key)
    {
        mPlayerPrefsKey = key;
    }

    public string ReadData()
    {
        // PlayerPrefs.GetString returns an empty string when the key was never set.
        return PlayerPrefs.GetString(mPlayerPrefsKey);
    }

    public void WriteData(string data)
    {
        PlayerPrefs.SetString(mPlayerPrefsKey, data);
    }
}
