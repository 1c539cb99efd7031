/*
 * Wraps a java.io.File so its path can be read as a C# string.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.java.io {
  // java.io.File
  public class File : Binding {
    public File(AndroidJavaObject java) : base(java) {}

    public string getPath() => java.Call<string>("getPath");
  }
}
