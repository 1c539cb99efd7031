using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks {
  public static class AdNetwork_ {
    public static string name(this AdNetwork network) => str.asString(network);

    public static readonly ISerializedRW<AdNetwork> serializedRW = 
      SerializedRW.mapTry(SerializedRW.uShort, u => (AdNetwork) u, an => (ushort) an);

    public static readonly Config.Parser<AdNetwork> cfgParser = 
      Config.stringParser.flatMap((path, s) => map.get(s));

    public static readonly BiMap<AdNetwork, string> map = new BiMap<AdNetwork, string> {
      { AdNetwork.adbuddiz, "adbuddiz" },
      { AdNetwork.adcolony, "adcolony" },
      { AdNetwork.admob, "admob" },
      { AdNetwork.appodeal, "appodeal" },
      { AdNetwork.unityads, "unityads" },
      { AdNetwork.applovin, "applovin" },
      { AdNetwork.chartboost, "chartboost" },
      { AdNetwork.iad, "iad" },
      { AdNetwork.inmobi, "inmobi" },
      { AdNetwork.inneractive, "inneractive" },
      { AdNetwork.revmob, "revmob" },
      { AdNetwork.mopub, "mopub" },
      { AdNetwork.supersonic, "supersonic" },
      { AdNetwork.smaato, "smaato" },
      { AdNetwork.smaatoVideo, "smaato-video" },
      { AdNetwork.ogury, "ogury" },
      { AdNetwork.superawesome, "superawesome" },
      { AdNetwork.superawesomeVideo, "superawesome-video" },
      { AdNetwork.inlocomedia, "inlocomedia" },
      { AdNetwork.kidoz, "kidoz" },
      { AdNetwork.ageQuestion, "age-question" },
      { AdNetwork.testNetwork, "test-network" },
      { AdNetwork.wildtangent, "wildtangent" },
      { AdNetwork.greedygame, "greedygame" },
      { AdNetwork.mobfox, "mobfox" },
      { AdNetwork.ampiri, "ampiri" },
      { AdNetwork.appnext, "appnext" },
      { AdNetwork.amazon, "amazon" },
      { AdNetwork.fallback, "fallback" },
      { AdNetwork.epom, "epom" },
      { AdNetwork.loopme, "loopme" },
      { AdNetwork.loopme2, "loopme2" },
      { AdNetwork.loopme3, "loopme3" },
      { AdNetwork.loopme4, "loopme4" },
      { AdNetwork.loopme5, "loopme5" },
      { AdNetwork.loopme6, "loopme6" },
      { AdNetwork.loopme7, "loopme7" },
      { AdNetwork.loopme8, "loopme8" },
      { AdNetwork.aerserv, "aerserv" },
      { AdNetwork.youappi, "youappi" },
      { AdNetwork.youappiVideo, "youappi-video" },
      { AdNetwork.fyber, "fyber" },
      { AdNetwork.aerserv2, "aerserv2" },
      { AdNetwork.aerserv3, "aerserv3" },
      { AdNetwork.aerserv4, "aerserv4" },
      { AdNetwork.aerserv5, "aerserv5" },
      { AdNetwork.aerserv6, "aerserv6" },
      { AdNetwork.aerserv7, "aerserv7" },
      { AdNetwork.aerserv8, "aerserv8" },
      { AdNetwork.superawesome2, "superawesome2" },
      { AdNetwork.superawesome3, "superawesome3" },
      { AdNetwork.superawesome4, "superawesome4" },
      { AdNetwork.superawesome5, "superawesome5" },
      { AdNetwork.superawesome6, "superawesome6" },
      { AdNetwork.superawesome7, "superawesome7" },
      { AdNetwork.superawesome8, "superawesome8" },
      { AdNetwork.superawesomeVideo2, "superawesome-video2" },
      { AdNetwork.superawesomeVideo3, "superawesome-video3" },
      { AdNetwork.superawesomeVideo4, "superawesome-video4" },
      { AdNetwork.superawesomeVideo5, "superawesome-video5" },
      { AdNetwork.superawesomeVideo6, "superawesome-video6" },
      { AdNetwork.superawesomeVideo7, "superawesome-video7" },
      { AdNetwork.superawesomeVideo8, "superawesome-video8" },
      { AdNetwork.mobvista, "mobvista" },
      { AdNetwork.mobvistaVideo, "mobvista-video" }
    };

    public static readonly Str<AdNetwork> str = Str.a<AdNetwork>(n => map[n]);
  }

  public struct AdTargetingData {
    public readonly Option<Gender> gender;
    public readonly Option<Age> age;

    public AdTargetingData(Option<Gender> gender, Option<Age> age) {
      this.gender = gender;
      this.age = age;
    }
  }

  public static class AdType_ {
    public static readonly Str<AdType> str = Str.a<AdType>(t => {
      switch (t) {
        case AdType.Banner: return "banner";
        case AdType.Interstitial: return "interstitial";
        case AdType.Rewarded: return "incentivized";
        case AdType.Offerwall: return "offerwall";
      }
      return F.matchErr<string>("AdType", t.ToString());
    });

    public static readonly ISerializedRW<AdType> serializedRW =
      SerializedRW.mapTry(SerializedRW.byte_, b => (AdType) b, t => (byte) t);
  }
}
