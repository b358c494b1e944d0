using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The parts chosen for one car model: colour key, wheels key and power-up key. A null part means
/// "not chosen"; an empty power-up means "no power-up". Stored per model as JSON.
/// </summary>
[Serializable]
public struct CarConfiguration
{
    public string color;
    public string wheels;
    public string powerup;

    /// <summary>
    /// Null, empty or unreadable JSON gives an empty configuration.
    /// </summary>
    public static CarConfiguration FromJsonString(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return new CarConfiguration();
        }

        try
        {
            return JsonUtility.FromJson<CarConfiguration>(json);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return new CarConfiguration();
        }
    }

    public string ToJsonString()
    {
        return JsonUtility.ToJson(this);
    }

    /// <summary>
    /// Adds the chosen parts to analytics event parameters under "color", "wheels" and "powerup";
    /// parts not chosen are left out.
    /// </summary>
    public void AddToEventParams(Dictionary<string, object> eventParams)
    {
        if (!string.IsNullOrEmpty(color))
        {
            eventParams["color"] = color;
        }
        if (!string.IsNullOrEmpty(wheels))
        {
            eventParams["wheels"] = wheels;
        }
        if (!string.IsNullOrEmpty(powerup))
        {
            eventParams["powerup"] = powerup;
        }
    }
}
