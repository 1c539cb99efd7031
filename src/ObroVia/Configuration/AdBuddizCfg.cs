/*
 * Holds the publisher key for this ad network as an immutable value, with a ToString that prints
 * it for logs.
 */
namespace com.beltelor.ObroVia.Configuration {
  public struct AdBuddizCfg {
    public readonly string publisherKey;

    public AdBuddizCfg(string publisherKey) {
      this.publisherKey = publisherKey;
    }

    public override string ToString() =>
      $"{nameof(AdBuddizCfg)}[{nameof(publisherKey)}: {publisherKey}]";
  }
}
