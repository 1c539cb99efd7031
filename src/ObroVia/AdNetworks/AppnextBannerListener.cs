/*
 * Relays the Java banner callbacks for load, click and error to C# events through the base invoke,
 * and passes on the error string.
 */
using System;
using com.beltelor.LORVARELLib.Android.Ads;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.AdNetworks {
  public class AppnextBannerListener : BaseAdListener {
    public AppnextBannerListener() : base("com.beltelor.appnext_unity_adapter.IBannerListener") {}

    public event Action onLoaded;
    public event Action onClick;
    public event Act<string> onError;
    [UsedImplicitly] void loaded() => invoke(() => onLoaded);
    [UsedImplicitly] void error(string errorStr) => invoke(() => onError, errorStr);
    [UsedImplicitly] void click() => invoke(() => onClick);
  }
}
