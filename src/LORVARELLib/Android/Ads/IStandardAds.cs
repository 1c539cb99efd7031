using System;

namespace com.beltelor.LORVARELLib.Android.Ads {
  public interface IStandardBanner {
    void load();
    void setVisibility(bool visible);
    void destroy();
  }

  public interface IStandardInterstitial {
    void load();
    bool ready { get; }
    void show();
  }

  public interface IStandardRewarded : IStandardInterstitial {
    // true when the ad was watched to the end.
    event Action<bool> adWatched;
  }
}
