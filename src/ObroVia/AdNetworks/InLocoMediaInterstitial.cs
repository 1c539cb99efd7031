/*
 * Loads one Java interstitial on the UI thread and tracks its state through the listener. The
 * ready and failed flags become true on the first matching event and are never reset. Show has an
 * effect only once ready is set.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;
using Random = System.Random;

namespace com.beltelor.ObroVia.AdNetworks {
    class InLocoMediaInterstitial {
        volatile AndroidJavaObject interstitialAd;
        public readonly InLocoMediaInterstitialListener listener;
        public bool ready { get; private set; }
        public bool failed { get; private set; }
        
        public InLocoMediaInterstitial(InLocoMediaInterstitialListener listener) {
            this.listener = listener;
            // Handlers are attached before the load is scheduled, so a fast ready or error event
            // is not missed.
            listener.adReady += () => ready = true;
            listener.adError += err => failed = true;
            AndroidActivity.runOnUI(loadInterstitial);
        }

        void loadInterstitial()
        {
            // Runs on the UI thread; the field is volatile so the reference written here is
            // visible to show on another thread.
            interstitialAd = Droid.jo(
                "com.beltelor.inlocomedia_unity_adapter.Interstitial",
                new object[] { listener }
            );
            interstitialAd.Call("loadAd");
        }
        
        public bool show() {
            // Reads ready once so that the Java call and the return value agree; when not ready,
            // it returns false without touching the Java object.
            var r = ready;
            if (r) interstitialAd.Call("show");
            return r;
        }
    }
}
