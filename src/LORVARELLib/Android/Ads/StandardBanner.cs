using com.beltelor.LORVARELLib.Android.Bindings;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  // A banner object of the maker's Java ad bridges.
  public class StandardBanner : Binding, IStandardBanner {
    public StandardBanner(AndroidJavaObject java) : base(java) {}

    public void load() => java.Call("load");
    public void setVisibility(bool visible) => java.Call("setVisibility", visible);
    public void destroy() => java.Call("destroy");
  }
}
