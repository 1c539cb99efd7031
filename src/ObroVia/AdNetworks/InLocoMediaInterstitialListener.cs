/*
 * Bridges the Java adapter's interstitial listener interface to four C# events: ready, opened,
 * closed, and error with its message. InLocoMediaInterstitial and the factory subscribe to these
 * events.
 */
using System;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
    class InLocoMediaInterstitialListener : BaseAdListener {
        public event Action adReady;
        public event Action adOpened;
        public event Action adClosed;
        public event Act<string> adError;

        /// <summary>
        /// Each callback here is called by name from the Java side; its ad argument is not used,
        /// and the event is passed to invoke wrapped in a lambda.
        /// </summary>
        [UsedImplicitly]
        void onAdReady(AndroidJavaObject ad) {
            invoke(() => adReady);
        }
        
        [UsedImplicitly]
        void onAdError(AndroidJavaObject ad, string error) {
            invoke(() => adError, error);
        }

        [UsedImplicitly]
        void onAdOpened(AndroidJavaObject ad) {
            invoke(() => adOpened);
        }

        [UsedImplicitly]
        void onAdClosed(AndroidJavaObject ad) {
            invoke(() => adClosed);
        }

        /// <summary>
        /// Names the Java interface whose callbacks this class receives.
        /// </summary>
        public InLocoMediaInterstitialListener() : 
            base("com.beltelor.inlocomedia_unity_adapter.InterstitialListenerInterface") {}
    }
}
