/*
 * Wraps Activity and Application as Context subclasses, so both get Context's members; each
 * application read makes a new binding.
 */
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.app {
  // android.app.Activity
  public class Activity : Context {
    public Activity(AndroidJavaObject java) : base(java) {}

    public Application application => new Application(java.cjo("getApplication"));
  }

  // android.app.Application
  public class Application : Context {
    public Application(AndroidJavaObject java) : base(java) {}
  }
}
