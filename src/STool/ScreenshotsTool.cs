/*
 * Captures screenshots of the running game, once per enabled resolution and, when a
 * LanguageAdapter is present, once per language, writing each PNG to a folder built from the
 * output path, language name and resolution name. A hotkey polled in Update or a direct call to
 * Capture starts one coroutine, which is the only capture allowed at a time. That coroutine first
 * saves the game's state and freezes time, then resizes the game view, renders and saves frames,
 * and finally restores resolution, time scale, animator modes and canvas modes in that order. The
 * backup fields are written by BackupState and read back by the restore methods, so they only hold
 * valid values while a capture runs.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
* Usage:
*		No need for manual setup, just press the configured hotkey (by default "Shift + Space")
* 		during gameplay to capture a deluxe screenshot.
* 
* 		You can also call the Capture() function (on the singleton instance) from any other script
* 		to take a screenshot from code, as in, for example:
* 
* 		ScreenshotsTool.Instance.Capture();
* 
*/

namespace STool
{
	public class ScreenshotsTool : MonoBehaviour
	{
		/// <summary>
		/// Stays null until the first Awake runs, so log text built before that has no class name
		/// in it.
		/// </summary>
		private static string className = null;
		private static string settingsClassName = null;

		private static ScreenshotsTool instance = null;
		public static ScreenshotsTool Instance
		{
			get
			{
				// allow the object to be created from code!
				if (instance == null)
				{
					// Adding the component in the constructor runs Awake at once, which sets
					// instance and className before the log line and the return below.
					GameObject go = new GameObject(typeof(ScreenshotsTool).Name, typeof(ScreenshotsTool));
					Debug.Log(className + " object created as " + go.name);
				}
				return instance;
			}
		}

		private enum LogMode { None, Error, Warning, All };

		[SerializeField] private ScreenshotsToolSettings settings;
		[SerializeField] private LogMode logMode;
		/// <summary>
		/// Non-null exactly while a capture runs; Update and Capture use it as the busy flag.
		/// </summary>
		private Coroutine mainCoroutine = null;
		private ResolutionAdapter resolutionAdapter = null;
		private LanguageAdapter languageAdapter = null;
		private Camera overlayCamera = null;
		private int captureCount = 0;

		private Camera[] gameCameras = null;
		private float gameTimeScale;
		/// <summary>
		/// The tool's own Resolution type (it has Name, Width, Height and Use), unlike
		/// screenResolution below.
		/// </summary>
		private Resolution windowResolution;
		private UnityEngine.Resolution screenResolution;
		private bool userFullScreen = false;
		private Dictionary<Animator, AnimatorUpdateMode> animators = null;
		private List<Canvas> overlayCanvases = null;

		void Awake()
		{
			// Make the object persist
			if (instance != null)
			{
				Destroy(gameObject);
				return;
			}

			instance = this;
			DontDestroyOnLoad(gameObject);

			className = typeof(ScreenshotsTool).Name;
			settingsClassName = typeof(ScreenshotsToolSettings).Name;

			// Load the configuration
			if (settings == null)
			{
				LogMessage("Settings not configured, trying to load from resources", LogMode.All);
				// Only the first asset found is used; the rest are reported below.
				var settings_ = Resources.LoadAll<ScreenshotsToolSettings>("");
				if (settings_.Length == 0)
				{
					// Empty arrays and an empty path stand for "use the defaults" in
					// IsKeysCombinationPressed, MainCoroutine and CaptureFrame.
					settings = ScriptableObject.CreateInstance<ScreenshotsToolSettings>();

					settings.Resolutions = new Resolution[0];
					settings.KeysCombination = new KeyCode[0];
					settings.Path = "";

					LogMessage("No " + settingsClassName + " asset was not found in Resources, using default configuration.", LogMode.Warning);
				}
				else
				{
					settings = settings_[0];
					if (settings_.Length > 1)
					{
						LogMessage("Multiple " + settingsClassName + "assets found in Resources, using: " + settings.name, LogMode.Warning);
					}
				}
			}
			else
			{
				LogMessage("Using "+settings.name+" settings asset", LogMode.All);
			}

			if (settings.Resolutions.Length == 0)
				LogMessage("Resolutions for capture is empty. The current resolution will be used.", LogMode.Warning);
			if (settings.KeysCombination.Length == 0)
				LogMessage("KeyCombination for capture is empty. The default keys combination will be used (Shift+Space).", LogMode.Warning);
			if (settings.Path.Length == 0)
				LogMessage("Path for capture is empty. The default path will be used (Screenshots subfolder at the root folder).", LogMode.Warning);

			// Create an overlay camera for static UI
			GameObject cameraGO = new GameObject("overlayCamera", typeof(Camera));
			DontDestroyOnLoad(cameraGO);
			overlayCamera = cameraGO.GetComponent<Camera>();
			// Clearing only depth lets this camera draw the UI layer on top of what the game
			// cameras already rendered.
			overlayCamera.clearFlags = CameraClearFlags.Depth;
			overlayCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
			// Stays inactive until BackupState turns it on for a capture.
			cameraGO.SetActive(false);
			cameraGO.transform.Translate(5000.0f, 0.0f, 0.0f);

			animators = new Dictionary<Animator, AnimatorUpdateMode>();
			overlayCanvases = new List<Canvas>();
		}

		void Start()
		{
			resolutionAdapter = GetComponent<ResolutionAdapter>();
			languageAdapter = GetComponent<LanguageAdapter>();
		}

		void Update()
		{
			if (mainCoroutine == null)
			{
				// Polled only when idle; while the keys are held, a new capture starts on the
				// first frame after the previous one ends.
				if(IsKeysCombinationPressed())
				{
					Capture();
				}
			}
		}

		private bool IsKeysCombinationPressed()
		{
			var keys = settings.KeysCombination;
			// The default needs LeftShift specifically; RightShift + Space does not trigger it.
			if(keys.Length == 0)
			{
				// Default keys
				keys = new KeyCode[2] { KeyCode.LeftShift, KeyCode.Space };
			}

			// check if the keys are pressed...
			foreach (KeyCode aKey in keys)
			{
				// Every key must be held at the same time; one key up is enough to fail.
				if (!Input.GetKey(aKey))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Ignored while a capture is running, whose backup of the game's state would be lost.
		/// </summary>
		public void Capture(Action callback = null)
		{
			// The callback runs only after all state has been restored.
			if (mainCoroutine == null)
				mainCoroutine = StartCoroutine(MainCoroutine(callback));
		}

		private IEnumerator MainCoroutine(Action callback)
		{
			// Backing up before freezing keeps the game's own time scale rather than zero.
			BackupState();
			FreezeTime();

			// Counted once per capture, so every file from this run shares the same number.
			captureCount++;

			Resolution[] resolutions = settings.Resolutions;

			// if we just use one, no need to iterate over the resolutions
			if (Application.isMobilePlatform || resolutions.Length == 0)
			{
				// Superscale 1 keeps the current window size as it is.
				yield return StartCoroutine(CaptureCoroutine(windowResolution, 1));
			}
			else
			{
				foreach (Resolution res in resolutions)
				{
					// Entries with too small a size, like those not in use, are skipped with no
					// capture.
					if(!res.Use)
					{
						continue;
					}

					if (res.Width < 10 || res.Height < 10)
					{
						LogMessage(res.Name + "'s width or height is less than 10. This resolution is not supported, so it'll be ignored.", LogMode.Warning);
						continue;
					}

					// Only cameras that render into a texture are switched off while the size
					// changes.
					ToggleCameras(false);
					// Realtime waits are needed because time scale is zero, so a scaled wait would
					// never end.
					yield return new WaitForSecondsRealtime(0.25f);

					int superSize = SetResolution(res);
					// One frame lets the new game view size take effect before cameras come back.
					yield return null;

					ToggleCameras(true);
					yield return null;

					yield return StartCoroutine(CaptureCoroutine(res, superSize));
				}

				ToggleCameras(false);
				yield return new WaitForSecondsRealtime(0.25f);

				ResetResolution();
				yield return null;

				ToggleCameras(true);
			}

			RestoreTime();
			RestoreAnimators();
			RestoreCanvases();

			// Cleared before the callback so the callback can start another capture.
			mainCoroutine = null;
			if (callback != null)
				callback();
		}

		private IEnumerator CaptureCoroutine(Resolution res, int superSize)
		{
			if (languageAdapter != null)
			{
				languageAdapter.Backup();

				for (int i = 0; i < languageAdapter.Count; i++)
				{
					languageAdapter.SetLanguage(i);
					LogMessage("Language changed to: " + languageAdapter.Current(), LogMode.All);
					// One frame lets the UI redraw in the new language before the frame is
					// captured.
					yield return null;

					CaptureFrame(res, superSize);
					yield return null;
				}

				LogMessage("Resetting language", LogMode.All);
				languageAdapter.Restore();
			}
			else
			{
				CaptureFrame(res, superSize);
			}

			yield return null;
		}

		private void BackupState()
		{
			windowResolution = GameViewAccess.GetCurrentSize();
			screenResolution = UnityEngine.Screen.currentResolution;
			userFullScreen = UnityEngine.Screen.fullScreen;

			gameTimeScale = Time.timeScale;

			// Read before the overlay camera is activated, so it is not part of the list
			// ToggleCameras works on.
			gameCameras = FindObjectsOfType<Camera>();

			// Store animator update modes and set them to Normal
			animators.Clear();
			Animator[] animatorsFound = FindObjectsOfType<Animator>();
			foreach (Animator animator in animatorsFound)
			{
				animators.Add(animator, animator.updateMode);
				// Normal mode follows the scaled time, so these animators stop while time scale is
				// zero.
				animator.updateMode = AnimatorUpdateMode.Normal;
			}

			// Enable the overlay camera
			overlayCamera.gameObject.SetActive(true);

			// Store overlay canvases from the scene and move them to the UI camera
			Canvas[] canvasesFound = UnityEngine.Object.FindObjectsOfType<Canvas>();
			overlayCanvases.Clear();
			foreach (Canvas canvas in canvasesFound)
			{
				// Only overlay canvases are moved, and RestoreCanvases turns just these back, so
				// canvases in other modes are left untouched.
				if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
				{
					overlayCanvases.Add(canvas);
					canvas.renderMode = RenderMode.ScreenSpaceCamera;
					canvas.worldCamera = overlayCamera;
				}
			}
		}

		private void FreezeTime()
		{
			Time.timeScale = 0.0f;
		}

		private void RestoreTime()
		{
			Time.timeScale = gameTimeScale;
		}

		private void ToggleCameras(bool state)
		{
			foreach (Camera camera in gameCameras)
			{
				if (camera.targetTexture != null)
				{
					camera.gameObject.SetActive(state);
				}
			}
		}

		private void RestoreAnimators()
		{
			foreach(var kvp in animators)
			{
				kvp.Key.updateMode = kvp.Value;
			}
		}

		private void RestoreCanvases()
		{
			foreach(var canvas in overlayCanvases)
			{
				canvas.renderMode = RenderMode.ScreenSpaceOverlay;
				canvas.worldCamera = null;
			}

			// Disable the overlay camera
			overlayCamera.gameObject.SetActive(false);
		}

		private int SetResolution(Resolution resolution)
		{
			LogMessage("Setting resolution to: " + resolution.ToString(), LogMode.All);

			// Forces windowed mode at 60 Hz and returns the supersampling factor that
			// CaptureScreenshot then uses.
			int superSize = GameViewAccess.SetSize(resolution, screenResolution, false, 60);

			if (resolutionAdapter != null)
			{
				resolutionAdapter.OnResolutionChanged(resolution);
			}

			return superSize;
		}

		private void ResetResolution()
		{
			LogMessage("Resetting resolution to: " + windowResolution.ToString(), LogMode.All);

			// Restores the user's full-screen flag and refresh rate that the capture sizes
			// overrode.
			GameViewAccess.SetSize(windowResolution, screenResolution, userFullScreen, screenResolution.refreshRate);

			if (resolutionAdapter != null)
			{
				resolutionAdapter.OnResolutionChanged(new Resolution(windowResolution.Width, windowResolution.Height));
			}
		}

		private void CaptureFrame(Resolution res, int superSize)
		{
			// With no language adapter the path gets a "." segment, e.g. "Screenshots/./HD".
			string langPath = ".";
			if (languageAdapter != null)
			{
				langPath = SanitizeForFileName(languageAdapter.Current());
			}

			string persistentRootPath = "";
			string folderPath = settings.Path;

			// Root subfolder if needed
			if (Application.isMobilePlatform || folderPath.Length == 0)
			{
				folderPath = "Screenshots";

				if (Application.isMobilePlatform)
				{
					// On mobile platforms CaptureScreenshot resolves relative names under
					// persistentDataPath, so the root is used only to create the folder.
					persistentRootPath = Application.persistentDataPath + "/";
				}
				else
				{
					if (Application.platform == RuntimePlatform.OSXPlayer)
					{
						// On macOS dataPath lies inside the app bundle, so two levels up is the
						// folder containing the .app.
						persistentRootPath = Application.dataPath + "/../../";
					}
					else if (Application.platform == RuntimePlatform.WindowsPlayer)
					{
						// On Windows dataPath is the game's data folder, so one level up is the
						// folder with the executable; other desktop cases keep a relative path.
						persistentRootPath = Application.dataPath + "/../";
					}
				}
			}

			// Resolution subfolder
			string resolutionPath = SanitizeForFileName(res.Name);
			// A name made only of characters that are removed or empty falls back to the
			// resolution's ToString text.
			if (resolutionPath.Length == 0)
			{
				resolutionPath = res.ToString();
			}

			// Complete path
			string path = string.Format("{0}/{1}/{2}", folderPath, langPath, resolutionPath);

			try
			{
				// Create output folder if it does not exists
				Directory.CreateDirectory(persistentRootPath + path);

				string filePath = Application.isMobilePlatform ? path : persistentRootPath + path;
				// E.g. Windows player, empty path, language "English", name "HD", third capture:
				// dataPath/../Screenshots/English/HD/<res>_3.png.
				string filename = string.Format("{0}/{1}_{2}.png", filePath, res.ToString(), captureCount);

				// Save the screenshot
				Application.CaptureScreenshot(filename, superSize);

				LogMessage("Saved image as: "+filename, LogMode.All);
			}
			catch (Exception e)
			{
				// A failed folder creation is logged and that frame is skipped; the capture goes
				// on.
				LogMessage(e.Message + "\n" + e.StackTrace, LogMode.Error);
			}
		}

		private void LogMessage(String message, LogMode mode)
		{
			// Works because the enum runs None, Error, Warning, All; logMode Warning prints Error
			// and Warning messages but not All ones.
			if (logMode >= mode)
			{
				switch (mode)
				{
					case LogMode.Error:
						Debug.LogError(message);
						break;

					case LogMode.Warning:
						Debug.LogWarning(message);
						break;

					case LogMode.All:
						Debug.Log(message);
						break;
				}
			}
		}

		// Replaces file path invalid characters
		private String SanitizeForFileName(String str)
		{
			foreach (char c in System.IO.Path.GetInvalidPathChars())
			{
				// Each invalid character becomes '-', e.g. "16/9" turns into "16-9".
				str = str.Replace(c, '-');
			}

			foreach (char c in System.IO.Path.GetInvalidFileNameChars())
			{
				str = str.Replace(c, '-');
			}

			return str;
		}
	}
}
