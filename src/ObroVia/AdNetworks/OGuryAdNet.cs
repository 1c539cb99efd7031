/*
 * Provides an Android interstitial factory for OGury. Init creates the bridge, a C# handler and
 * its Java counterpart, can log each callback, and adds load and show commands to the debug
 * console. Interstitial setup turns handler events into a CacheResult stream and an availability
 * flag, and runs an ExpirationCheckerManager while a loaded ad is unshown and the app is in the
 * foreground. cache resolves a future on load, error or no-fill; show records the time, clears the
 * flag and stops the checker.
 */
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.ObroVia.ObroVia;

namespace com.beltelor.ObroVia.AdNetworks {
  public class OGuryAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Carries the objects created in init into setup; the same javaListener is passed to every
    /// load and show.
    /// </summary>
    struct FactoryData {
      public readonly OGuryIAdHandlerBridge listener;
      public readonly OGuryAdHandlerBridge javaListener;
      public readonly OGuryBridge ogury;

      public FactoryData(OGuryIAdHandlerBridge listener, OGuryAdHandlerBridge javaListener, OGuryBridge ogury) {
        this.listener = listener;
        this.javaListener = javaListener;
        this.ogury = ogury;
      }
    }

    const AdNetwork NETWORK = AdNetwork.OGury;

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.OGury, new[] {RuntimePlatform.Android}, initData => {
          var ogury = OGuryBridge.init.strict;
          var listener = new OGuryIAdHandlerBridge();
          var javaListener = OGuryBridge.createAdHandler(listener);

          if (adNetworkLogging.value) {
            listener.adDisplayed += logger0(AdNetwork.OGury, nameof(listener.adDisplayed));
            listener.adAvailable += logger0(AdNetwork.OGury, nameof(listener.adAvailable));
            listener.adClosed += logger0(AdNetwork.OGury, nameof(listener.adClosed));
            listener.adError += loggerAct<int>(AdNetwork.OGury, nameof(listener.adError));
            listener.adLoaded += logger0(AdNetwork.OGury, nameof(listener.adLoaded));
            listener.adExpired += logger0(AdNetwork.OGury, nameof(listener.adExpired));
            listener.adNotAvailable += logger0(AdNetwork.OGury, nameof(listener.adNotAvailable));
          }

          // The commands are registered each time the console is shown. They use the same bridge
          // and Java listener, so a console load raises the same events that cache listens to.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());
            registrar.register("load", () => ogury.load(javaListener));
            registrar.register("can show?", () => ogury.canShow);
            registrar.register("show", () => ogury.show(javaListener)); 
          };

          var data = new FactoryData(listener, javaListener, ogury);
          return createData(data);
        }, 
        setupInterstitials: data => {
          var ogury = data.ogury;
          var javaListener = data.javaListener;
          var listener = data.listener;
          var log = Log.@default;
          var cacheResult = new Subject<CacheResult>();
          var adAvailable = false;
          var checkerManager = new ExpirationCheckerManager(ogury, listener, log);
          // This stays None until the first show. It is read inside the adLoaded handler, so each
          // load sees the time set by the latest show.
          var lastShown = Option<DateTime>.None; 
          
          // Cache our results.
          listener.adLoaded += () => OGuryAdNetHelpers.onAdLoadedEvt(lastShown, () => DateTime.Now, () => {
            // Runs only when onAdLoadedEvt calls back, given the last show time and a clock; it
            // marks the ad available and starts expiry checking.
            cacheResult.push(CacheResult.Ad);
            adAvailable = true;
            checkerManager.start();  
          }, log);
          listener.adError += errorCode => cacheResult.push(CacheResult.Fail);
          // Clearing the flag means resuming the app will not restart the checker for an expired
          // ad.
          listener.adExpired += () => {
            adAvailable = false;
            cacheResult.push(CacheResult.Expired);
          };
          
          // Observe when app is paused / resumed.
          ASync.onAppPause.subscribe(NeverDisposeDisposableTracker.instance, paused => {
            // The checker runs only while the app is in the foreground and a loaded ad has not
            // been shown or expired.
            if (paused) checkerManager.stop();
            else if (adAvailable) checkerManager.start();
          });

          var events = new SingleSubscriberAdEventListeners();
          listener.adDisplayed += events.shown;
          listener.adClosed += events.closed;
          
          return interstitialFns(
            NETWORK,
            cache: () => Future<Unit>.async((p, f) => {
              // No-fill both pushes NoFill here and completes the future, because onLoaded is also
              // attached to adNotAvailable.
              void onNever() => cacheResult.push(CacheResult.NoFill);
              void onLoaded() => p.tryComplete(F.unit);
              // The error code is ignored; the failure reaches cacheResult through the adError
              // handler attached during setup.
              void onError(int errorCode) => onLoaded(); // Call it on error, too.
              
              listener.adNotAvailable += onNever;
              listener.adLoaded += onLoaded;
              listener.adNotAvailable += onLoaded;
              listener.adError += onError;
            
              // Detaching on completion stops this call's handlers from reacting to later loads.
              f.onComplete(_ => {
                listener.adNotAvailable -= onNever;
                listener.adLoaded -= onLoaded;
                listener.adNotAvailable -= onLoaded;
                listener.adError -= onError;
              });

              // Loading starts only after every handler is attached, so even an immediate callback
              // is caught.
              ogury.load(javaListener);
            }),
            show: report => {
              events.subscribe(report);
              // The time is recorded before show, so the next adLoaded sees it; the flag and
              // checker are reset because the shown ad is spent.
              lastShown = DateTime.Now.some();
              adAvailable = false;
              checkerManager.stop();
              ogury.show(javaListener);
            },
            cacheResult: cacheResult, checkIfHasAdNow: F.none<CheckIfHasAdNow>()
          );
        }
      );
  }
}
