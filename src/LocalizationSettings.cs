/*
 * Holds the folder, default file and language used to build resource paths such as
 * Localization/en/Default.
 */
using UnityEngine;

public class LocalizationSettings {

	public static string GENERAL_PATH = "Localization/";
	public static string DEFAULT_LANG_FILE = "Default";
	public static string DEFAULT_LANGUAGE = "en";
}
