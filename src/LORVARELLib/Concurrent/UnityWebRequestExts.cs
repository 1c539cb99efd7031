using System;
using System.Collections;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine.Networking;

namespace com.beltelor.LORVARELLib.Concurrent {
  // The request got no answer at all.
  public struct NoInternetMessage {
    public readonly string message;
    public NoInternetMessage(string message) { this.message = message; }
    public override string ToString() => $"{nameof(NoInternetMessage)}({message})";
  }

  /// <summary>
  /// Why a request failed: a LogEntry for an HTTP error status, or a NoInternetMessage when no
  /// answer came.
  /// </summary>
  public struct WebRequestError {
    public readonly string url;
    public readonly Either<LogEntry, NoInternetMessage> message;

    public WebRequestError(string url, Either<LogEntry, NoInternetMessage> message) {
      this.url = url;
      this.message = message;
    }

    public override string ToString() => $"{nameof(WebRequestError)}({url}: {message})";
  }

  public static class UnityWebRequestExts {
    // Sends the request; completes with the answer turned by onSuccess, or the error.
    public static Future<Either<WebRequestError, A>> toFuture<A>(this UnityWebRequest req, Fn<UnityWebRequest, A> onSuccess) {
      var f = Future<Either<WebRequestError, A>>.async(out var promise);
      // The request is sent at once. The coroutine on ASync.behaviour only waits for it.
      ASync.behaviour.StartCoroutine(waitFor(req, req.SendWebRequest(), onSuccess, promise));
      return f;
    }

    static IEnumerator waitFor<A>(
      UnityWebRequest req, UnityWebRequestAsyncOperation op, Fn<UnityWebRequest, A> onSuccess,
      Promise<Either<WebRequestError, A>> promise
    ) {
      yield return op;
      // The request is disposed after the promise completes, even when onSuccess throws. onSuccess
      // must take all it needs from req before it returns.
      try {
        if (req.isNetworkError)
          promise.complete(new WebRequestError(req.url, new Either<LogEntry, NoInternetMessage>(new NoInternetMessage(req.error))));
        else if (req.isHttpError)
          promise.complete(new WebRequestError(req.url, new Either<LogEntry, NoInternetMessage>(
            LogEntry.simple($"{req.method} {req.url} answered {req.responseCode}: {req.error}")
          )));
        else promise.complete(onSuccess(req));
      }
      finally { req.Dispose(); }
    }
  }
}
