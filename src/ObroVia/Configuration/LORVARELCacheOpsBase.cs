/*
 * Stores, reads and erases cached config values of type A in byte blobs, using the serializer each
 * subclass supplies. Failures are logged rather than thrown, and read erases a blob whose contents
 * cannot be read or deserialized.
 */
using System.IO;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.ObroVia.Configuration {
  public abstract class LORVARELCacheOpsBase<A> {
    public abstract ISerializedRW<A> serializedRW { get; }

    public void store(ICachedBlob<byte[]> blob, A cfgSrc, ILog log) {
      blob.store(serializedRW.serialize(cfgSrc).toArray()).voidFold(
        _ => { if (log.isInfo()) log.info($"Fetched config cached to {blob}"); }, 
        e => {
          // Ignore disk full exceptions
          var ioE = e as IOException;
          // Only an IOException whose message contains "Disk full." is silenced; any other failure
          // logs a warning.
          if (!F.opt(ioE).exists(_e => _e.Message.Contains("Disk full."))) {
            if (log.isWarn()) log.warn($"Can't cache fetched config to {blob}: {e}");
          }
        }
      );
    }

    public Option<A> read(ICachedBlob<byte[]> blob, ILog log) {
      // Only the first read result is used, since the loop body always returns; when the blob
      // yields nothing, the method falls through to none.
      foreach (var tryResult in blob.read()) {
        var mayBeA =
          tryResult.toEither.map(
            e => $"Reading file failed: {e}",
            r => serializedRW.deserialize(r, 0).map(a => a.value).toRight($"Can't deserialize {r} as {typeof(A)}")
          ).flatten();

        foreach (var readFailure in mayBeA.leftValue) {
          if (log.isInfo()) log.info($"Reading cached config from {blob} failed, will erase. Error was: {readFailure}");
          delete(blob, log);
        }

        // Gives the value on success, or none on a left after the blob was deleted above.
        return mayBeA.rightValue;
      }
      return F.none<A>();
    }

    public void delete(ICachedBlob blob, ILog log) {
      foreach (var exception in blob.clear().exception) {
        if (log.isInfo()) log.info($"Deleting corrupt cached config from {blob} failed. Error was: {exception}");
      }
    }
  }
}
