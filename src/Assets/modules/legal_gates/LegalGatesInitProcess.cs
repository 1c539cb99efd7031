/*
 * Chains two startup dialogs into one future of the player's date of birth. The consent gate is
 * shown until the player has agreed once, and the age gate is shown until a birth date has been
 * stored. Both answers persist in player prefs, so later runs go straight to the stored date, and
 * each gate's game object is destroyed whether it was shown or skipped. Analytics record when
 * consent is presented and passed and when the age gate is passed.
 */
using System;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Exts;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.legal_gates {
  public static class LegalGatesInitProcess {
    public static Future<DateTime> startConsentGate(
      [NotNull] ConsentGate consentGate, [NotNull] AgeGate ageGate,
      [NotNull] LORVARELAnalytics analytics
    ) {
      // Stores the flag under this key with false as the default, so the first run shows the
      // consent dialog.
      var consentPrefVal = PrefVal.player.boolean("agreeded_on_consent", false);
      if (!consentPrefVal.value) {
        analytics.report(new AE_Generic(AE_Generic.Kind.ConsentPresented));
        if (Log.d.isDebug()) Log.d.debug($"[{nameof(LegalGatesInitProcess)}] Starting consent dialog");
        var initObj = new ConsentGate.Init(consentGate);
        return 
          initObj.continueClicked.toFuture()
          .flatMap(_ => {
            consentPrefVal.value = true;
            consentGate.gameObject.destroy();
            analytics.report(new AE_Generic(AE_Generic.Kind.ConsentPassed));
            return startAgeGate(ageGate, analytics);
          });
      }
      else {
        // Consent was already given, so the dialog is destroyed without being shown and no consent
        // analytics are sent.
        consentGate.gameObject.destroy();
        return startAgeGate(ageGate, analytics);
      }
    }

    public static Future<DateTime> startAgeGate(
      [NotNull] AgeGate ageGate, [NotNull] LORVARELAnalytics analytics
    ) {
      // The stored option defaults to None, and a saved date makes the loop below return at once
      // with that date.
      var dateOfBirth = PrefVal.player.custom<Option<DateTime>>(
        "date_of_birth", Option<DateTime>.None, SerializedRW.opt(SerializedRW.dateTime)
      );
      // No validation is made, player is trusted to have entered the date truthfully.
      foreach (var value in dateOfBirth.value) {
        ageGate.gameObject.destroy();
        return Future.successful(value);
      }

      if (Log.d.isDebug()) Log.d.debug($"[{nameof(LegalGatesInitProcess)}] Starting age gate dialog.");
      // Passes the dialog the currently stored option, which is None at this point.
      var initObj = new AgeGate.Init(ageGate, dateOfBirth.value);
      // On completion, the dialog is destroyed, the date is saved for later runs and the pass is
      // reported. Callers receive the same dateSelected future.
      initObj.dateSelected
      .onComplete(date => {
        ageGate.gameObject.destroy();
        dateOfBirth.value = date.some();
        analytics.report(new AE_Generic(AE_Generic.Kind.AgeGatePassed));
      });
      return initObj.dateSelected;
    }
  }
}
