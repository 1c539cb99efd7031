using com.beltelor.LORVARELLib.Android.Bindings;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  // An interstitial (or rewarded) object of the maker's Java ad bridges.
  public class StandardInterstitial : Binding, IStandardInterstitial {
    public StandardInterstitial(AndroidJavaObject java) : base(java) {}

    public void load() => java.Call("load");
    public bool ready => java.Call<bool>("isReady");
    public void show() => java.Call("show");
  }
}
