// Stand-in for Android's android.app.AlertDialog and its Builder: a shown dialog becomes Device.shownDialog, which the host can tap.
using Android.android.content;
using UnityEngine;

namespace Android.android.app {
  public class AlertDialog {
    public const int BUTTON_POSITIVE = -1;

    // Not Android API: what the host sees.
    public string title { get; private set; }
    public string message { get; private set; }
    public string positiveButtonText { get; private set; }
    AndroidJavaProxy positiveListener;

    public void show() => Device.shownDialog = this;
    public void dismiss() { if (Device.shownDialog == this) Device.shownDialog = null; }

    // Android dismisses the dialog when a button is tapped, and calls the listener on its UI thread.
    internal void tapPositive() {
      dismiss();
      Device.onJavaThread(() => positiveListener?.Invoke("onClick", new object[] { this, BUTTON_POSITIVE }));
    }

    public class Builder {
      readonly AlertDialog dialog = new();
      public Builder(Context context) {}
      public Builder setTitle(string title) { dialog.title = title; return this; }
      public Builder setMessage(string message) { dialog.message = message; return this; }
      // The listener is a DialogInterface$OnClickListener proxy.
      public Builder setPositiveButton(string text, AndroidJavaProxy listener) {
        dialog.positiveButtonText = text; dialog.positiveListener = listener; return this;
      }
      public Builder setCancelable(bool cancelable) => this;
      public AlertDialog create() => dialog;
      public AlertDialog show() { dialog.show(); return dialog; }
    }
  }
}
