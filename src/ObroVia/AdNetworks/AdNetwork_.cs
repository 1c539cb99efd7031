/*
 * Gives the ad network and ad type enums their text forms, binary encodings and config parsing.
 * For networks, one table (map) pairs each AdNetwork with a string. str and name read that table
 * from network to text, and cfgParser reads it from text to network, so each string must stand for
 * a single network. serializedRW writes a network as its numeric value in a ushort and an AdType
 * as a byte, so renumbering either enum changes how stored data reads back. AdTargetingData only
 * carries an optional gender and age.
 */
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks {
  public static class AdNetwork_ {
    /// <summary>
    /// Goes through str, which indexes map, so a network gets a name here only if it has an entry
    /// in map.
    /// </summary>
    public static string name(this AdNetwork network) => str.asString(network);

    /// <summary>
    /// Reads a ushort and casts it. A C# cast to an enum does not check that the number is a
    /// declared member, so a value read back can be one that map has no entry for.
    /// </summary>
    public static readonly ISerializedRW<AdNetwork> serializedRW = 
      SerializedRW.mapTry(SerializedRW.uShort, u => (AdNetwork) u, an => (ushort) an);

    /// <summary>
    /// Parses a config string and then looks it up in map, so the text "test-network" gives
    /// AdNetwork.TestNetwork. This initializer runs before map's, which works only because map is
    /// read inside the lambda at parse time.
    /// </summary>
    public static readonly Config.Parser<AdNetwork> cfgParser = 
      Config.stringParser.flatMap((path, s) => map.get(s));

    /// <summary>
    /// A new AdNetwork member needs an entry here before name, str and cfgParser can handle it.
    /// Numbered variants are separate members, each with its own string.
    /// </summary>
    public static readonly BiMap<AdNetwork, string> map = new BiMap<AdNetwork, string> {
      { AdNetwork.AdBuddiz, "adbuddiz" },
      { AdNetwork.AdColony, "adcolony" },
      { AdNetwork.AdMob, "admob" },
      { AdNetwork.Appodeal, "appodeal" },
      { AdNetwork.UnityAds, "unityads" },
      { AdNetwork.AppLovin, "applovin" },
      { AdNetwork.Chartboost, "chartboost" },
      { AdNetwork.iAd, "iad" },
      { AdNetwork.InMobi, "inmobi" },
      { AdNetwork.Inneractive, "inneractive" },
      { AdNetwork.RevMob, "revmob" },
      { AdNetwork.MoPub, "mopub" },
      { AdNetwork.Supersonic, "supersonic" },
      { AdNetwork.Smaato, "smaato" },
      { AdNetwork.SmaatoVideo, "smaato-video" },
      { AdNetwork.OGury, "ogury" },
      { AdNetwork.SuperAwesome, "superawesome" },
      { AdNetwork.SuperAwesomeVideo, "superawesome-video" },
      { AdNetwork.InLocoMedia, "inlocomedia" },
      { AdNetwork.Kidoz, "kidoz" },
      { AdNetwork.AgeQuestion, "age-question" },
      { AdNetwork.TestNetwork, "test-network" },
      { AdNetwork.Wildtangent, "wildtangent" },
      { AdNetwork.GreedyGame, "greedygame" },
      { AdNetwork.MobFox, "mobfox" },
      { AdNetwork.Ampiri, "ampiri" },
      { AdNetwork.AppNext, "appnext" },
      { AdNetwork.Amazon, "amazon" },
      { AdNetwork.Fallback, "fallback" },
      { AdNetwork.Epom, "epom" },
      { AdNetwork.LoopMe, "loopme" },
      { AdNetwork.LoopMe2, "loopme2" },
      { AdNetwork.LoopMe3, "loopme3" },
      { AdNetwork.LoopMe4, "loopme4" },
      { AdNetwork.LoopMe5, "loopme5" },
      { AdNetwork.LoopMe6, "loopme6" },
      { AdNetwork.LoopMe7, "loopme7" },
      { AdNetwork.LoopMe8, "loopme8" },
      { AdNetwork.Aerserv, "aerserv" },
      { AdNetwork.YouAPPi, "youappi" },
      { AdNetwork.YouAPPiVideo, "youappi-video" },
      { AdNetwork.Fyber, "fyber" },
      { AdNetwork.Aerserv2, "aerserv2" },
      { AdNetwork.Aerserv3, "aerserv3" },
      { AdNetwork.Aerserv4, "aerserv4" },
      { AdNetwork.Aerserv5, "aerserv5" },
      { AdNetwork.Aerserv6, "aerserv6" },
      { AdNetwork.Aerserv7, "aerserv7" },
      { AdNetwork.Aerserv8, "aerserv8" },
      { AdNetwork.SuperAwesome2, "superawesome2" },
      { AdNetwork.SuperAwesome3, "superawesome3" },
      { AdNetwork.SuperAwesome4, "superawesome4" },
      { AdNetwork.SuperAwesome5, "superawesome5" },
      { AdNetwork.SuperAwesome6, "superawesome6" },
      { AdNetwork.SuperAwesome7, "superawesome7" },
      { AdNetwork.SuperAwesome8, "superawesome8" },
      { AdNetwork.SuperAwesomeVideo2, "superawesome-video2" },
      { AdNetwork.SuperAwesomeVideo3, "superawesome-video3" },
      { AdNetwork.SuperAwesomeVideo4, "superawesome-video4" },
      { AdNetwork.SuperAwesomeVideo5, "superawesome-video5" },
      { AdNetwork.SuperAwesomeVideo6, "superawesome-video6" },
      { AdNetwork.SuperAwesomeVideo7, "superawesome-video7" },
      { AdNetwork.SuperAwesomeVideo8, "superawesome-video8" },
      { AdNetwork.Mobvista, "mobvista" },
      { AdNetwork.MobvistaVideo, "mobvista-video" }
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
    /// <summary>
    /// Rewarded is sent as "incentivized", not as its member name. A value with no case falls
    /// through to F.matchErr.
    /// </summary>
    public static readonly Str<AdType> str = Str.a<AdType>(t => {
      switch (t) {
        case AdType.Banner: return "banner";
        case AdType.Interstitial: return "interstitial";
        case AdType.Rewarded: return "incentivized";
        case AdType.Offerwall: return "offerwall";
      }
      return F.matchErr<string>("AdType", t.ToString());
    });

    /// <summary>
    /// Uses a byte, unlike the ushort used for AdNetwork, so the cast keeps only the low byte and
    /// AdType values above 255 would not round-trip.
    /// </summary>
    public static readonly ISerializedRW<AdType> serializedRW =
      SerializedRW.mapTry(SerializedRW.byte_, b => (AdType) b, t => (byte) t);
  }
}
