/*
 * Holds a store price as text; ToString gives StorePrice(text).
 */
namespace com.beltelor.ObroVia.tlpiab {
  public struct StorePrice {
    public readonly string price;
    public StorePrice(string price) { this.price = price; }
    public override string ToString() => $"{nameof(StorePrice)}({price})";
  }
}
