using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks {
  public static class AdShowResult {
    public readonly static AdShowResult<Unit>
      success = new AdShowResult<Unit>(F.unit),
      failCheck = new AdShowResult<Unit>(AdShowFailure.ADS_UNAVAILABLE),
      failException = new AdShowResult<Unit>(AdShowFailure.EXCEPTION_WHILE_SHOWING);
  }

  public struct AdShowResult<A> {
    public readonly Either<AdShowFailure, A> result;

    public AdShowResult(Either<AdShowFailure, A> result) { this.result = result; }
  }
}
