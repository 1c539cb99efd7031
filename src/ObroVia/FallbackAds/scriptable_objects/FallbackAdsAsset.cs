/*
 * Abstract ScriptableObject that stores a serialized FallbackAd array and exposes it as a
 * read-only sequence.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.FallbackAds.scriptable_objects {
  public abstract class FallbackAdsAsset : ScriptableObject {
    [SerializeField, NotNull] protected FallbackAd[] _ads;
    public IEnumerable<FallbackAd> ads => _ads;
  }
}
