using System.Collections;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib {
  // The request was stopped before it finished.
  public struct Cancelled {
    public override string ToString() => nameof(Cancelled);
  }

  // A request that finished with an error.
  public struct WWWError {
    public readonly WWW www;
    public string error => www.error;

    public WWWError(WWW www) { this.www = www; }

    public override string ToString() => $"WWWError({www.url}: {error})";
  }

  public static class WWWExts {
    // Once forced, waits for the request: the future completes once it is done.
    public static LazyVal<Future<Either<Cancelled, Either<WWWError, WWW>>>> toFuture(this WWW www) => F.lazy(() => {
      Promise<Either<Cancelled, Either<WWWError, WWW>>> promise;
      var f = Future<Either<Cancelled, Either<WWWError, WWW>>>.async(out promise);
      ASync.behaviour.StartCoroutine(waitFor(www, promise));
      return f;
    });

    static IEnumerator waitFor(WWW www, Promise<Either<Cancelled, Either<WWWError, WWW>>> promise) {
      yield return www;
      promise.complete(new Either<Cancelled, Either<WWWError, WWW>>(
        string.IsNullOrEmpty(www.error) ? new Either<WWWError, WWW>(www) : new Either<WWWError, WWW>(new WWWError(www))
      ));
    }
  }
}
