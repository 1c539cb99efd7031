using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.caching {
  // Named blobs of A kept between runs.
  public interface ICache<A> {
    ICachedBlob<A> blobFor(string name);
  }

  public interface ICachedBlob {
    // Whether something is stored.
    bool cached { get; }
    Try<Unit> clear();
  }

  public interface ICachedBlob<A> : ICachedBlob {
    Try<Unit> store(A data);
    // None when nothing is stored.
    Option<Try<A>> read();
  }
}
