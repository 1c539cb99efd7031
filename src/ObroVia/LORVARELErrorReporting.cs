/*
 * On first call, it registers Sentry error reporting with the logger. A static flag makes later
 * calls return at once. Each report is tagged with the bundle identifier, carries the product name
 * as extra data, and names the user by the analytics client id.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Logger.Reporting;
using com.beltelor.ObroVia.Vendor.SentryAndroid;

namespace com.beltelor.ObroVia {
  public static class LORVARELErrorReporting {
    static bool initialized;

    // Once: on Android, the errors that the logs write go to Sentry through its Java bridge.
    public static void init() {
      if (initialized) return;
      initialized = true;
      // Iterating the Option runs zero or one time. With no bridge nothing is registered, yet the
      // flag stays set, so a later call will not try again.
      foreach (var bridge in SentryAndroidAPI.instance)
        ErrorReporter.registerToLog(bridge.createOnError(new SentryAPI.SendOnErrorData(
          new Dictionary<string, SentryAPI.Tag> { { "bundleIdentifier", new SentryAPI.Tag(GeneratedBuildInfo.bundleIdentifier) } },
          new Dictionary<string, string> { { "productName", GeneratedBuildInfo.productName } },
          new SentryAPI.UserInterface(
            new SentryAPI.UserId(ObroViaAnalytics.clientId).some(), Option<string>.None, Option<SentryAPI.IpAddress>.None,
            Option<string>.None, new Dictionary<string, string>()
          ).some(),
          new ExtraData(add => {}, add => {})
        )));
    }
  }
}
