/*
 * Sets up an Android-only provider for YouAPPi interstitial video ads. An init callback starts the
 * SDK bridge with the configured app token, creates one listener, and adds a debug-console test
 * ad. It stores the listener and the init future in FactoryData. A second callback takes that
 * FactoryData and maps the same future to an ad. It wires the shared listener's events to a new
 * event set and builds the interstitial functions from them.
 */
using System;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public class YouAPPiVideoAdNet {
    const AdNetwork NETWORK = AdNetwork.YouAPPiVideo;

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(AdNetwork.YouAPPiVideo, new[] {RuntimePlatform.Android}, initData => {
          var conf = initData.cfg.youappi;
          // The init future is kept and shared; it is not awaited here, so both ad paths below map
          // over it.
          var initFtr = YouAPPiAdNet.Bridge.init(conf.appToken);

          var listener = new YouAPPiAdNet.InterstitialVideoListener();
          // The listener is made whatever the flag says, because ads need it; logging only adds
          // registration on top of it.
          if (ObroVia.adNetworkLogging.value) {
            YouAPPiAdNet.registerInterstitialVideoListener(
              AdNetwork.YouAPPiVideo, "interstitialVideo", listener
            );
          }

          // Runs on each console show and gives the console a way to build a test ad on demand.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(AdNetwork_.str.asString(AdNetwork.YouAPPiVideo));
            YouAPPiAdNet.registerAdToDConsole(
              registrar,
              () => {
                // Uses the init value the future holds when the console asks, so no test ad is
                // made while init is still pending.
                return initFtr.value.map(init => (YouAPPiAdNet.BaseAd) new YouAPPiAdNet.InterstitialVideo(
                  init, listener, "default_interstitial_video_ad"
                ));
              }, string.Format("{0}", "InterstitialVideo"));
          };

          return AdNetworkProviderHelpers.createData(new FactoryData(listener, initFtr));
        },
        null,
        data => {
          var listener = data.listener;
          var cacheResults = YouAPPiAdNet.createCacheResults(listener);
          var adFtr = data.initFtr.map(init => (YouAPPiAdNet.BaseAd) new YouAPPiAdNet.InterstitialVideo(
            init, listener, "default_interstitial_video_ad"
          ));
          // The listener comes from FactoryData, so each call of this callback adds one more set
          // of handlers to that same listener.
          var events = new SingleSubscriberAdEventListeners();
          listener.videoStart += events.shown;
          listener.cardClick += events.clicked;
          // The skip event carries an argument that is dropped, since closed takes none.
          listener.videoSkipped += _ => events.closed();
          return YouAPPiAdNet.createYouAPPiInterstitialFns(NETWORK, adFtr, events, cacheResults);
        },
        null,
        null
      );

    struct FactoryData : IEquatable<FactoryData> {
      public readonly YouAPPiAdNet.InterstitialVideoListener listener;
      public readonly Future<YouAPPiAdNet.YouAppiInit> initFtr;

      public FactoryData(YouAPPiAdNet.InterstitialVideoListener listener, Future<YouAPPiAdNet.YouAppiInit> initFtr) {
        this.listener = listener;
        this.initFtr = initFtr;
      }

      public override string ToString() {
        return $"FactoryData(listener: {listener}, initFtr: {initFtr})";
      }

      public override int GetHashCode() {
        unchecked {
          int hashCode = 0;
          // Starts from 0, so the listener hash is used as is. The init future's hash is then
          // mixed in after multiplying by 397; a null listener counts as 0.
          hashCode = (hashCode * 397) ^ (ReferenceEquals(listener, null) ? 0 : listener.GetHashCode());
          hashCode = (hashCode * 397) ^ initFtr.GetHashCode();
          return hashCode;
        }
      }

      public bool Equals(FactoryData other) {
        return listener.Equals(other.listener) && 
               initFtr.Equals(other.initFtr);
      }

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is FactoryData && Equals((FactoryData) obj);
      }

      public static bool operator ==(FactoryData left, FactoryData right) {
        return left.Equals(right);
      }

      public static bool operator !=(FactoryData left, FactoryData right) {
        return !left.Equals(right);
      }
    }
  }
}
