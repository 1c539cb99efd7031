/*
 * Receives banner callbacks from the Java adapter's listener interface and raises them again as C#
 * events: ready with no arguments, and error with its message string.
 */
using System;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
    class InLocoMediaBannerListener : BaseAdListener {
        public event Action adReady;
        public event Act<string> adError;
        
        public InLocoMediaBannerListener() : 
            base("com.beltelor.inlocomedia_unity_adapter.AdViewListenerInterface") {}

        /// <summary>
        /// Called by name from the Java side rather than from C# code; the adView argument is not
        /// used.
        /// </summary>
        [UsedImplicitly]
        void onAdViewReady(AndroidJavaObject adView) {
            invoke(() => adReady);
        }

        [UsedImplicitly]
        void onAdError(AndroidJavaObject adView, string error) {
            invoke(() => adError, error);
        }
    }
}
