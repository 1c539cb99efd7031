using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  // A Java listener whose calls are handled on Unity's main thread, on its next frame.
  public abstract class JavaListenerProxy : AndroidJavaProxy {
    protected JavaListenerProxy(string javaInterface) : base(javaInterface) {
      // The calls are queued from Java's threads: the behaviour that runs them is made now, on the main thread.
      _ = ASync.behaviour;
    }

    public override AndroidJavaObject Invoke(string methodName, object[] args) {
      ASync.OnMainThread(() => invokeOnMain(methodName, args));
      return null;
    }

    // Calls this proxy's method of that name, as AndroidJavaProxy does.
    protected virtual void invokeOnMain(string methodName, object[] args) => base.Invoke(methodName, args);
  }
}
