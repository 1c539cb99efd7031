using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings {
  // A C# face for a Java object; disposing it lets the Java object go.
  public class Binding : IDisposable {
    public readonly AndroidJavaObject java;

    public Binding(AndroidJavaObject java) { this.java = java; }

    public void Dispose() => java.Dispose();
  }
}
