/*
 * Defines four immutable hit values for events, screen views, items and timings, each with an
 * optional referrer. withReferrer copies every field into a new value whose referrer is set, which
 * is how GAClient fills in a default. ToString lists each field by name for logging; a null label
 * prints as empty.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.GoogleAnalytics {
  public struct GAEvent {
    // GA requires category and action; label may be null.
    public readonly string category, action, label;
    public readonly Option<GAReferrer> referrer;

    /// <summary>
    /// Only category has to be given. action and label default to null, and referrer to its default
    /// value.
    /// </summary>
    public GAEvent(
      string category, string action = null, string label = null, Option<GAReferrer> referrer = default
    ) {
      this.category = category;
      this.action = action;
      this.label = label;
      this.referrer = referrer;
    }

    /// <summary>
    /// Replaces any referrer already present. The other fields are copied unchanged.
    /// </summary>
    public GAEvent withReferrer(GAReferrer referrer) =>
      new GAEvent(category, action, label, referrer.some());

    public override string ToString() =>
      $"{nameof(GAEvent)}[" +
      $"{nameof(category)}: {category}, " +
      $"{nameof(action)}: {action}, " +
      $"{nameof(label)}: {label}, " +
      $"{nameof(referrer)}: {referrer}" +
      "]";
  }

  public struct GAAppView {
    public readonly string screenName;
    public readonly Option<GAReferrer> referrer;

    public GAAppView(string screenName, Option<GAReferrer> referrer = default) {
      this.screenName = screenName;
      this.referrer = referrer;
    }

    /// <summary>
    /// Keeps the screen name and sets only the referrer.
    /// </summary>
    public GAAppView withReferrer(GAReferrer referrer) => new GAAppView(screenName, referrer.some());

    public override string ToString() =>
      $"{nameof(GAAppView)}[{nameof(screenName)}: {screenName}, {nameof(referrer)}: {referrer}]";
  }

  public struct GAItem {
    public readonly string transactionId, name;
    /// <summary>
    /// price is a double and quantity an int, so a line's total is left to whatever reads the hit.
    /// </summary>
    public readonly double price;
    public readonly int quantity;
    public readonly Option<GAReferrer> referrer;

    public GAItem(
      string transactionId, string name, double price, int quantity,
      Option<GAReferrer> referrer = default
    ) {
      this.transactionId = transactionId;
      this.name = name;
      this.price = price;
      this.quantity = quantity;
      this.referrer = referrer;
    }

    /// <summary>
    /// Copies the transaction id, name, price and quantity unchanged and sets only the referrer.
    /// </summary>
    public GAItem withReferrer(GAReferrer referrer) =>
      new GAItem(transactionId, name, price, quantity, referrer.some());

    public override string ToString() =>
      $"{nameof(GAItem)}[" +
      $"{nameof(transactionId)}: {transactionId}, " +
      $"{nameof(name)}: {name}, " +
      $"{nameof(price)}: {price}, " +
      $"{nameof(quantity)}: {quantity}, " +
      $"{nameof(referrer)}: {referrer}" +
      "]";
  }

  public struct GATiming {
    public readonly string category, variable;
    /// <summary>
    /// The duration is held in whole milliseconds.
    /// </summary>
    public readonly int timeMs;
    public readonly string label;
    public readonly Option<GAReferrer> referrer;

    public GATiming(
      string category, string variable, int timeMs, string label = null,
      Option<GAReferrer> referrer = default
    ) {
      this.category = category;
      this.variable = variable;
      this.timeMs = timeMs;
      this.label = label;
      this.referrer = referrer;
    }

    /// <summary>
    /// Copies category, variable, timeMs and label unchanged and sets only the referrer.
    /// </summary>
    public GATiming withReferrer(GAReferrer referrer) =>
      new GATiming(category, variable, timeMs, label, referrer.some());

    public override string ToString() =>
      $"{nameof(GATiming)}[" +
      $"{nameof(category)}: {category}, " +
      $"{nameof(variable)}: {variable}, " +
      $"{nameof(timeMs)}: {timeMs}, " +
      $"{nameof(label)}: {label}, " +
      $"{nameof(referrer)}: {referrer}" +
      "]";
  }
}
