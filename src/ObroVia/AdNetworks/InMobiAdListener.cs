using System;
using com.beltelor.LORVARELLib.Android.Ads;

namespace com.beltelor.ObroVia.AdNetworks {
  /// <summary>
  /// Receives InMobi callbacks from Java and re-raises each one as the C# event of the same name.
  /// </summary>
  public class InMobiAdListener : BaseAdListener {
    // https://www.inmobi.com/sdk-documentation/inmobi-sdk-3-x-android/#adlistener
    public enum StatusCode {
      /// <summary>
      /// The NETWORK_UNREACHABLE error code denotes there was an error in 
      /// communicating to the InMobi server. InMobi end-points may be unreachable
      /// because of issues with the mobile network.
      /// </summary>
      NETWORK_UNREACHABLE,
      /// <summary>
      /// No ad is available for the ad unit at this point.
      /// Request for an ad at a later time. 
      /// </summary>
      NO_FILL,
      /// <summary>
      /// The ad request did not succeed because certain parameters were invalid,
      /// incorrect or missing. Check if the app has been configured on InMobi dashboard
      /// and the ad-unit is linked to it.
      /// </summary>
      REQUEST_INVALID,
      /// <summary>
      /// The ad request is pending and request cannot be initiated again until 
      /// a response to the previous request is received.
      /// </summary>
      REQUEST_PENDING,
      /// <summary>
      /// The ad request timed out while fetching the ad. Feedback indicating there was
      /// data transfer error must be sent to help us diagnose and improve the situation.
      /// </summary>
      REQUEST_TIMED_OUT,
      /// <summary>
      /// There was an internal SDK error while processing/rendering the ad.
      /// The reason could be because the user mobile platform does not support key
      /// datatypes or features the SDK code uses.
      /// </summary>
      INTERNAL_ERROR,
      SERVER_ERROR,
      /// <summary>
      /// An ad for the ad unit is already loaded and active, another load ad request
      /// cannot be processed until that is shown or destroyed.
      /// </summary>
      AD_ACTIVE,
      /// <summary>
      /// An ad was loaded already. A new load request is not allowed until certain
      /// time has passed.
      /// </summary>
      EARLY_REFRESH_REQUEST
    }

    /// <summary>
    /// None of the handlers below is called from C#. Their names must stay in step with the
    /// callbacks of this Java interface.
    /// </summary>
    public InMobiAdListener() : base("com.lorvarel.inmobi.IUnityAdListener") { }
    
    public event Action adRewardActionCompleted;
    void onAdRewardActionCompleted() {
      // The event is read inside the lambda, so the subscribers present when invoke runs it are
      // the ones called.
      invoke(() => adRewardActionCompleted);
    }

    public event Action adDisplayed;
    void onAdDisplayed() {
      invoke(() => adDisplayed);
    }

    public event Action adDismissed;
    void onAdDismissed() {
      invoke(() => adDismissed);
    }

    public event Action adInteraction;
    void onAdInteraction() {
      invoke(() => adInteraction);
    }

    public event Action adLoadSucceeded;

    void onAdLoadSucceeded() {
      invoke(() => adLoadSucceeded);
    }
    
    public event Act<StatusCode, string> adLoadFailed;
    /// <summary>
    /// An int outside the enum's range is not rejected; it becomes an unnamed StatusCode value.
    /// </summary>
    void onAdLoadFailed(int status, string statusMessage) => 
      invoke(() => adLoadFailed, (StatusCode)status, statusMessage);

    public event Action userLeftApplication;
    void onUserLeftApplication() {
      invoke(() => userLeftApplication);
    }

    public event Action adDisplayFailed;
    void onAdDisplayFailed() {
      invoke(() => adDisplayFailed);
    }

    public event Action adWillDisplay;
    void onAdWillDisplay() {
      invoke(() => adWillDisplay);
    }

    public event Action adReceived;
    void onAdReceived() {
      invoke(() => adReceived);
    }
  }
}
