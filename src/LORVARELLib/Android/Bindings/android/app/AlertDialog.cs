/*
 * Builds and shows an Android alert dialog through its Java builder. Each setter calls the
 * builder's Java method, disposes the returned reference and returns this C# wrapper, so calls
 * chain; create wraps the built dialog, which show then displays.
 */
using System;
using com.beltelor.LORVARELLib.Android.Bindings.android.content;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.app {
  // android.app.AlertDialog; build and show it on the UI thread.
  public class AlertDialog : Binding {
    public AlertDialog(AndroidJavaObject java) : base(java) {}

    public void show() => java.Call("show");

    // android.app.AlertDialog$Builder
    public class Builder : Binding {
      public Builder(Context context) : base(new AndroidJavaObject("android.app.AlertDialog$Builder", context.java)) {}

      /// <summary>
      /// The Java setters return the builder itself; that extra reference is let go at once, while
      /// java keeps the builder alive.
      /// </summary>
      Builder chain(string method, params object[] args) { java.cjo(method, args).Dispose(); return this; }
      public Builder setTitle(string title) => chain("setTitle", title);
      public Builder setMessage(string message) => chain("setMessage", message);
      public Builder setPositiveButton(string text, Action onClick) =>
        chain("setPositiveButton", text, new DialogInterface.OnClickListener(_ => onClick()));
      public Builder setCancelable(bool cancelable) => chain("setCancelable", cancelable);
      public AlertDialog create() => new AlertDialog(java.cjo("create"));
    }
  }
}
