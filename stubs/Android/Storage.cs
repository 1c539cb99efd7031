// Stand-in for Android's android.os.Environment public directories and java.io.File, on a folder of the host.
using System.IO;

namespace Android.android.os {
  public static class Environment {
    public const string DIRECTORY_DOWNLOADS = "Download";
    // Not Android API: the folder that plays the shared external storage; public directories are made inside it.
    public static string externalStorageDirectory;

    static Environment() => reset();
    internal static void reset() => externalStorageDirectory = Path.Combine(Path.GetTempPath(), "obrovia-sdcard");

    public static java.io.File getExternalStoragePublicDirectory(string type) =>
      new(Path.Combine(externalStorageDirectory, type));
  }
}

namespace Android.java.io {
  public class File {
    readonly string path;
    public File(string path) { this.path = path; }
    public string getPath() => path;
  }
}
