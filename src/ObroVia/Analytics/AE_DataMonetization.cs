/*
 * Builds a data-monetization analytics event from an advertising id and the user's email
 * addresses, sending only hashes of the emails. createForAndroid decides whether an event exists
 * at all and whether it carries Data. crunchy then turns the fields into key-value pairs, with
 * opted_out derived from whether data is absent. Each email becomes one HashedEmail holding three
 * digests of its normalized form.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.Android.Bindings.com.google.android.gms.ads.identifier;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_DataMonetization : ICrunchyEvent, IAnalyticsEvent {
    public readonly string id;
    public readonly IdKind idKind;
    public readonly Option<Data> data;

    public AE_DataMonetization(string id, IdKind idKind, Option<Data> data) {
      this.id = id;
      this.idKind = idKind;
      this.data = data;
    }

    /// <summary>
    /// Returns None when the device limits ad tracking or no emails are given. Otherwise the event
    /// always exists, and optedOut only drops the user agent and hashes, while the id and id kind
    /// are still sent.
    /// </summary>
    public static Option<AE_DataMonetization> createForAndroid(
      AdvertisingIdClientInfo adInfo, bool optedOut, ImmutableArray<string> emails,
      Option<string> userAgent
    ) => 
      adInfo.limitAdTrackingEnabled || emails.IsEmpty
        ? Option<AE_DataMonetization>.None
        : new AE_DataMonetization(
#pragma warning disable 612
          adInfo.id, IdKind.AAID, 
#pragma warning restore 612
          optedOut
            ? Option<AE_DataMonetization.Data>.None
            : new Data(userAgent, emails.map(HashedEmail.fromEmail)).some()
        ).some();

    public CrunchyData crunchy {
      get {
        return new CrunchyData(
          "data-monetization",
          CrunchyData.emptyParams,
          CrunchyData.newBuilder()
            .addAnd(F.kv("id", id))
            .addAnd(F.kv("id_kind", idKind.s(IdKind_.str)))
            .addAnd(F.kv("opted_out", data.isNone.s()))
            .addOptAnd(
              data.flatMap(a => a.systemUserAgent.map(agent => F.kv("system_ua", agent)))
            )
            .addRangeAnd(data.asEnum().SelectMany(a =>
              a.hashedEmails.map(he => F.kv("hashed_emails", he.s()))
            ))
            .ToImmutable()
        );
      }
    }

    public enum IdKind : byte { IDFA, AAID }

    public static class IdKind_ {
      public static readonly Str<IdKind> str = Str.a<IdKind>(k => {
        switch (k) {
          case IdKind.IDFA: return "idfa";
          // AAID is sent as "adid", not under its own name.
          case IdKind.AAID: return "adid";
          default: throw new ArgumentOutOfRangeException("k", k, null);
        }
      });
    }

    public struct HashedEmail : IStr {
      public readonly CryptoHash md5;
      public readonly CryptoHash sha1;
      public readonly CryptoHash sha256;

      public HashedEmail(CryptoHash md5, CryptoHash sha1, CryptoHash sha256) {
        this.md5 = md5;
        this.sha1 = sha1;
        this.sha256 = sha256;
      }

      /// <summary>
      /// Joins the string forms of the three digests with '|', in the order md5, sha1, sha256.
      /// </summary>
      public string asString() => $"{md5.s()}|{sha1.s()}|{sha256.s()}";

      public static HashedEmail fromEmail(string email) {
        // Trimming and lowercasing before UTF-8 encoding makes copies of an email that differ only
        // in surrounding spaces or letter case hash the same.
        var bytes = Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant());

        return new HashedEmail(
          CryptoHash.calculate(bytes, CryptoHash.Kind.MD5), 
          CryptoHash.calculate(bytes, CryptoHash.Kind.SHA1), 
          CryptoHash.calculate(bytes, CryptoHash.Kind.SHA256)
        );
      }
    }
    
    public struct Data {
      public readonly Option<string> systemUserAgent;
      public readonly ImmutableArray<HashedEmail> hashedEmails;

      public Data(Option<string> systemUserAgent, ImmutableArray<HashedEmail> hashedEmails) {
        this.systemUserAgent = systemUserAgent;
        this.hashedEmails = hashedEmails;
      }
    }
  }
}
