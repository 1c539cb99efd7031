/*
 * Beltarix ad API: video availability is readable both as a reactive value and a polled bool, ad
 * and video shows complete with an AdCloseResult, and offerwall results arrive both through the
 * show call's Future and the onOfferwallResult stream.
 */
using System;
using com.beltelor.ObroVia.Init;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.beltarix {
  public interface IBeltarixApi {
    IRxVal<bool> videoAvailable { get; }
    bool isVideoAvailable();
    Future<BeltarixApi.AdCloseResult> showAd();
    
    Future<BeltarixApi.AdCloseResult> showVideo();

    bool isOfferwallAvailable();
    Future<BeltarixApi.FyberResult> showOfferWall();
    com.beltelor.LORVARELLib.Reactive.IObservable<BeltarixApi.FyberResult> onOfferwallResult { get; }
  }
}
