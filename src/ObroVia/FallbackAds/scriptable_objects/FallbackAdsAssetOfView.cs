/*
 * Adds a serialized view prefab to a fallback-ads asset, typed by the view it spawns, and exposes
 * it as a tag prefab that the loader clones.
 */
using com.beltelor.ObroVia.FallbackAds.views;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.FallbackAds.scriptable_objects {
  public abstract class FallbackAdsAsset<View> : FallbackAdsAsset 
  where View : FallbackAdView {
    [SerializeField, NotNull] protected View _prefab;
    public TagPrefab<View> prefab { get { return _prefab.asTag(); } }
  }
}
