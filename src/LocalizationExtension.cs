/*
 * Adds l() extension shortcuts that look up localized strings through Localize, and checks whether
 * a language belongs to a fixed list.
 */
using UnityEngine;
using System;

public static class LocalizationExtension
{

	static readonly SystemLanguage[] critLangs = {
		SystemLanguage.Arabic,
		SystemLanguage.Thai,
		SystemLanguage.Russian,
		SystemLanguage.Korean,
		SystemLanguage.Japanese,
		SystemLanguage.Indonesian,
	};

	/// <summary>
	/// The object is ignored; the key is looked up in the default file.
	/// </summary>
	public static string l(this UnityEngine.Object o, string key)
	{
		return Localize.getLocalizedString(key);
	}

	public static string l(this string key)
	{
		return Localize.getLocalizedString(key);
	}

	public static string l(this string key, string file)
	{
		return Localize.getLocalizedString(file, key, true);
	}

	public static bool isCriticalLanguage(SystemLanguage lang)
	{
		bool res = false;
		// The loop stops as soon as a match sets res.
		for (int i = 0; i < critLangs.Length && !res; ++i)
		{
			if (critLangs[i] == lang)
			{
				res = true; 
			}
		}
		return res;
	}

}
