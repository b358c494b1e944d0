using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Typed reads from option dictionaries and decoded JSON (Dictionary&lt;string, object&gt;,
/// Hashtable, any IDictionary). A null dictionary, a missing key or a value of the wrong kind
/// gives the default. JSON numbers arrive as doubles, so numbers are converted, not cast.
/// </summary>
public static class DictionaryExtensions {

    private static object GetValue(IDictionary dict, string key) {
        if (dict == null || key == null || !dict.Contains(key)) {
            return null;
        }
        return dict[key];
    }

    public static string GetString(this IDictionary dict, string key, string defaultValue = null) {
        object value = GetValue(dict, key);
        if (value == null) {
            return defaultValue;
        }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static float GetFloat(this IDictionary dict, string key, float defaultValue) {
        object value = GetValue(dict, key);
        if (value == null) {
            return defaultValue;
        }
        try {
            return Convert.ToSingle(value, CultureInfo.InvariantCulture);
        } catch (Exception) {
            return defaultValue;
        }
    }

    public static int GetInt(this IDictionary dict, string key, int defaultValue) {
        object value = GetValue(dict, key);
        if (value == null) {
            return defaultValue;
        }
        try {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        } catch (Exception) {
            return defaultValue;
        }
    }

    /// <summary>
    /// The dictionary under key, or null when there is none. A nested Hashtable is copied into a
    /// new Dictionary&lt;string, object&gt;.
    /// </summary>
    public static Dictionary<string, object> GetDictionary(this IDictionary dict, string key) {
        object value = GetValue(dict, key);
        var result = value as Dictionary<string, object>;
        if (result != null) {
            return result;
        }
        var other = value as IDictionary;
        if (other == null) {
            return null;
        }
        result = new Dictionary<string, object>();
        foreach (DictionaryEntry entry in other) {
            result[entry.Key.ToString()] = entry.Value;
        }
        return result;
    }

    /// <summary>
    /// The list under key; an empty list when there is none, so callers can iterate it directly.
    /// </summary>
    public static IList GetList(this IDictionary dict, string key) {
        var list = GetValue(dict, key) as IList;
        if (list == null) {
            return new List<object>();
        }
        return list;
    }

    public static bool HasAllKeys(this IDictionary dict, params string[] keys) {
        if (dict == null) {
            return false;
        }
        foreach (var key in keys) {
            if (key == null || !dict.Contains(key)) {
                return false;
            }
        }
        return true;
    }
}
