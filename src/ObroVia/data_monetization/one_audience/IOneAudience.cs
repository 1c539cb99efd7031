/*
 * Starts with an app key; optOut is the only other operation.
 */
namespace com.beltelor.ObroVia.data_monetization.one_audience {
  public interface IOneAudience {
    void init(string appKey);
    void optOut();
  }
}
