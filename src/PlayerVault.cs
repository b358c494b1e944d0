using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UniRx;

//-----------------------------------------------------------------------------
// PlayerVault
//-----------------------------------------------------------------------------
/// <summary>
/// Persistent key/value store for install ids, versions and the PlayerData properties, kept in a
/// file under Application.persistentDataPath. Changes stay in memory until Save writes them.
/// The file is read on the first access if Load has not run yet.
/// </summary>
public static class PlayerVault
{
	//---------------------------------------------------------------------
	// Statics
	//---------------------------------------------------------------------
	private static readonly string ksFileName = "PlayerVault.dat";
	// Set members are joined with this; CheckKey keeps it out of the members.
	private const char kSetSeparator = ',';

	private static Dictionary<string, string> msValues;
	private static bool msDirty;

	private static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, ksFileName); }
	}

	private static Dictionary<string, string> Values
	{
		get
		{
			if (msValues == null)
			{
				Load();
			}
			return msValues;
		}
	}

	//---------------------------------------------------------------------
	// Load / Save
	//---------------------------------------------------------------------
	/// <summary>
	/// Reads the file, replacing what is in memory; changes not saved yet are dropped.
	/// </summary>
	public static void Load()
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		string path = FilePath;

		try
		{
			if (File.Exists(path))
			{
				// One entry per line: key, a tab, value; both escaped (see Escape).
				foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
				{
					int tab = line.IndexOf('\t');
					if (tab < 0)
					{
						continue;
					}
					values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}

		msValues = values;
		msDirty = false;
	}

	/// <summary>
	/// Writes the store to its file. Without force, nothing is written unless a value changed since
	/// the last load or save.
	/// </summary>
	public static void Save(bool force)
	{
		Dictionary<string, string> values = Values;
		if (!force && !msDirty)
		{
			return;
		}

		StringBuilder sb = new StringBuilder();
		foreach (KeyValuePair<string, string> pair in values)
		{
			sb.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
		}

		try
		{
			File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
			msDirty = false;
		}
		catch (Exception e)
		{
			// Stays dirty, so the next Save tries again.
			Debug.LogException(e);
		}
	}

	//---------------------------------------------------------------------
	// Values
	//---------------------------------------------------------------------
	/// <summary>
	/// Null when the key was never set.
	/// </summary>
	public static string GetString(string key)
	{
		return GetString(key, null);
	}

	public static string GetString(string key, string defaultValue)
	{
		string value;
		if (Values.TryGetValue(key, out value))
		{
			return value;
		}
		return defaultValue;
	}

	/// <summary>
	/// A null value removes the key.
	/// </summary>
	public static void SetString(string key, string value)
	{
		string oldValue;
		bool exists = Values.TryGetValue(key, out oldValue);

		if (value == null)
		{
			if (exists)
			{
				Values.Remove(key);
				msDirty = true;
			}
		}
		else if (!exists || oldValue != value)
		{
			Values[key] = value;
			msDirty = true;
		}
	}

	public static long GetLong(string key, long defaultValue)
	{
		long value;
		string str = GetString(key);
		if (str != null && long.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		return defaultValue;
	}

	public static bool GetBool(string key, bool defaultValue)
	{
		string str = GetString(key);
		if (str == "1")
		{
			return true;
		}
		if (str == "0")
		{
			return false;
		}
		return defaultValue;
	}

	/// <summary>
	/// A set is stored as its members joined with ','; a stored empty set reads back empty, a
	/// missing key gives defaultValue.
	/// </summary>
	public static string[] GetSet(string key, string[] defaultValue)
	{
		string str = GetString(key);
		if (str == null)
		{
			return defaultValue;
		}
		if (str.Length == 0)
		{
			return new string[0];
		}
		return str.Split(kSetSeparator);
	}

	/// <summary>
	/// Throws unless key can be stored as a set member: not null or empty, and without ','.
	/// </summary>
	public static void CheckKey(string key)
	{
		if (string.IsNullOrEmpty(key) || key.IndexOf(kSetSeparator) >= 0)
		{
			throw new ArgumentException("[PlayerVault] Illegal key: " + (key == null ? "null" : "'" + key + "'"));
		}
	}

	/// <summary>
	/// Writes every later change of the property under key (not the value it has now). Supports
	/// long, bool, string and string[] (a set); a null value removes the key.
	/// </summary>
	public static void SubscribeToProperty<T>(ReactiveProperty<T> property, string key)
	{
		Type type = typeof(T);
		if (type != typeof(long) && type != typeof(bool) && type != typeof(string) && type != typeof(string[]))
		{
			throw new NotSupportedException("[PlayerVault] Unsupported property type " + type.Name + " for key " + key);
		}

		property.SkipLatestValueOnSubscribe().Subscribe(value => SetString(key, Encode(value)));
	}

	//---------------------------------------------------------------------
	// Private Methods
	//---------------------------------------------------------------------
	private static string Encode(object value)
	{
		if (value == null)
		{
			return null;
		}
		if (value is long)
		{
			return ((long)value).ToString(CultureInfo.InvariantCulture);
		}
		if (value is bool)
		{
			return (bool)value ? "1" : "0";
		}
		string[] set = value as string[];
		if (set != null)
		{
			foreach (string member in set)
			{
				CheckKey(member);
			}
			return string.Join(kSetSeparator.ToString(), set);
		}
		return (string)value;
	}

	private static string Escape(string str)
	{
		return str.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
	}

	private static string Unescape(string str)
	{
		if (str.IndexOf('\\') < 0)
		{
			return str;
		}

		StringBuilder sb = new StringBuilder(str.Length);
		for (int i = 0; i < str.Length; ++i)
		{
			char c = str[i];
			if (c == '\\' && i + 1 < str.Length)
			{
				++i;
				switch (str[i])
				{
				case 't': c = '\t'; break;
				case 'n': c = '\n'; break;
				case 'r': c = '\r'; break;
				default: c = str[i]; break;
				}
			}
			sb.Append(c);
		}
		return sb.ToString();
	}
}
