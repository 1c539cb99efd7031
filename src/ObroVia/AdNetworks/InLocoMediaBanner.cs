/*
 * Wraps the Java adapter Banner object in the StandardBanner base; the Java object is built from
 * the top flag, the preload flag and the C# listener, which receives that banner's callbacks.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.beltelor.ObroVia.AdNetworks {
    class InLocoMediaBanner : StandardBanner {
        public InLocoMediaBanner(bool isTopBanner, bool preloadBanner, InLocoMediaBannerListener listener) : 
            base(Droid.jo(
                "com.beltelor.inlocomedia_unity_adapter.Banner",
                new object[] {isTopBanner, preloadBanner, listener}
            )) {}
       
        /// <summary>
        /// Returns false while no Java object exists; otherwise it asks the Java side.
        /// </summary>
        public bool isLoaded => java != null && Droid.c<bool>(java, "isLoaded");
    }
}
