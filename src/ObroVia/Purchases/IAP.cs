/*
 * Defines in-app purchase products and how they map to store SKUs and prices. IAPListing holds a
 * title and description, and its inspector hook cuts both to length limits. The abstract IAP class
 * holds the Android SKU, a base price in euro cents, per-store price overrides and an optional
 * sweet pricing group. Inspector edits pass through onValidate, which normalizes the SKU.
 * validate(store) then collects error messages. skuForSession and allSkusForStore turn the stored
 * SKU into store-specific SKUs, adding the bundle identifier in front for the Apple and Amazon
 * stores. Subclasses fix the product type, and SkuAndPrice pairs one SKU with one price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AdvancedInspector;
using com.beltelor.ObroVia.Purchases.sweet_pricing;
using com.beltelor.ObroVia.sweet_pricing;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Components.Validation;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace com.beltelor.ObroVia.Purchases {
  [Serializable, AdvancedInspector]
  public class IAPListing : IMB_OnValidate {
    /// <summary>
    /// Limits shared by the inspector help items and OnValidate, so the warning shown and the
    /// truncation applied use the same numbers.
    /// </summary>
    const int MAX_LENGTH_TITLE = 55;
    const int MAX_LENGTH_DESCRIPTION = 80;

    // ReSharper disable once MemberCanBePrivate.Global
    [Help("titleHelp")] public string title = "";
    // ReSharper disable once MemberCanBePrivate.Global
    [Help("descriptionHelp")] public string description = "";

#pragma warning disable 169
    /// <summary>
    /// Button in the inspector that writes the current title to the debug log.
    /// </summary>
    [Inspect, UsedImplicitly /* AdvancedInspector */]
    void inspectorPrintTitleToConsole() => Log.d.info(title);
#pragma warning restore 169

    /// <summary>
    /// Found by name through the Help("titleHelp") attribute on title. The description help below
    /// is found the same way.
    /// </summary>
    AdvancedInspector.HelpItem titleHelp => FieldValidations.strHelp(() => title, MAX_LENGTH_TITLE, noNewLines: true);
    AdvancedInspector.HelpItem descriptionHelp => FieldValidations.strHelp(() => description, MAX_LENGTH_DESCRIPTION, noNewLines: false);

    /// <summary>
    /// Passes each field through trimTo with its limit, so an over-long value typed in the
    /// inspector is cut back when Unity validates the object.
    /// </summary>
    public void OnValidate() {
      title = title.trimTo(MAX_LENGTH_TITLE);
      description = description.trimTo(MAX_LENGTH_DESCRIPTION);
    }

    /// <summary>
    /// Yields exactly one message when the title is empty or only whitespace, otherwise nothing.
    /// The description is not checked here.
    /// </summary>
    public IEnumerable<string> validate => 
      title.Trim().isEmpty().opt(nameof(title) + " can't be empty").asEnum();

    public override string ToString() => $"{nameof(IAPListing)}[" + 
      $"{nameof(title)}: {title}, " +
      $"{nameof(description)}: {description}" +
      "]";
  }

  [Serializable, AdvancedInspector]
  public abstract class IAP {
    /// <summary>
    /// <para>An enum which has different behaviours for different IAP product types:</para>
    /// <list type="bullet"><item><term> Permanent </term><description>
    /// <para>Behaves similarly to <see cref="Consumable"/> but amount of this IAP to buy is always 1.</para>
    /// </description>
    /// </item>
    /// <item><term> Consumable </term><description>
    /// <para>Can be bought multiple times.</para>
    /// </description></item>
    /// <item> <term> Subscription </term><description>
    /// <para> Works for the selected recurring billing period. </para>
    /// </description></item></list>
    /// </summary>
    public enum Type : byte { Consumable, Permanent, Subscription }

    public static class Type_ {
      /// <summary>
      /// Consumable and Permanent share the "managedUser" string, so only Subscription is told
      /// apart. A value outside the enum throws.
      /// </summary>
      public static readonly Str<Type> str = new Str.LambdaStr<Type>(type => {
        switch (type) {
          case Type.Consumable:
          case Type.Permanent:
            return "managedUser";
          case Type.Subscription:
            return "subscription";
          default:
            throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
      });
    }

    public enum StoreKind : byte {
      AppleStore, GooglePlay, Amazon
    }

    /// <summary>
    /// Only GooglePlayStore returns a public key. The Apple and Amazon stores return none.
    /// </summary>
    public interface Store {
      StoreKind storeKind { get; }
      Option<string> googlePlayPublicKey { get; }
    }

    /// <summary>
    /// Maps a store kind to a price in euro cents that replaces priceEuroCents for that store.
    /// </summary>
    [Serializable]
    class StorePriceDictionary : UDictionary<StoreKind, int> {}

    /// <summary>
    /// Singleton with a private constructor, so instance is the only AppleStore. AmazonStore below
    /// follows the same pattern.
    /// </summary>
    public class AppleStore : Store {
      public static readonly Store instance = new AppleStore();
      AppleStore() {}

      public StoreKind storeKind => StoreKind.AppleStore;
      public Option<string> googlePlayPublicKey => F.none<string>();
    }
    public class AmazonStore : Store {
      public static readonly Store instance = new AmazonStore();
      AmazonStore() {}

      public StoreKind storeKind => StoreKind.Amazon;
      public Option<string> googlePlayPublicKey => F.none<string>();
    }
    /// <summary>
    /// Unlike the singleton stores, instances are compared by their key string, so two objects
    /// holding the same key are equal.
    /// </summary>
    public class GooglePlayStore : Store, IEquatable<GooglePlayStore> {
      public readonly string key;

      public StoreKind storeKind => StoreKind.GooglePlay;
      public Option<string> googlePlayPublicKey => key.some();

      public GooglePlayStore(string key) { this.key = key; }
      public override string ToString() => $"GooglePlayStore(key: {key})";

      #region Equality members

      public bool Equals(GooglePlayStore other) => string.Equals(key, other.key);

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj is GooglePlayStore && Equals((GooglePlayStore) obj);
      }

      /// <summary>
      /// Because hashCode starts at 0, the result is just the key's hash, or 0 for a null key.
      /// </summary>
      public override int GetHashCode() {
        unchecked {
          var hashCode = 0;
          // ReSharper disable once NonReadonlyMemberInGetHashCode
          // ReSharper disable once BaseObjectGetHashCodeCallInGetHashCode
          hashCode = (hashCode*397) ^ (key != null ? key.GetHashCode() : 0);
          return hashCode;
        }
      }

      /// <summary>
      /// Calls the static object.Equals, which handles null and same-reference cases before it
      /// reaches the overridden Equals.
      /// </summary>
      public static bool operator ==(GooglePlayStore left, GooglePlayStore right) {
        return Equals(left, right);
      }

      public static bool operator !=(GooglePlayStore left, GooglePlayStore right) {
        return !Equals(left, right);
      }

      #endregion
    }

    /// <summary> See <see cref="Type"/> </summary>
    public abstract Type type { get; }
    public const string CURRENCY_CODE = "EUR";
    /// <summary> Max length for alphanumeric and underscore only </summary>
    const int MAX_LENGTH_ANDROID_SKU = 141;
    const string PRICE = "Price";
    /// <summary>
    /// Matches any character other than a lowercase letter, a digit, an underscore or a dot.
    /// onValidate replaces each match with "_".
    /// </summary>
    [HideInInspector]
    public static readonly Regex androidSkuValidationRegex = new Regex(@"[^a-z0-9_\.]");

    [SerializeField, FormerlySerializedAs("defaultLanguageListing")]
    IAPListing _defaultLanguageListing;
    /// <summary>
    /// When the length and newline check finds nothing wrong, a warning about Google Play purchases
    /// is shown in its place, so the field always carries a message.
    /// </summary>
    AdvancedInspector.HelpItem androidSkuHelp =>
      FieldValidations.strHelp(() => androidSku, MAX_LENGTH_ANDROID_SKU, noNewLines: true).mapVal(
        help => help.Type == HelpType.None
          ? new AdvancedInspector.HelpItem(HelpType.Warning, "Take care when changing this value, this is tied to Google Play purchases!")
          : help
      );
    /// <summary> Max 141 chars, lowercase alphanumeric, underscore and dot only </summary> 
    [SerializeField, Help("androidSkuHelp"), UniqueValue("IAP SKU")]
    string androidSku;
    /// <summary>
    /// Default price used by every store without an entry in overridePriceOnStore. The inspector
    /// limits it to 50–35000.
    /// </summary>
    [SerializeField, Group(PRICE), Expandable(AlwaysExpanded = true), RangeValue(50, 35000)]
    int priceEuroCents = 50;
    /// <summary>
    /// Used by validatePrice against the price after overrides. The string below is the same amount
    /// written for messages.
    /// </summary>
    const int AMAZON_PRICE_MINIMUM = 69;
    const string AMAZON_PRICE_MINIMUM_STR = "0.69€";
    [SerializeField, Group(PRICE), Expandable(AlwaysExpanded = true)]
    [Help(HelpType.Info, "Amazon min price is " + AMAZON_PRICE_MINIMUM_STR + " cents.")]
    StorePriceDictionary overridePriceOnStore = new StorePriceDictionary();
    [SerializeField]
    SweetPricingGroupOption _sweetPricing;

    protected IAP() {}

    /// <summary>
    /// Stores only price.cents. The per-store overrides start empty.
    /// </summary>
    protected IAP(IAPListing defaultLanguageListing, Price price, string androidSku, Option<SweetPricingGroup> sweetPricing) {
      _defaultLanguageListing = defaultLanguageListing;
      priceEuroCents = price.cents;
      this.androidSku = androidSku;
      _sweetPricing = new SweetPricingGroupOption(sweetPricing);
    }

    public IAPListing defaultLanguageListing => _defaultLanguageListing;
    /// <summary> Uses euro-cents as currency, EUR as currency type. </summary>
    public Price price(StoreKind store) => new Price(
      overridePriceOnStore.get(store).getOrElse(priceEuroCents)
    );
    public Option<SweetPricingGroup> sweetPricing => _sweetPricing;

    /// <summary>
    /// The normalized android SKU itself, without the bundle identifier prefix that getBaseSku adds
    /// for some stores.
    /// </summary>
    public string uniqueId => androidSku;

    /// <summary>
    /// Normalizes the SKU in order: null becomes "", it is cut to 141 characters and lowercased,
    /// and then each disallowed character becomes "_". Each replacement is one character for one,
    /// so the length stays within the limit. Example: "Gold Pack!" becomes "gold pack!" and then
    /// "gold_pack_".
    /// </summary>
    public virtual void onValidate() {
      defaultLanguageListing?.OnValidate();
      if (androidSku == null) androidSku = "";
      androidSku = androidSkuValidationRegex.Replace(
        androidSku.trimTo(MAX_LENGTH_ANDROID_SKU).ToLower(), "_"
      );
    }

    /// <summary>
    /// The price is the store's override if one exists, otherwise priceEuroCents. Example: a base
    /// price of 50 with no Amazon override gives 50 &lt; 69, so the message is returned. Other
    /// stores never get a message.
    /// </summary>
    Option<string> validatePrice(Store store) {
      return store.storeKind == StoreKind.Amazon && price(store.storeKind).cents < AMAZON_PRICE_MINIMUM
        ? ("Price on Amazon cannot be lower than " + AMAZON_PRICE_MINIMUM_STR).some()
        : Option<string>.None;
    }

    /// <summary>
    /// Validate that all fields required to create IAP are filled properly.
    /// </summary>
    /// <returns>Empty if validation succeeds, failure messages otherwise.</returns>
    public IEnumerable<string> validate(Store store) {
      // Joins the SKU check, the listing's messages (each prefixed with "defaultLanguageListing:
      // ") and the price check. An empty result means the product is valid for this store.
      return new[] {
        androidSku.Trim().isEmpty().opt(nameof(androidSku) + " cannot be empty").asEnum(),
        defaultLanguageListing.validate.Select(s => nameof(defaultLanguageListing) + ": " + s),
        validatePrice(store).asEnum()
      }.flatten();
    }

    /// <summary>
    /// Example: bundle "a.b" and SKU "gems_100" give "a.b.gems_100" on the Apple and Amazon stores,
    /// but just "gems_100" on Google Play.
    /// </summary>
    static string getBaseSku(Store store, string sku, string bundleIdentifier) {
      return StoreMatcher.match(
        store,
        (AppleStore a) => bundleIdentifier + "." + sku,
        (AmazonStore a) => bundleIdentifier + "." + sku,
        (GooglePlayStore a) => sku
      );
    }

    /// <summary>
    /// The base SKU is built with the running app's identifier. Only when both a sweet pricing
    /// group and a variant are present does the variant supply an SP SKU for the group's productId,
    /// which the group then folds into the store SKU. Otherwise the base SKU is returned with no SP
    /// SKU.
    /// </summary>
    public StoreAndSPSkus skuForSession(Store store, Option<Variant> variantOpt) {
      var baseSku = getBaseSku(store, androidSku, Application.identifier);
      var storeAndSPSKu = sweetPricing.zip(variantOpt).fold(
        () => new StoreAndSPSkus(F.none<SPSku>(), baseSku),
        t => {
          var spProductSku = t._2.getProductSku(t._1.productId);
          var transformedSku = t._1.transformSku(baseSku, spProductSku);
          return new StoreAndSPSkus(spProductSku.some(), transformedSku);
        }
      );
      // The check avoids building the interpolated string when debug logging is off.
      if (Log.d.isDebug())
        Log.d.debug($"{nameof(IAP)}#{nameof(skuForSession)}({this}) = {storeAndSPSKu}, spGroup = {sweetPricing}");
      return storeAndSPSKu;
    }

    /// <summary>
    /// When sweet pricing is enabled and a group is set, the loop body runs for that group and
    /// returns all of its SKUs derived from the base pair. Otherwise the result is the base SKU and
    /// price alone.
    /// </summary>
    public IEnumerable<SkuAndPrice> allSkusForStore(Store store, string bundleIdentifier, bool sweetPricingEnabled) {
      var baseSkuAndPrice = new SkuAndPrice(getBaseSku(store, androidSku, bundleIdentifier), price(store.storeKind));
      foreach (var group in sweetPricing.filter(sweetPricingEnabled))
        return group.allSkus(baseSkuAndPrice);
      return IEnumerableExts.Yield(baseSkuAndPrice);
    }

    /// <summary>
    /// Same as above, with the running app's identifier as the bundle identifier.
    /// </summary>
    public IEnumerable<SkuAndPrice> allSkusForStore(Store store, bool sweetPricingEnabled) =>
      allSkusForStore(store, Application.identifier, sweetPricingEnabled);
  }

  /// <summary> Behaves similarly to <see cref="ConsumableIAP"/>, but max of 1 is bought. </summary>
  [Serializable, AdvancedInspector]
  public class PermanentIAP : IAP {
    public override Type type => Type.Permanent;
    public PermanentIAP(IAPListing defaultLanguageListing, Price price, string androidSku, Option<SweetPricingGroup> sweetPricing): 
      base(defaultLanguageListing, price, androidSku, sweetPricing) {}
    public override string ToString() => $"{nameof(PermanentIAP)}({uniqueId})";
  }

  [Serializable, AdvancedInspector]
  public class ConsumableIAP : IAP {
    [UsedImplicitly]
    public ConsumableIAP() {}
    public override Type type => Type.Consumable;
    public override string ToString() => $"{nameof(ConsumableIAP)}({uniqueId})";
  }

  [Serializable, AdvancedInspector]
  public class SubscriptionIAP : IAP {
    public static class GooglePlay {
      /// <summary>
      /// Google Play supports the following subscription time periods:
      /// http://developer.android.com/google/play/billing/billing_overview.html#Testing-Recurring 
      /// </summary>
      public enum BillingPeriod : byte { Weekly, Monthly, ThreeMonths, SixMonths, Yearly }
    }

    // subscription specific details
    [SerializeField]
    GooglePlay.BillingPeriod _googlePlayBillingPeriod;
    /// <summary>
    /// Left empty, there is no free trial. A set value is raised to at least 3 by
    /// validateFreeTrial.
    /// </summary>
    [SerializeField, Help(HelpType.Info, "Free trials must run for at least 3 days. " +
        "At the end of the free trial, your users will be charged the full subscription price.")]
    UnityOptionUInt _googlePlayFreeTrialDays;

    /// <summary>See <see cref="GooglePlay.BillingPeriod"/></summary>
    public GooglePlay.BillingPeriod googlePlayBillingPeriod => _googlePlayBillingPeriod;
    public Option<uint> googlePlayFreeTrialDays => _googlePlayFreeTrialDays.value;

    public override Type type => Type.Subscription;

    private SubscriptionIAP() {}

    public SubscriptionIAP(
      IAPListing defaultLanguageListing, Price price, string androidSku, Option<SweetPricingGroup> sweetPricing,
      GooglePlay.BillingPeriod googlePlayBillingPeriod, Option<uint> googlePlayFreeTrialDays
    ) : base(defaultLanguageListing, price, androidSku, sweetPricing) {
      _googlePlayBillingPeriod = googlePlayBillingPeriod;
      _googlePlayFreeTrialDays = new UnityOptionUInt(googlePlayFreeTrialDays);
    }

    public override string ToString() => $"{nameof(SubscriptionIAP)}({uniqueId})";

    /// <summary>
    /// Runs the base SKU and listing normalization first, then clamps the free trial.
    /// </summary>
    public override void onValidate() {
      base.onValidate();
      validateFreeTrial(_googlePlayFreeTrialDays);
    }

    /// <summary>
    /// Maps only a present value, so an empty option stays empty. Example: 1 day becomes 3, and 7
    /// days stays 7.
    /// </summary>
    public static void validateFreeTrial(Ref<Option<uint>> freeTrial) {
      freeTrial.value = freeTrial.value.map(days => Math.Max(3u, days));
    }
  }

  [Serializable, AdvancedInspector]
  public class VirtualCurrencyIAP : ConsumableIAP {
    [SerializeField, FormerlySerializedAs("amount")]
    int _amount;
    [SerializeField, FormerlySerializedAs("extraAmount")]
    int _extraAmount;

    /// <summary> Number of coins </summary>
    public int amount => _amount;
    /// <summary> Bonus amount </summary>
    public int extraAmount => _extraAmount;
    /// <summary> Sum of amount and bonus amount. </summary>
    public int totalAmount => amount + extraAmount;

    /// <summary>
    /// Example: amount 100 and extra 20 print as "VirtualCurrencyIAP(gems_100, 100+20=120)".
    /// </summary>
    public override string ToString() => $"{nameof(VirtualCurrencyIAP)}({uniqueId}, {amount}+{extraAmount}={totalAmount})";
  }

  /// <summary>
  /// Value pair compared by SKU string and price, so separately built pairs with equal contents are
  /// equal.
  /// </summary>
  public struct SkuAndPrice : IEquatable<SkuAndPrice> {
    public readonly string sku;
    public readonly Price price;

    public SkuAndPrice(string sku, Price price) {
      this.sku = sku;
      this.price = price;
    }

    public bool Equals(SkuAndPrice other) {
      return string.Equals(sku, other.sku) && price == other.price;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj))
        return false;
      return obj is SkuAndPrice && Equals((SkuAndPrice) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // Combines the SKU hash, or 0 for null, times 397 with the price hash, letting overflow
        // wrap.
        return ((sku != null ? sku.GetHashCode() : 0)*397) ^ price.GetHashCode();
      }
    }

    public static bool operator ==(SkuAndPrice left, SkuAndPrice right) {
      return left.Equals(right);
    }

    public static bool operator !=(SkuAndPrice left, SkuAndPrice right) {
      return !left.Equals(right);
    }

    public override string ToString() => $"{nameof(SkuAndPrice)}[{sku} @ {price}]";
  }
}
