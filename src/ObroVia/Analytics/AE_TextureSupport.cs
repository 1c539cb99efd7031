/*
 * Reports which compressed texture formats the running device supports, with one flag each for
 * ASTC, ATC, DXT5, ETC2 and PVRTC, sent as a texture-support event.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_TextureSupport : ICrunchyEvent, IAnalyticsEvent {
    /// <summary>
    /// Field initializers run at construction, so each instance queries the device at that moment
    /// and keeps those results. Each check tests one specific layout of its format family, such as
    /// ASTC with 8x8 blocks.
    /// </summary>
    public readonly bool astc = TextureFormat.ASTC_RGBA_8x8.isSupported();
    public readonly bool atc = TextureFormat.ATC_RGBA8.isSupported();
    public readonly bool dxt5 = TextureFormat.DXT5.isSupported();
    public readonly bool etc2 = TextureFormat.ETC2_RGBA8.isSupported();
    public readonly bool pvrtc = TextureFormat.PVRTC_RGBA4.isSupported();

    public override string ToString() =>
      $"{nameof(AE_TextureSupport)}[" +
      $"{nameof(astc)}: {astc}, " +
      $"{nameof(atc)}: {atc}, " +
      $"{nameof(dxt5)}: {dxt5}, " +
      $"{nameof(etc2)}: {etc2}, " +
      $"{nameof(pvrtc)}: {pvrtc}" +
      "]";

    public CrunchyData crunchy =>
      new CrunchyData(
        "texture-support",
        ImmutableArray.Create(
          F.kv("astc", astc.s()),
          F.kv("atc", atc.s()),
          F.kv("dxt5", dxt5.s()),
          F.kv("etc2", etc2.s()),
          F.kv("pvrtc", pvrtc.s())
        )
      );
  }
}
