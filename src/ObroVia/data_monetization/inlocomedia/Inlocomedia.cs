/*
 * Initializes with an app key and the user's data monetization consent flag.
 */
namespace com.beltelor.ObroVia.data_monetization.inlocomedia {
  public interface InlocomediaDataMonetization {
    void init(string appKey, bool agreedOnDataMonetization);
  }
}
