/*
 * Exposes a Java banner listener interface, named in the base constructor, as C# events. Each
 * callback forwards to the base invoke with its matching event, and the error callback passes on
 * the message of the Java exception, wrapped as a Throwable.
 */
using System;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using JetBrains.Annotations;
using UnityEngine;
using EXC = com.beltelor.LORVARELLib.Android.Ads.BaseAdListener;

namespace com.beltelor.ObroVia.AdNetworks {
  public class MobFoxBannerAdListener : EXC {
    public event Act<string> failed;
    public event Action
      finished,
      loaded,
      closed,
      clicked,
      noFill;

    public MobFoxBannerAdListener() : base("com.mobfox.sdk.bannerads.BannerListener") {}

    [UsedImplicitly]
    public void onBannerLoaded(AndroidJavaObject a) => invoke(() => loaded);

    [UsedImplicitly]
    public void onBannerError(AndroidJavaObject a, AndroidJavaObject exception) =>
      invoke(() => failed, new Throwable(exception).message);

    [UsedImplicitly]
    public void onBannerClosed(AndroidJavaObject a) => invoke(() => closed);

    [UsedImplicitly]
    public void onBannerFinished() => invoke(() => finished);

    [UsedImplicitly]
    public void onBannerClicked(AndroidJavaObject a) => invoke(() => clicked);

    [UsedImplicitly]
    public void onNoFill(AndroidJavaObject a) => invoke(() => noFill);
  }
}
