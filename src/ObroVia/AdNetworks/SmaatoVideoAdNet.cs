/*
 * Builds Smaato video interstitials on Android only. The factory's init step reads the Smaato
 * config and makes one shared VAST listener. It may attach debug logging and hooks a debug-console
 * entry. It then hands both to setupInterstitials as factory data. setupInterstitials subscribes
 * the listener's show, landing-page and close events to a single-subscriber event set, and wraps a
 * new Java-backed SmaatoVideo in the standard interstitial functions. The listener must therefore
 * exist before setupInterstitials runs.
 */
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  // Video interstitials through the maker's Smaato bridge, from the video ad space.
  public class SmaatoVideoAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.SmaatoVideo;

    struct FactoryData {
      public readonly SmaatoCfg cfg;
      public readonly SmaatoVASTAdListener listener;

      public FactoryData(SmaatoCfg cfg, SmaatoVASTAdListener listener) {
        this.cfg = cfg;
        this.listener = listener;
      }
    }

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        NETWORK, new[] { RuntimePlatform.Android },
        initData => {
          var cfg = initData.cfg.smaato;
          var listener = new SmaatoVASTAdListener();
          if (ObroVia.adNetworkLogging.value) SmaatoAdNet.setupDebugListeners(NETWORK, "video", listener);

          // Each console-made SmaatoVideo gets the same listener as the waterfall's ad, so its
          // events also reach the subscribers added in setupInterstitials.
          DConsole.instance.onShow += dc => registerInterstitialDConsole(
            dc.registrarFor(NETWORK.ToString()), "video",
            () => new SmaatoVideo(cfg.publisherId, cfg.videoAdSpaceId, listener)
          );

          return createData(new FactoryData(cfg, listener));
        },
        setupInterstitials: data => {
          var listener = data.listener;
          var events = new SingleSubscriberAdEventListeners();
          listener.willShow += events.shown;
          // Opening the landing page is what counts as a click.
          listener.willOpenLandingPage += events.clicked;
          listener.willClose += events.closed;
          return standardInterstitialFns(
            NETWORK, new SmaatoVideo(data.cfg.publisherId, data.cfg.videoAdSpaceId, listener),
            SmaatoAdNet.createCacheResult(listener), events
          );
        }
      );

    class SmaatoVideo : StandardInterstitial {
      /// <summary>
      /// The Java class is found under SmaatoAdNet.PATH with ".Video" appended, and is built with
      /// the current activity, both ids and the listener.
      /// </summary>
      public SmaatoVideo(int publisherId, int adSpaceId, SmaatoVASTAdListener listener) : base(
        Droid.javaObject(
          SmaatoAdNet.PATH + ".Video", AndroidActivity.current.java, publisherId, adSpaceId, listener
        )
      ) {}
    }
  }
}
