// Stand-in for UnityEngine.Application, Screen and SystemInfo: values the host or a test sets.
using System;
using System.IO;

namespace UnityEngine
{
  public static class Application
  {
    static string sPersistentDataPath;

    /// <summary>
    /// Settable here, unlike Unity's read-only property; it defaults to a folder under the system
    /// temp path, which is created on every read.
    /// </summary>
    public static string persistentDataPath
    {
      get
      {
        if (sPersistentDataPath == null) sPersistentDataPath = Path.Combine(Path.GetTempPath(), "autobahn-data");
        Directory.CreateDirectory(sPersistentDataPath);
        return sPersistentDataPath;
      }
      set { sPersistentDataPath = value; }
    }
    public static string temporaryCachePath { get { string p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
    public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    public static string dataPath { get; set; } = AppContext.BaseDirectory;

    /// <summary>
    /// isEditor, isPlaying and platform are settable here, unlike Unity, where they are read-only;
    /// platform starts as Android whatever the host runs on.
    /// </summary>
    public static bool isEditor { get; set; }
    public static bool isPlaying { get; set; } = true;
    public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
    public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    public static int targetFrameRate { get; set; } = -1;
    public static string bundleIdentifier { get; set; } = "com.example.autobahn";
    public static bool isQuitting { get; private set; }
    public static string lastOpenedURL { get; private set; }

    internal static void Reset()
    {
      isQuitting = false; lastOpenedURL = null;
      platform = RuntimePlatform.Android; isEditor = false; systemLanguage = SystemLanguage.English;
    }

    /// <summary>
    /// Only records the URL and logs it; Unity opens it.
    /// </summary>
    public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("OpenURL: " + url); }

    public static void CaptureScreenshot(string filename, int superSize)
    {
      if (superSize < 1) superSize = 1;
      string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
      string dir = Path.GetDirectoryName(path);
      if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
      // Writes Png.Blank output sized to Screen.width and Screen.height times superSize, instead
      // of the rendered frame that Unity captures.
      File.WriteAllBytes(path, Png.Blank(Screen.width * superSize, Screen.height * superSize));
    }
  }

  public enum RuntimePlatform
  {
    OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11,
  }

  public enum SystemLanguage
  {
    Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
    Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
    Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25,
    Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33,
    Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39,
    Unknown = 42, Hungarian = 18
  }

  public static class SleepTimeout
  {
    public const int NeverSleep = -1;
    public const int SystemSetting = -2;
  }

  public static class Screen
  {
    public static int width { get; set; } = 1280;
    public static int height { get; set; } = 720;
    public static bool fullScreen { get; set; } = true;
    public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    public static Resolution currentResolution
    {
      get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
    }
    public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }
    public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
    {
      Screen.width = width; Screen.height = height; fullScreen = fullscreen;
    }
  }

  public static class SystemInfo
  {
    public static string deviceUniqueIdentifier { get; set; } = "stand-in-device-0001";
    public static int processorCount { get; set; } = Environment.ProcessorCount;
  }
}
