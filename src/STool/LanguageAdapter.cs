using System;
using System.Collections.Generic;
using UnityEngine;

namespace STool
{
	/// <summary>
	/// Put beside the ScreenshotsTool to capture every language the game ships: the languages are
	/// those with a default strings file under Resources (see LocalizationSettings), switched through
	/// Localize, and the LocalizedText labels on screen are refreshed after each switch.
	/// </summary>
	public class LanguageAdapter : MonoBehaviour
	{
		private List<string> mLanguages = null;
		private string mBackup = null;

		/// <summary>
		/// Language codes that have a default strings file, in SystemLanguage order.
		/// </summary>
		private List<string> Languages
		{
			get
			{
				if (mLanguages == null)
				{
					mLanguages = new List<string>();
					foreach (SystemLanguage lang in Enum.GetValues(typeof(SystemLanguage)))
					{
						string code = Localize.convertSystemLangToCode(lang);
						if (mLanguages.Contains(code))
						{
							continue;
						}
						string path = LocalizationSettings.GENERAL_PATH + code + "/" + LocalizationSettings.DEFAULT_LANG_FILE;
						if (Resources.Load(path) != null)
						{
							mLanguages.Add(code);
						}
					}
				}
				return mLanguages;
			}
		}

		public int Count
		{
			get { return Languages.Count; }
		}

		/// <summary>
		/// Remembers the language in use, for Restore.
		/// </summary>
		public void Backup()
		{
			mBackup = Localize.getLangCode();
		}

		public void SetLanguage(int index)
		{
			ApplyLanguage(Languages[index]);
		}

		/// <summary>
		/// Code of the language in use, e.g. "en".
		/// </summary>
		public string Current()
		{
			return Localize.getLangCode();
		}

		/// <summary>
		/// Goes back to the language saved by Backup.
		/// </summary>
		public void Restore()
		{
			if (mBackup != null)
			{
				ApplyLanguage(mBackup);
			}
		}

		private void ApplyLanguage(string code)
		{
			Localize.setLanguageCode(code);

			foreach (LocalizedText text in FindObjectsOfType<LocalizedText>())
			{
				text.UpdateText();
			}
		}
	}
}
