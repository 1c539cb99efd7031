using UnityEngine;

namespace com.beltelor.ObroVia.FallbackAds.views {
  public class FallbackBannerAdView : FallbackAdView {
    /** Show a new banner after X seconds. **/
    [SerializeField] private float _showNextBannerAfterXSec;
    /// <summary>
    /// Measured in seconds; left unset in the prefab it stays zero.
    /// </summary>
    public float showNextBannerAfterXSec { get { return _showNextBannerAfterXSec; } }
  }
}
