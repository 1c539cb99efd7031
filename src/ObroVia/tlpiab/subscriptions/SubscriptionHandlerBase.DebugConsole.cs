/*
 * Adds debug-console entries for a handler's purchase flags, state and server validation under a
 * group named after its type and id. Entries are passed as lambdas, so values are read when the
 * console runs them.
 */
using System.Linq;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.ObroVia.tlpiab.subscriptions {
  abstract partial class SubscriptionHandlerBase : ISubscriptionHandler {
    public void registerInDebugConsole(DConsole dc) {
      // For example, a subclass named Foo with id "s1" registers under "Foo/s1".
      var registrar = dc.registrarFor($"{GetType().Name}/{uniqueId}");
      registrar.register($"{uniqueId} iab purchased?", () => purchasedFromIab.value);
      // Each IAP gets two entries keyed by its own id, so several IAPs do not collide.
      foreach (var iap in iaps) {
        registrar.register($"{iap.uniqueId} iab purchased?", () => iab.isPurchased(iap));
        registrar.register($"{iap.uniqueId} purchase details", () => iab.getState(iap).isPurchased);
      }
      registrar.registerToggle("ForceActive", dConsoleForceActive);
      registrar.register("subscriptionActive", () => subscriptionActive);
      registrar.register("state", () => state);
      // Calls the validator with one placeholder email and an empty token list.
      registrar.register(
        "Check server with test email", 
        () => 
          ServerSubscriptionValidator.validateSubscription(
            googleAccountEmails: NonEmpty.array("test@test.com"), 
            tokens: Enumerable.Empty<ServerSubscriptionValidator.AndroidSubscriptionToken>()
          )
      );
      // Same check plus one token built from the bundle id and this handler's id; rightOrThrow
      // throws if building the token failed.
      registrar.register(
        "Check server with test email and token", 
        () => 
          ServerSubscriptionValidator.validateSubscription(
            googleAccountEmails: NonEmpty.array("test@test.com"), 
            tokens: new [] { 
              ServerSubscriptionValidator.AndroidSubscriptionToken
                .a(GeneratedBuildInfo.bundleIdentifier, uniqueId, "EDITOR_TEST_TOKEN")
                .rightOrThrow
            }
          )
      );
    }
  }
}
