/*
 * Chooses the in-app billing implementation at startup. Outside the editor, absent init data gives
 * the shared fake implementation, while present data builds the initial OpenIAB-backed state from
 * the analytics, data, items, pricing and store. Inside the editor the editor implementation is
 * used, and the analytics, init data and item list are ignored.
 */
using System.Collections.Immutable;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.sweet_pricing;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.tlpiab {
  public static class TLPIAB {
    public struct InitData {
      /// <summary>
      /// Holds the platform-specific data, with iOS on the left and Android on the right.
      /// </summary>
      public readonly Either<IOSInitData, AndroidInitData> os;

      public InitData(Either<IOSInitData, AndroidInitData> os) { this.os = os; }
    }

    public struct IOSInitData {
      /// <summary>
      /// Has no fields, so its default value serves as the single instance.
      /// </summary>
      public static readonly IOSInitData instance = default(IOSInitData);
    }

    public struct AndroidInitData {
      public readonly Option<string>
        publicKey;

      public AndroidInitData(Option<string> publicKey) {
        this.publicKey = publicKey;
      }
    }

    public static ITLPIAB create(
      LORVARELAnalytics analytics,
      Option<InitData> opts,
      ImmutableArray<IAP> iaps,
      Option<SweetPricingInitialized> sweetPricing,
      IAP.Store store
    ) {
      if (!Application.isEditor) return opts.fold<ITLPIAB>(
        FakeTLPIAB.instance, data => new TLPIABOpenIAB.Initial(analytics, data, iaps, sweetPricing, store)
      );
      else {
        ITLPIAB editorTLPIAB = new EditorTLPIAB(store, sweetPricing);
        return editorTLPIAB;
      }
    }
  }
}
