/*
 * Holds one serializable fallback ad: a link, an app identifier and a path under Resources, with
 * value equality over those three fields. load starts an asynchronous Texture load from that path
 * and passes the result through, logging it first if it is an error. Equality, GetHashCode and
 * ToString all read the same three fields, so equal instances hash alike.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.ResourceReference;
using UnityEngine;

namespace com.beltelor.ObroVia.FallbackAds {
  [Serializable]
  public class FallbackAd : IEquatable<FallbackAd> {
    [SerializeField] Url _link;
    public Url link => _link;
    [SerializeField] string _appIdentifier;
    public string appIdentifier => _appIdentifier;
    [SerializeField] PathStr pathInResources;

    public FallbackAd(Url _link, string _appIdentifier, PathStr pathInResources) {
      this._link = _link;
      this._appIdentifier = _appIdentifier;
      this.pathInResources = pathInResources;
    }

    /// <summary>
    /// Takes the second component of what loadAsync returns and maps over it, so the caller gets
    /// the same Either, left or right, that the resource load produced.
    /// </summary>
    public Future<Either<ErrorMsg, Texture>> load() =>
      ResourceReference
      .loadAsync<Texture>(pathInResources)
      ._2
      .map(errorOrSprite => {
        // The error is only logged here; it is still returned, so callers must handle the left
        // case themselves.
        if (errorOrSprite.isLeft)
          Log.d.error(errorOrSprite.__unsafeGetLeft.withMessage(s => $"Error while loading {this}: {s}"));
        return errorOrSprite;
      });

    public override string ToString() =>
      "FallbackAd(_link: " + (string) _link +
      ", _appIdentifier: " + _appIdentifier +
      ", pathInResources: " + (string) pathInResources + ")";

    public override int GetHashCode() {
      var hash = 0;
      // Each field is folded in by multiplying the running hash by 397 and XOR-ing the field's
      // hash, so field order matters.
      hash = hash * 397 ^ _link.GetHashCode();
      // A null identifier hashes as 0, matching string.Equals, which treats two nulls as equal.
      hash = hash * 397 ^ (_appIdentifier == null ? 0 : _appIdentifier.GetHashCode());
      hash = hash * 397 ^ pathInResources.GetHashCode();
      return hash;
    }

    public bool Equals(FallbackAd other) {
      if (ReferenceEquals(other, null)) return false;
      return _link.Equals(other._link)
        && string.Equals(_appIdentifier, other._appIdentifier)
        && pathInResources.Equals(other.pathInResources);
    }

    public override bool Equals(object obj) {
      if (obj == null) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj is FallbackAd && Equals((FallbackAd) obj);
    }

    /// <summary>
    /// The static object.Equals returns true for two nulls and false when only one is null, and
    /// otherwise calls the override.
    /// </summary>
    public static bool operator ==(FallbackAd left, FallbackAd right) => Equals(left, right);
    public static bool operator !=(FallbackAd left, FallbackAd right) => !Equals(left, right);
  }
}
