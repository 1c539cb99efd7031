/*
 * Keeps raw bytes in one file, and through the nested wrapper keeps values of A serialized into
 * such a file. Every operation catches exceptions into a Try instead of throwing. The read method
 * gives None when the file does not exist.
 */
using System.IO;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.caching {
  // The bytes of one file.
  public class FileCachedBlob : ICachedBlob<byte[]> {
    public readonly PathStr path;

    public FileCachedBlob(PathStr path) { this.path = path; }

    // A file holding a serialized A; one whose bytes can't be deserialized reads as defaultValue.
    public static ICachedBlob<A> a<A>(ISerializedRW<A> rw, PathStr path, A defaultValue) =>
      new Serialized<A>(new FileCachedBlob(path), rw, defaultValue);

    public bool cached => File.Exists(path);

    /// <summary>
    /// A file deleted between the Exists check and the read gives a failed Try rather than None.
    /// </summary>
    public Option<Try<byte[]>> read() => cached ? F.doTry(() => File.ReadAllBytes(path)).some() : Option<Try<byte[]>>.None;

    public Try<Unit> store(byte[] data) => F.doTry(() => {
      // Missing parent folders are created first. GetFullPath makes a bare file name resolve
      // against the working directory, so GetDirectoryName is not empty.
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
      File.WriteAllBytes(path, data);
    });

    /// <summary>
    /// Deleting a file that does not exist succeeds, because File.Delete ignores it.
    /// </summary>
    public Try<Unit> clear() => F.doTry(() => File.Delete(path));

    public override string ToString() => $"{nameof(FileCachedBlob)}({path})";

    class Serialized<A> : ICachedBlob<A> {
      readonly ICachedBlob<byte[]> blob;
      readonly ISerializedRW<A> rw;
      readonly A defaultValue;

      public Serialized(ICachedBlob<byte[]> blob, ISerializedRW<A> rw, A defaultValue) {
        this.blob = blob;
        this.rw = rw;
        this.defaultValue = defaultValue;
      }

      public bool cached => blob.cached;
      public Try<Unit> clear() => blob.clear();
      /// <summary>
      /// A serialize exception becomes the failed Try, and the file is left untouched.
      /// </summary>
      public Try<Unit> store(A data) => F.doTry(() => rw.serialize(data)).toEither.fold(e => new Try<Unit>(e), blob.store);

      public Option<Try<A>> read() => blob.read().map(t => t.toEither.fold(
        e => new Try<A>(e),
        bytes => new Try<A>(rw.deserialize(bytes, 0).fold(defaultValue, info => info.value))
      ));

      public override string ToString() => $"{blob}[{typeof(A).Name}]";
    }
  }
}
