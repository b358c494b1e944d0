using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public static class Utils {

    /// <summary>
    /// Builds a dictionary from alternating keys and values, e.g. { "a", 1, "b", 2 }. A trailing key
    /// without a value is ignored.
    /// </summary>
    public static Dictionary<string, object> CreateDictionary(object[] keysAndValues) {
        var result = new Dictionary<string, object>();
        if (keysAndValues == null) {
            return result;
        }
        for (int i = 0; i + 1 < keysAndValues.Length; i += 2) {
            result[keysAndValues[i].ToString()] = keysAndValues[i + 1];
        }
        return result;
    }

    /// <summary>
    /// Splits a comma-separated string into a list of its trimmed entries; "a, b" gives "a" and
    /// "b". Null or empty gives an empty list.
    /// </summary>
    public static IList CreateList(string commaSeparated) {
        var result = new List<string>();
        if (string.IsNullOrEmpty(commaSeparated)) {
            return result;
        }
        foreach (var entry in commaSeparated.Split(',')) {
            result.Add(entry.Trim());
        }
        return result;
    }

    /// <summary>
    /// The file:// URL of a local path, with the characters a URL cannot hold escaped.
    /// </summary>
    public static string PathToFileUrl(string path) {
        return new Uri(Path.GetFullPath(path)).AbsoluteUri;
    }
}
