/*
 * Carries Kidoz publisher credentials, the SDK panel button placement and an
 * offerwall-versus-banner setting, with hand-written value equality. SdkButton is a nested value
 * pairing a Kidoz panel type with a handle position. It has its own Equals and hash, which
 * KidozCfg's Equals and GetHashCode call. The moreExpensiveThanBanner setting is compared with ==
 * inside Equals.
 */
using System;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using KidozSDK;
using static com.beltelor.LORVARELLib.Extensions.AnyExts;

namespace com.beltelor.ObroVia.Configuration {
  public struct KidozCfg {
    public readonly string publisherID;
    public readonly string securityToken;
    public readonly SdkButton sdkButton;
    public readonly OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner;

    /// <summary>
    /// The parameter is publisherId but the field is publisherID. The assignment needs no "this."
    /// because the two names differ in case.
    /// </summary>
    public KidozCfg(
      string publisherId, string securityToken, 
      SdkButton sdkButton, OfferwallMoreExpensiveThanBanner moreExpensiveThanBanner
    ) {
      publisherID = publisherId;
      this.securityToken = securityToken;
      this.sdkButton = sdkButton;
      this.moreExpensiveThanBanner = moreExpensiveThanBanner;
    }

    /// <summary>
    /// Static string.Equals lets null ids compare without throwing, and two nulls count as equal.
    /// </summary>
    public bool Equals(KidozCfg other) =>
      string.Equals(publisherID, other.publisherID) &&
      string.Equals(securityToken, other.securityToken) &&
      sdkButton.Equals(other.sdkButton) &&
      moreExpensiveThanBanner == other.moreExpensiveThanBanner;

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is KidozCfg && Equals((KidozCfg) obj);
    }

    /// <summary>
    /// Null strings contribute 0, then each later field is folded in with multiply-by-397 and XOR.
    /// With null publisherID and null securityToken, the first two steps give 0, and the third
    /// gives sdkButton's hash.
    /// </summary>
    public override int GetHashCode() {
      int hashCode = (publisherID != null ? publisherID.GetHashCode() : 0);
      hashCode = (hashCode * 397) ^ (securityToken != null ? securityToken.GetHashCode() : 0);
      hashCode = (hashCode * 397) ^ sdkButton.GetHashCode();
      hashCode = (hashCode * 397) ^ moreExpensiveThanBanner.GetHashCode();
      return hashCode;
    }

    public override string ToString() =>
      $"{nameof(KidozCfg)}[" +
        $"{nameof(publisherID)}: {publisherID}, " +
        $"{nameof(securityToken)}: {securityToken}, " +
        $"{nameof(sdkButton)}: {sdkButton}, " +
        $"{nameof(moreExpensiveThanBanner)}: {moreExpensiveThanBanner}" +
      "]";

    /// <summary>
    /// A struct with no fields, so its ToString always yields "GameButton[]".
    /// </summary>
    public struct GameButton {
      public override string ToString() =>
        $"{nameof(GameButton)}[" +
        "]";
    }

    public struct SdkButton {
      public readonly Kidoz.PANEL_TYPE panelType;
      public readonly Kidoz.HANDLE_POSITION handlePosition;

      public SdkButton(Kidoz.PANEL_TYPE panelType, Kidoz.HANDLE_POSITION handlePosition) {
        this.panelType = panelType;
        this.handlePosition = handlePosition;
      }

      public bool Equals(SdkButton other) =>
        panelType == other.panelType && handlePosition == other.handlePosition;

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is SdkButton && Equals((SdkButton) obj);
      }

      /// <summary>
      /// Casts both enums to int and mixes them. A panelType whose int value is 1 and a
      /// handlePosition of 2 give 1*397 ^ 2 = 399.
      /// </summary>
      public override int GetHashCode() => ((int) panelType * 397) ^ (int) handlePosition;

      public override string ToString() =>
        $"{nameof(SdkButton)}[" +
          $"{nameof(panelType)}: {panelType}, " +
          $"{nameof(handlePosition)}: {handlePosition} " +
        "]";
    }
  }
}
