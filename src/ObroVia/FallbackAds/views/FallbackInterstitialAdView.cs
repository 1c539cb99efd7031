/*
 * Adds to the shared canvas, download button and image an exit button, a background image and
 * three serialized durations, each exposed read-only through a property.
 */
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Data;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.Data.DurationExts;

namespace com.beltelor.ObroVia.FallbackAds.views {
  public class FallbackInterstitialAdView : FallbackAdView {
    [SerializeField, NotNull] private UIClickForwarder _exitButton;
    public UIClickForwarder exitButton { get { return _exitButton; } }

    [SerializeField, NotNull] private Image _interstitialBackground;
    public Image interstitialBackground { get { return _interstitialBackground; } }

    /// <summary>
    /// The defaults are one, three and one second, and each prefab can override them in the
    /// inspector.
    /// </summary>
    [SerializeField] private Duration _interstitialAppearIn = second(1);
    public Duration interstitialAppearIn { get { return _interstitialAppearIn; } }

    [SerializeField] private Duration _interstitialShowFor = seconds(3);
    public Duration interstitialShowFor { get { return _interstitialShowFor; } }

    [SerializeField] private Duration _interstitialCloseIn = second(1);
    public Duration interstitialCloseIn { get { return _interstitialCloseIn; } }
  }
}
