/*
 * Checks Android subscriptions with a remote server and keeps a locally stored record of a shared
 * subscription. validateSubscription hashes each account email with SHA-256, posts those hashes
 * and every purchase token as form fields, and parses the JSON reply through parseResponse into a
 * CheckResponse whose optional state carries a ValidSubscription. Exceptions thrown while building
 * the request, web request errors and parse errors are all folded into one three-way result
 * alongside the response. AndroidSharedSubscriptionData stores email hashes and an expiry together
 * with a digest over both, SerializationToFile moves such values through a cached blob, and
 * readData drops entries whose digest no longer matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.Cryptography;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.Networking;
using static com.beltelor.LORVARELLib.Functional.F;

namespace com.beltelor.ObroVia.tlpiab.subscriptions {
  static class ServerSubscriptionValidator {
    const string LORVAREL_SUBSCRIPTIONS_SERVER = "https://subscriptions-server.example/";
    const string CHECK_URL = LORVAREL_SUBSCRIPTIONS_SERVER + "check-v2";

    /// <summary>
    /// Parses the value as a long count of milliseconds and converts the resulting timestamp to
    /// local time with ToLocalTime.
    /// </summary>
    static readonly Config.Parser<DateTime> timestampParser =
      Config.longParser.flatMapTry((_, milliseconds) =>
      milliseconds.fromUnixTimestampInMilliseconds().ToLocalTime());

    /// <summary>
    /// A subscription confirmed by the server: its end time and the purchase SKUs the server lists
    /// as new. ImmutableArray equality compares the underlying array instance, not its elements,
    /// and the hash below follows the same rule.
    /// </summary>
    public struct ValidSubscription : IEquatable<ValidSubscription> {
      public readonly DateTime until;
      public readonly ImmutableArray<string> purchaseSkusThatAreNew;

      public ValidSubscription(DateTime until, ImmutableArray<string> purchaseSkusThatAreNew) {
        this.until = until;
        this.purchaseSkusThatAreNew = purchaseSkusThatAreNew;
      }

      public override string ToString() => $"ValidSubscription(until: {until}, purchaseSkusThatAreNew: {purchaseSkusThatAreNew})";

      /// <summary>
      /// Starts from 0, multiplies by 397 and XORs in each field in turn; unchecked lets the
      /// multiplication wrap on overflow instead of throwing.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ until.GetHashCode();
          hashCode = (hashCode * 397) ^ purchaseSkusThatAreNew.GetHashCode();
          return hashCode;
        }
      }

      public bool Equals(ValidSubscription other) =>
        until.Equals(other.until) &&
        purchaseSkusThatAreNew.Equals(other.purchaseSkusThatAreNew);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is ValidSubscription && Equals((ValidSubscription)obj);
      }

      public static bool operator ==(ValidSubscription left, ValidSubscription right) => left.Equals(right);

      public static bool operator !=(ValidSubscription left, ValidSubscription right) => !left.Equals(right);

      /// <summary>
      /// Expects an object holding an until timestamp, read with timestampParser, and a
      /// purchaseSkusThatAreNew list of strings.
      /// </summary>
      public static readonly Config.Parser<ValidSubscription> parser =
        Config.configParser.flatMapTry((_, cfg) => new ValidSubscription(
          cfg.get("until", timestampParser),
          cfg.getList("purchaseSkusThatAreNew", Config.stringParser).ToImmutableArray()
        ));
    }

    /// <summary>
    /// The parsed server answer; state is read through Config.opt, so it is an Option rather than a
    /// required value.
    /// </summary>
    public class CheckResponse {
      public static readonly Config.Parser<CheckResponse> parser;

      public Option<ValidSubscription> state { get; }

      private CheckResponse(Option<ValidSubscription> state) {
        this.state = state;
      }

      public override string ToString() => $"{nameof(CheckResponse)}({state})";

      /// <summary>
      /// Builds the parser from ValidSubscription.parser; the static constructor runs before any
      /// use of CheckResponse, so parser is set before it is first read.
      /// </summary>
      static CheckResponse() {
        var stateOptParser = Config.opt(ValidSubscription.parser);
        
        parser = Config.configParser.flatMapTry((_, cfg) => new CheckResponse(
          cfg.get("state", stateOptParser)
        ));
      }
    }

    /// <summary>
    /// Each email adds one hashedEmails field and each token adds three fields in the order appSku,
    /// purchaseSku, purchaseToken, so two emails and one token give five fields. Repeated names
    /// keep each token's three values next to each other.
    /// </summary>
    public static Future<OneOf<LogEntry, NoInternetMessage, CheckResponse>> validateSubscription(
      NonEmpty<ImmutableArray<string>> googleAccountEmails,
      IEnumerable<AndroidSubscriptionToken> tokens
    ) {
      try {
        var form = new WWWForm();
        foreach (var email in googleAccountEmails.a) {
          form.AddField("hashedEmails", Str.s(email.calculate(CryptoHash.Kind.SHA256).asString()));
        }
        foreach (var token in tokens) {
          form.AddField("appSku", Str.s(token.appSku));
          form.AddField("purchaseSku", Str.s(token.purchaseSku));
          form.AddField("purchaseToken", Str.s(token.purchaseToken));
        }
        var req = UnityWebRequest.Post(Str.s(CHECK_URL), form);

        // The future yields either a web request error or the parse result. Both sides are
        // flattened: a web error's message is a LogEntry or a NoInternetMessage, and the parse
        // side is a LogEntry or a CheckResponse. The casts give every branch the same OneOf type.
        var react =
          req.toFuture(response =>
            parseResponse(response.downloadHandler.text, CheckResponse.parser)
          )
          .map(
            e => e.fold(
              webReqErr => webReqErr.message.fold(
                logEntry => (OneOf<LogEntry, NoInternetMessage, CheckResponse>) logEntry,
                noInternet => (OneOf<LogEntry, NoInternetMessage, CheckResponse>) noInternet
              ),
              logOrResponse => logOrResponse.fold(
                logEntry => (OneOf<LogEntry, NoInternetMessage, CheckResponse>) logEntry,
                response => (OneOf<LogEntry, NoInternetMessage, CheckResponse>) response
              )
            )
          );

        return react;
      }
      catch (Exception e) {
        return Future<OneOf<LogEntry, NoInternetMessage, CheckResponse>>.successful(
          LogEntry.fromException(nameof(validateSubscription), e));
      }
    }

    /// <summary>
    /// Works in two stages: a JSON syntax error becomes a LogEntry carrying the raw text, with the
    /// original parsing error discarded. Only if that succeeds does flatMap run the typed parser,
    /// whose lookup error is turned into a LogEntry naming the target type.
    /// </summary>
    static Either<LogEntry, A> parseResponse<A>(string json, Config.Parser<A> parser) =>
      Config.parseJson(json)
      .mapLeft(parsingError =>
        new LogEntry(
          $"Error while parsing subscription server JSON",
          details: ImmutableArray.Create(t("json", json))
        )
      )
      .flatMap(cfg => cfg
        .eitherAs(parser)
        .mapLeft(lookupError =>
          lookupError.toLogEntry(
            $"Error while parsing {typeof(A)} from JSON",
            t("json", json)
          )
        )
      );

    /// <summary>
    /// The constructor is private, so a is the checked way to build a token from outside; values
    /// read back through serializedRW are built directly, without those checks.
    /// </summary>
    public struct AndroidSubscriptionToken : IEquatable<AndroidSubscriptionToken> {
      public readonly string appSku, purchaseSku, purchaseToken;

      AndroidSubscriptionToken(string appSku, string purchaseSku, string purchaseToken) {
        this.appSku = appSku;
        this.purchaseSku = purchaseSku;
        this.purchaseToken = purchaseToken;
      }

      /// <summary>
      /// Checks appSku, purchaseSku and purchaseToken in that order and returns at the first that
      /// fails isNullOrEmpty. If appSku and purchaseToken are both empty, only "appSku can't be
      /// empty" is reported.
      /// </summary>
      public static Either<string, AndroidSubscriptionToken> a(
        string appSku, string purchaseSku, string purchaseToken
      ) {
        if (appSku.isNullOrEmpty()) return epc(nameof(appSku));
        if (purchaseSku.isNullOrEmpty()) return epc(nameof(purchaseSku));
        if (purchaseToken.isNullOrEmpty()) return epc(nameof(purchaseToken));

        return new AndroidSubscriptionToken(appSku, purchaseSku, purchaseToken);
      }

      internal static string epc(string name) => $"{name} can't be empty";

      public override string ToString() =>
        $"{nameof(AndroidSubscriptionToken)}(" +
        $"{nameof(appSku)}: {appSku}, " +
        $"{nameof(purchaseSku)}: {purchaseSku}, " +
        $"{nameof(purchaseToken)}: {purchaseToken})";

      /// <summary>
      /// A null field adds 0, which agrees with string.Equals treating two nulls as equal, as in a
      /// default-initialised struct.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ (appSku != null ? appSku.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (purchaseSku != null ? purchaseSku.GetHashCode() : 0);
          hashCode = (hashCode * 397) ^ (purchaseToken != null ? purchaseToken.GetHashCode() : 0);
          return hashCode;
        }
      }

      public bool Equals(AndroidSubscriptionToken other) =>
        string.Equals(appSku, other.appSku) &&
        string.Equals(purchaseSku, other.purchaseSku) &&
        string.Equals(purchaseToken, other.purchaseToken);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is AndroidSubscriptionToken && Equals((AndroidSubscriptionToken)obj);
      }

      public static bool operator ==(AndroidSubscriptionToken left, AndroidSubscriptionToken right) => left.Equals(right);

      public static bool operator !=(AndroidSubscriptionToken left, AndroidSubscriptionToken right) => !left.Equals(right);

      /// <summary>
      /// Fields are written and read in the order appSku, purchaseSku, purchaseToken; changing that
      /// order would misread data stored earlier.
      /// </summary>
      public static readonly ISerializedRW<AndroidSubscriptionToken> serializedRW =
        SerializedRW.and(
          SerializedRW.str, SerializedRW.str, SerializedRW.str,
          (appSku, purchaseSku, purchaseToken) => new AndroidSubscriptionToken(appSku, purchaseSku, purchaseToken),
          token => token.appSku,
          token => token.purchaseSku,
          token => token.purchaseToken
        );
    }

    /// <summary>
    /// Failures are logged instead of thrown, so callers of saveToFile and deleteFile get no signal
    /// that a store or clear did not succeed.
    /// </summary>
    public static class SerializationToFile {
      public static void saveToFile<A>(ICachedBlob<Option<A>> cachedBlob, A obj) {
        if (Log.d.isInfo())
          Log.d.info($"{nameof(saveToFile)}({nameof(cachedBlob)} = {cachedBlob}, {nameof(obj)} = {obj})");

        // Stores the object wrapped in Some, which is the shape readFromFile unwraps.
        var result = cachedBlob.store(obj.some());

        if (result.isError) {
          Log.d.error($"Exception in {nameof(saveToFile)}", result.__unsafeException);
        }
      }

      public static void deleteFile<A>(ICachedBlob<Option<A>> cachedBlob) {
        var result = cachedBlob.clear();
        if (result.isError) {
          Log.d.error($"Exception in {nameof(deleteFile)}", result.__unsafeException);
        }
      }

      /// <summary>
      /// A failed read is logged and becomes None. A stored None and an absent blob also come back
      /// as None, and flatten collapses the nested Option into one.
      /// </summary>
      public static Option<A> readFromFile<A>(ICachedBlob<Option<A>> cachedBlob) {
        var option = cachedBlob.read();

        return option.flatMap(t => t.getOrLog("Error in readFromFile", null).flatten());
      }
    }

    /// <summary>
    /// Keeps only SHA-256 hashes of emails, never the emails themselves. dataHash is a digest over
    /// the serialized hashes and expiry, so isValid can spot a stored entry whose fields and digest
    /// disagree.
    /// </summary>
    public struct AndroidSharedSubscriptionData : IEquatable<AndroidSharedSubscriptionData> {
      readonly ImmutableArray<string> emailHashes;
      public readonly DateTime expirationDate;
      readonly string dataHash;

      /// <summary>
      /// The digest is computed from the email hashes rather than the raw emails, so it can later
      /// be recomputed from the stored fields alone.
      /// </summary>
      public static AndroidSharedSubscriptionData a(ImmutableArray<string> emails, DateTime expirationDate) {
        var hashes = emails.map(hashEmail);
        return new AndroidSharedSubscriptionData(
          hashes, expirationDate, calculateHash(hashes, expirationDate)
        );
      }

      static string hashEmail(string email) => email.calculate(CryptoHash.Kind.SHA256).asString();

      AndroidSharedSubscriptionData(
        ImmutableArray<string> emailHashes, DateTime expirationDate, string dataHash
      ) {
        this.emailHashes = emailHashes;
        this.expirationDate = expirationDate;
        this.dataHash = dataHash;
      }

      /// <summary>
      /// Each candidate is hashed the same way and looked up in the stored hashes; an empty input
      /// returns false. The field is copied to a local because a lambda inside a struct's instance
      /// method cannot capture this.
      /// </summary>
      public bool containsAnyEmail(ImmutableArray<string>emails) {
        var hashes = emailHashes;
        return emails.Any(email => hashes.Contains(hashEmail(email)));
      }

      bool isValid() => calculateHash(emailHashes, expirationDate) == dataHash;

      /// <summary>
      /// The digest depends on the order of the hashes and on the exact DateTime encoding, so the
      /// same emails in a different order give a different digest.
      /// </summary>
      static string calculateHash(ImmutableArray<string> emailHashes, DateTime expirationDate) =>
        serializedRWForHash.serialize(
          t(emailHashes, expirationDate)
        ).toArray().calculate(CryptoHash.Kind.SHA256).asString();

      static readonly ISerializedRW<Tpl<ImmutableArray<string>, DateTime>> serializedRWForHash =
        SerializedRW.tpl(
          SerializedRW.immutableArray(SerializedRW.str), SerializedRW.dateTime
        );

      /// <summary>
      /// An entry whose recomputed digest differs from its stored one is treated like a missing
      /// entry.
      /// </summary>
      public static Option<AndroidSharedSubscriptionData> readData(
        ICachedBlob<Option<AndroidSharedSubscriptionData>> cachedBlob
      )
      {
        var result = SerializationToFile.readFromFile(cachedBlob);
        return result.filter(b => b.isValid());
      }

      /// <summary>
      /// Restores dataHash exactly as stored without recomputing it, so the digest check takes
      /// place only in readData.
      /// </summary>
      public static readonly ISerializedRW<AndroidSharedSubscriptionData> serializedRW =
        SerializedRW.and(
          SerializedRW.immutableArray(SerializedRW.str), SerializedRW.dateTime, SerializedRW.str,
          (emailHashes, expirationDate, dataHash) => new AndroidSharedSubscriptionData(emailHashes, expirationDate, dataHash),
          _ => _.emailHashes, _ => _.expirationDate, _ => _.dataHash
        );

      public override string ToString() =>
        $"{nameof(AndroidSharedSubscriptionData)}(" +
        $"{nameof(emailHashes)}: {emailHashes}, " +
        $"{nameof(expirationDate)}: {expirationDate}, " +
        $"{nameof(dataHash)}: {dataHash})";

      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          hashCode = (hashCode * 397) ^ emailHashes.GetHashCode();
          hashCode = (hashCode * 397) ^ expirationDate.GetHashCode();
          hashCode = (hashCode * 397) ^ (dataHash != null ? dataHash.GetHashCode() : 0);
          return hashCode;
        }
      }

      /// <summary>
      /// Two values are equal only if the stored digest matches too, on top of the array instance
      /// and the expiry.
      /// </summary>
      public bool Equals(AndroidSharedSubscriptionData other) {
        return emailHashes.Equals(other.emailHashes) && expirationDate.Equals(other.expirationDate) && string.Equals(dataHash, other.dataHash);
      }

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        return obj is AndroidSharedSubscriptionData && Equals((AndroidSharedSubscriptionData)obj);
      }

      public static bool operator ==(AndroidSharedSubscriptionData left, AndroidSharedSubscriptionData right) => left.Equals(right);

      public static bool operator !=(AndroidSharedSubscriptionData left, AndroidSharedSubscriptionData right) => !left.Equals(right);
    }
  }
}
