using System;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Concurrent {
  public static class FutureEitherMapExts {
    // Maps the Right side; a Left stays as it is.
    public static Future<Either<L, B>> mapT<L, A, B>(this Future<Either<L, A>> future, Fn<A, B> mapper) =>
      future.map(e => e.fold(l => new Either<L, B>(l), a => new Either<L, B>(mapper(a))));
  }
}
