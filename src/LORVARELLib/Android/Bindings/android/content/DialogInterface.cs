/*
 * Lets a C# action receive Android dialog clicks: Java calls the proxy's onClick, which drops the
 * dialog and passes only which, the clicked button.
 */
using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.content {
  public static class DialogInterface {
    // android.content.DialogInterface$OnClickListener
    public class OnClickListener : AndroidJavaProxy {
      readonly Action<int> onClickFn;

      public OnClickListener(Action<int> onClick) : base("android.content.DialogInterface$OnClickListener") {
        onClickFn = onClick;
      }

      void onClick(AndroidJavaObject dialog, int which) => onClickFn(which);
    }
  }
}
