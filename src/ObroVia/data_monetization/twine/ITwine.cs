/*
 * init takes test mode, tag, token and optional user details and settings; deactivate is the only
 * other operation.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.data_monetization.twine {
  public interface ITwine {
    void init(
      bool enableTestMode, string tag, string token, Option<int> birthYear, Option<Gender> gender,
      Option<string> emailOpt, Option<bool> wifiOnly, Option<int> signalQueueSize
    );
    void deactivate();
  }
}
