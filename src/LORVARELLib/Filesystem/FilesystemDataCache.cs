using System.IO;
using com.beltelor.LORVARELLib.caching;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Filesystem {
  // Blobs kept as files in one directory, named by the blob's name.
  public class FilesystemDataCache : ICache<byte[]> {
    // Under Application.persistentDataPath; None when the directory can't be made.
    public static readonly LazyVal<Option<FilesystemDataCache>> persistent = F.lazy(() =>
      F.doTry(() => {
        var dir = PathStr.a(Application.persistentDataPath) / "cache";
        Directory.CreateDirectory(dir);
        return new FilesystemDataCache(dir);
      }).getOrLog($"Can't create the {nameof(FilesystemDataCache)} directory")
    );

    public readonly PathStr root;

    public FilesystemDataCache(PathStr root) { this.root = root; }

    public ICachedBlob<byte[]> blobFor(string name) => new FileCachedBlob(root / name);

    public override string ToString() => $"{nameof(FilesystemDataCache)}({root})";
  }
}
