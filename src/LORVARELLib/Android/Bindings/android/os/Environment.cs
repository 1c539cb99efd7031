/*
 * Gets a public external-storage directory, such as Downloads, as a java.io.File binding. The
 * static-class handle is disposed once the call returns, while the returned File stays with the
 * caller.
 */
using com.beltelor.LORVARELLib.Android.Bindings.java.io;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.os {
  // android.os.Environment; the public directories need storage permission.
  public static class Environment {
    public const string DIRECTORY_DOWNLOADS = "Download";

    public static File getExternalStoragePublicDirectory(string type) {
      using (var klass = new AndroidJavaClass("android.os.Environment"))
        return new File(klass.csjo("getExternalStoragePublicDirectory", type));
    }

    public static File getExternalStoragePublicDirectoryDownloads() => getExternalStoragePublicDirectory(DIRECTORY_DOWNLOADS);
  }
}
