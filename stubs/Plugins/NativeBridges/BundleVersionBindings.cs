// Stand-in for BundleVersionBindings (native bridge to the app bundle): values the host or a test sets.
using UnityEngine;

public static class BundleVersionBindings
{
  static string sFilesDir;

  public static string BundleVersion { get; set; } = "1.0";
  public static bool IsDeviceTV { get; set; } = false;

  /// <summary>The app's files folder; Application.persistentDataPath unless the host sets another.</summary>
  public static string FilesDir
  {
    get { return sFilesDir ?? Application.persistentDataPath; }
    set { sFilesDir = value; }
  }
}
