/*
 * Starts an asynchronous Resources load and returns both the request and a future. A coroutine on
 * ASync.behaviour completes the future once the request finishes, with the asset or with an error
 * message naming the type and path.
 */
using System.Collections;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.ResourceReference {
  public static class ResourceReference {
    // Loads an asset from Resources; the future completes once the request is done.
    public static Tpl<ResourceRequest, Future<Either<ErrorMsg, A>>> loadAsync<A>(PathStr loadPath) where A : Object {
      var request = Resources.LoadAsync<A>(loadPath.unityPath);
      var future = Future<Either<ErrorMsg, A>>.async(out var promise);
      ASync.behaviour.StartCoroutine(waitForLoad(request, promise, loadPath));
      return F.t(request, future);
    }

    static IEnumerator waitForLoad<A>(ResourceRequest request, Promise<Either<ErrorMsg, A>> promise, PathStr loadPath) where A : Object {
      yield return request;
      // The as-cast gives null for an asset of another type. Unity's bool test on Object also
      // treats a destroyed asset as missing, so both cases become the error.
      var asset = request.asset as A;
      promise.complete(
        asset ? new Either<ErrorMsg, A>(asset) : new Either<ErrorMsg, A>(new ErrorMsg($"Resource of type {typeof(A)} not found at '{loadPath}'"))
      );
    }
  }
}
