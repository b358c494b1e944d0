// Stand-in for MicroJSON (an old MiniJSON-style decoder of public code): hands on to Newtonsoft.Json
// and gives JSON objects as Hashtable, arrays as ArrayList, numbers as double.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class MicroJSON
{
  /// <summary>
  /// Decodes one JSON value: objects become Hashtable, arrays ArrayList, every number double,
  /// strings string (never dates), true/false bool, null null. Invalid JSON gives null.
  /// </summary>
  public static object jsonDecode(char[] json)
  {
    if (json == null) return null;
    try
    {
      using (var reader = new JsonTextReader(new StringReader(new string(json))))
      {
        reader.DateParseHandling = DateParseHandling.None;
        reader.FloatParseHandling = FloatParseHandling.Double;
        JToken token = JToken.ReadFrom(reader);
        // anything but whitespace after the value makes the text invalid
        while (reader.Read())
        {
          if (reader.TokenType != JsonToken.Comment) return null;
        }
        return Convert(token);
      }
    }
    catch (JsonException)
    {
      return null;
    }
  }

  static object Convert(JToken token)
  {
    switch (token.Type)
    {
      case JTokenType.Object:
        var table = new Hashtable();
        foreach (JProperty p in ((JObject)token).Properties()) table[p.Name] = Convert(p.Value);
        return table;
      case JTokenType.Array:
        var list = new ArrayList();
        foreach (JToken item in (JArray)token) list.Add(Convert(item));
        return list;
      case JTokenType.Integer:
      case JTokenType.Float:
        object number = ((JValue)token).Value;
        if (number is BigInteger big) return (double)big;
        return System.Convert.ToDouble(number, CultureInfo.InvariantCulture);
      case JTokenType.String:
        return (string)token;
      case JTokenType.Boolean:
        return (bool)token;
      case JTokenType.Null:
      case JTokenType.Undefined:
        return null;
      default:
        return ((JValue)token).Value;
    }
  }
}
