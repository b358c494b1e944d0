/*
 * Turns localization tokens into strings, first from a server Hashtable stored under "Strings" in
 * GameVars and otherwise from text assets under Resources. A file is loaded once per language: the
 * default-language asset is parsed first, then the current language's asset is parsed into the
 * same map and overrides matching keys, so untranslated keys show default text. The language code
 * comes from the system language the first time a file loads, and setLanguageCode clears the cache
 * so the next lookup reloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Localize {

	/// <summary>
	/// Marks that no language has been chosen yet; loadLocalizationFile replaces it with the system
	/// language.
	/// </summary>
	const string UNDEFINED = "none";

	const string SEPARATOR = "=";
	const string COMA = "\"";


	/// <summary>
	/// Forces the default file to load, which is where an undefined code gets set from the system
	/// language.
	/// </summary>
	public static string getLangCode(){
		chackForFile(LocalizationSettings.DEFAULT_LANG_FILE);
		return _langCode;	
	}
	

	public static string getLocalizedString(string token){
		return getLocalizedString(LocalizationSettings.DEFAULT_LANG_FILE, token, true);
	}



	/// <summary>
	/// Gets the localized string.
	/// </summary>
	/// <returns>The localized string.</returns>
	/// <param name="file">File.</param>
	/// <param name="token">Token.</param>
	/// <param name="returnTokenIfNotFound">If set to <c>true</c> return token if not found.</param>
	public static string getLocalizedString(string file, string token, bool returnTokenIfNotFound = true){	


		if (string.IsNullOrEmpty(file))
			file = LocalizationSettings.DEFAULT_LANG_FILE;

		//Find current localization in server response
		Hashtable localizationStrings = GameVars.GetObject("Strings") as Hashtable;
		// The server table is used only when it has an entry for the requested file.
		if(localizationStrings != null && localizationStrings.ContainsKey(file)){
			bool useServerLocalization = false;

			string serverLocalizationLang;
			// When the server marks its strings with a language other than the current one, they
			// are ignored and the local files are used.
			if(localizationStrings.ContainsKey("_lang")){
				serverLocalizationLang = localizationStrings["_lang"] as string;
				if(serverLocalizationLang != null && serverLocalizationLang != getLangCode()) //server response language differs from the real selected language
					useServerLocalization = true;
			}

			Hashtable currentLanguageStrings = localizationStrings[file] as Hashtable;				
			if(!useServerLocalization && currentLanguageStrings != null && currentLanguageStrings.ContainsKey(token)){

				string res = currentLanguageStrings[token] as string;
				// A value that is not a string falls through to the local files.
				if(res != null)  //if we found the right string in the server response
					return res;										
			}			
		}
		
		//Didn't find the right string in the server response
		chackForFile (file); //forced access localized file 

		// A file that failed to load is absent from files, so the lookup ends with the token or
		// null.
		if (files.ContainsKey (file) && files[file].ContainsKey (token)) {
			return files [file] [token];
		}
		if (returnTokenIfNotFound) {
						return token;
		}
		return null;

	}

	public static void setLanguageCode(string code){
		_langCode = code;
		// Clearing the cache makes every file reload in the new language on its next lookup; the
		// server table is left unchanged.
		files.Clear ();
	}

	

	public static string convertSystemLangToCode(SystemLanguage lang){
		switch (lang) {
		case SystemLanguage.Afrikaans:
			return "af";
		case SystemLanguage.Arabic:
			return "ar";
		case SystemLanguage.Basque:
			return "eu";
		case SystemLanguage.Belarusian:
			return "be";
		case SystemLanguage.Bulgarian:
			return "bg";
		case SystemLanguage.Catalan:
			return "ca";
		case SystemLanguage.Chinese:
			return "zh"; //zh-cn
		case SystemLanguage.Czech:
			return "cs";
		case SystemLanguage.Danish:
			return "da";
		case SystemLanguage.Dutch:
			return "nl";
		case SystemLanguage.English:
			return "en";
		case SystemLanguage.Estonian:
			return "et";
		case SystemLanguage.Faroese:
			return "fo";
		case SystemLanguage.Finnish:
			return "fi";
		case SystemLanguage.French:
			return "fr";
		case SystemLanguage.German:
			return "de";
		case SystemLanguage.Greek:
			return "el";
		case SystemLanguage.Hebrew:
			return "he";
		case SystemLanguage.Hungarian:
			return "hu";
		case SystemLanguage.Icelandic:
			return "is";
		case SystemLanguage.Indonesian:
			return "id";
		case SystemLanguage.Italian:
			return "it";
		case SystemLanguage.Japanese:
			return "ja";
		case SystemLanguage.Korean:
			return "ko";
		case SystemLanguage.Latvian:
			return "lv";
		case SystemLanguage.Lithuanian:
			return "lt";
		case SystemLanguage.Norwegian:
			return "no";
		case SystemLanguage.Polish:
			return "pl";
		case SystemLanguage.Portuguese:
			return "pt";
		case SystemLanguage.Romanian:
			return "ro";
		case SystemLanguage.Russian:
			return "ru";
		case SystemLanguage.SerboCroatian:
			return "sh";
		case SystemLanguage.Slovak:
			return "sk";
		case SystemLanguage.Slovenian:
			return "sl";
		case SystemLanguage.Spanish:
			return "es";
		case SystemLanguage.Swedish:
			return "sv";
		case SystemLanguage.Thai:
			return "th";
		case SystemLanguage.Turkish:
			return "tr";
		case SystemLanguage.Ukrainian:
			return "uk";
		case SystemLanguage.Vietnamese:
			return "vi";
		// Unknown maps to English directly; any language not listed falls back to
		// DEFAULT_LANGUAGE.
		case SystemLanguage.Unknown:
			return "en";
		default:
			return LocalizationSettings.DEFAULT_LANGUAGE;
		}
	}
	public static string langCode {
		get {
			return _langCode;
		}
	}

	/// <summary>
	/// Cache from file name to its key-value map, holding default strings overlaid with the current
	/// language's strings.
	/// </summary>
	public static Dictionary<string, Dictionary<string, string>> files = new Dictionary<string, Dictionary<string, string>>();

	static string _langCode = UNDEFINED;

	static void chackForFile(string file){
		if (!files.ContainsKey(file)) {
			loadLocalizationFile(file);
		}
	}

	static void loadLocalizationFile(string file){	

		if (_langCode.Equals(UNDEFINED)) {
			_langCode = convertSystemLangToCode(Application.systemLanguage);
		}

		// For the default file this builds Localization/en/Default, and for Russian the second
		// load below uses Localization/ru/Default.
		string path = LocalizationSettings.GENERAL_PATH + LocalizationSettings.DEFAULT_LANGUAGE + "/" + file;     
		TextAsset res = Resources.Load(path) as TextAsset;
		// Without the default asset nothing is cached, so every later lookup of this file tries to
		// load it again.
		if (res == null) {
			Debug.Log("Default language localization file not found: "+file);
			return;
		}
		loadLanguageAsset (file, res, path);

		// A missing translation leaves the default strings cached, so lookups show default text.
		if (_langCode != LocalizationSettings.DEFAULT_LANGUAGE) {
			path = LocalizationSettings.GENERAL_PATH + _langCode + "/" + file;
			res = Resources.Load(path) as TextAsset;
			if (res == null) {
				Debug.Log ("Language with code " + _langCode + " not found. Default Language will be used");
				return;
			}
			loadLanguageAsset (file, res, path);
		}
	}

	static void loadLanguageAsset(string file, TextAsset asset, string filename){
		Dictionary<string, string> baseStrings = null;
		// Passing the existing map makes the parser write into it, so translated keys replace
		// default ones and the others stay.
		if (files.ContainsKey (file)) {
			baseStrings = files[file];
		} 
		files [file] = parseLanguageAsset (filename, asset.text, baseStrings);
	}

	//Returns index of the last whitespace before data end or range idx's
	static int LastIndexOfWhitespace(string data, int startIdx = 0) {
		// Scans forward from startIdx and returns the index of the last character in the run of
		// whitespace there, or -1 when data[startIdx] is not whitespace; e.g. for the text of two
		// spaces then a quote, starting at 0 gives 1. The run can cross newlines.
		int len = data.Length;
		int idx = -1;
		for (int i = startIdx; i < len; ++i) {
			if (!Char.IsWhiteSpace(data[i]))
				break;
			idx = i;
		}
		return idx;
	}

	/// <summary>
	/// Parses lines of the form "key" = "value", with an optional trailing semicolon, into the map.
	/// Lines starting with // are skipped, and malformed lines are logged with file, line and
	/// column and then skipped. A string always ends at the next quote, so quotes cannot appear
	/// inside keys or values. E.g. the line   "hello" = "Hi"; stores hello as Hi.
	/// </summary>
	static Dictionary<string, string> parseLanguageAsset(string filename, string data, Dictionary<string, string> pBaseStrings = null)
	{
		int loop = 0;
		int lineNum = 0;
		int lineStart = 0;
		int lineEnd = -1;

		Dictionary<string, string> stringsResult = pBaseStrings ?? new Dictionary<string, string>();
		while (loop < data.Length) {
			// Each pass starts one past the previous newline; lineEnd starting at -1 makes the
			// first line start at 0.
			loop = lineEnd + 1;
			if (loop > data.Length)
				break;
			lineStart = loop;
			++lineNum;
			lineEnd = data.IndexOf('\n', loop);
			if (lineEnd == -1)
				lineEnd = data.Length;

			if ((lineEnd <= loop)) {
				//Empty Line, Skipping
				continue;
			}

		    int curr = loop;
		    // Lines starting with a quote or a slash are used as they are; other lines first skip
		    // their leading whitespace.
		    if (data[loop] != '\"' && data[loop] != '/') {
		        curr = LastIndexOfWhitespace(data, loop) + 1;

		        if (curr >= lineEnd || curr == 0) { 	//Line holds only whitespace, or starts with an unexpected symbol
		            continue;
		        }

		        //Next line
		        if (curr < loop) {
		            curr = loop;
		        }
		    }

			//Comment
			if (data[curr] == '/' && curr+1 < data.Length && data[curr+1] == '/') {
				continue;
			}

			//Find string
			if (data[curr] != '\"') {            
				Debug.LogError(String.Format("Unexpected symbol '{3}' in localization file {0}:{1}:{2}", 
					filename, lineNum, curr - lineStart+1, data[curr]));
				continue;
			}        
			// The closing quote of the key must lie on the same line.
			int strEnd = data.IndexOf('\"', curr+1);
			if (strEnd >= lineEnd || strEnd == -1) {
				Debug.LogError(String.Format("Missing end of string in localization file {0}:{1}", filename, lineNum));
				continue;
			}
			string key = data.Substring(curr+1, strEnd - curr - 1);        
		    
			//Find separator - last symbol in line must be "="		
			bool isOperator = false;
			loop = strEnd+1;
			// Only whitespace may appear between the key and the equals sign.
			for (; loop < lineEnd; ++loop) {
				if (data[loop] == '=') {
					isOperator = true;
					break;
				}				
				if (!Char.IsWhiteSpace(data[loop])) {
					Debug.LogError(String.Format("Unexpected symbol '{3}' in localization file {0}:{1}:{2}", 
						filename, lineNum, loop - lineStart+1, data[loop]));
					break;
				}
			}

			if (!isOperator) {
				Debug.LogError(String.Format("Unexpected end of line in localization file {0}:{1}", filename, lineNum));
				continue;
			}
			
			//Find value
			bool hasValue = false;
			loop++;
			for (; loop < lineEnd; ++loop) {
				if (data[loop] == '\"') {
					hasValue = true;
					break;
				}				
				if (!Char.IsWhiteSpace(data[loop])) {
					Debug.LogError(String.Format("Unexpected symbol '{3}' in localization file {0}:{1}:{2}", 
						filename, lineNum, loop - lineStart + 1, data[loop]));
					break;
				}
			}
			if (!hasValue) {
				Debug.LogError(String.Format("Unexpected end of line in localization file {0}:{1}", filename, lineNum));
				continue;
			}
			curr = loop;            
			strEnd = data.IndexOf('\"', curr+1);
			
			if (strEnd >= lineEnd || strEnd == -1) {
				Debug.LogError(String.Format("Missing end of string in localization file {0}:{1}", filename, lineNum));
				continue;
			}
			string value = data.Substring(curr+1, strEnd - curr - 1);        
			
			// A repeated key overwrites the earlier value, whether it came from the same file or
			// from the default file.
			stringsResult[key] = value;
			loop = strEnd + 1;
			if (loop < lineEnd && data[loop] == ';') { // semicolon for json-like format
			    loop++;
			}
		    // Only whitespace may follow the value; anything else is logged, but the pair has
		    // already been stored.
		    if (loop < lineEnd) {
                loop = LastIndexOfWhitespace(data, loop) + 1;
		        if (loop < lineEnd && loop != 0) {
		            Debug.LogError(String.Format("Unexpected symbol '{3}' in localization file {0}:{1}:{2}",
		                filename, lineNum, loop - lineStart + 1, data[loop]));
		        }
		    }
		}
		return stringsResult;
	}
}
