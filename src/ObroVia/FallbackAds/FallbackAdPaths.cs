/*
 * Derives the editor-side and runtime paths for a named set of fallback ads from a single name.
 * Editor paths sit under BuildPaths.GENERATED_RESOURCES_DIR and end in .asset, while runtime paths
 * are relative to the name with no extension.
 */
using com.beltelor.LORVARELLib.Filesystem;

namespace com.beltelor.ObroVia.FallbackAds {
  public class FallbackAdPaths {
    public readonly PathStr runtimeResourcesAssetPath,
                            editorResourcesAssetPath,
                            editorResourcesAdsDirectory;
    readonly PathStr runtimeResourcesAdsDirectory;

    public FallbackAdPaths(string name) {
      editorResourcesAssetPath = (BuildPaths.GENERATED_RESOURCES_DIR / PathStr.a($"{name}.asset"));
      editorResourcesAdsDirectory = BuildPaths.GENERATED_RESOURCES_DIR / name;
      runtimeResourcesAdsDirectory = PathStr.a(name);
      // The runtime asset path and the runtime ads directory are the same path, the bare name.
      runtimeResourcesAssetPath = runtimeResourcesAdsDirectory;
    }

    /// <summary>
    /// For an ad "abc" this gives name/abc.asset under the generated resources directory, and
    /// adRuntimePath gives name/abc.
    /// </summary>
    public PathStr adEditorPath(string androidSku) => 
      editorResourcesAdsDirectory / $"{androidSku}.asset";
    
    public PathStr adRuntimePath(string androidSku) =>
      runtimeResourcesAdsDirectory / androidSku;
  }
}
