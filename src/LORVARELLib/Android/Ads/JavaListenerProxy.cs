using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  // A Java listener whose calls are handled on Unity's main thread, on its next frame.
  public abstract class JavaListenerProxy : AndroidJavaProxy {
    protected JavaListenerProxy(string javaInterface) : base(javaInterface) { MainThread.start(); }

    public override AndroidJavaObject Invoke(string methodName, object[] args) {
      MainThread.run(() => invokeOnMain(methodName, args));
      return null;
    }

    // Calls this proxy's method of that name, as AndroidJavaProxy does.
    protected virtual void invokeOnMain(string methodName, object[] args) => base.Invoke(methodName, args);
  }
}
