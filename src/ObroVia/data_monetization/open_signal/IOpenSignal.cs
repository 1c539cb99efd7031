/*
 * Single init call taking only the user's data monetization consent.
 */
namespace com.beltelor.ObroVia.data_monetization.open_signal {
  public interface IOpenSignal {
    void init(bool agreedOnDataMonetization);
  }
}
