/*
 * Wraps an ad show outcome as Either a failure or a value, with shared Unit instances for success
 * and the two failure kinds.
 */
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.AdNetworks {
  public static class AdShowResult {
    public readonly static AdShowResult<Unit>
      success = new AdShowResult<Unit>(F.unit),
      failCheck = new AdShowResult<Unit>(AdShowFailure.FailCheck),
      failException = new AdShowResult<Unit>(AdShowFailure.FailException);
  }

  public struct AdShowResult<A> {
    public readonly Either<AdShowFailure, A> result;

    public AdShowResult(Either<AdShowFailure, A> result) { this.result = result; }
  }
}
