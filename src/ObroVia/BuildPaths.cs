using com.beltelor.LORVARELLib.Filesystem;

namespace com.beltelor.ObroVia {
  // Where the build writes the assets it generates for the game.
  public static class BuildPaths {
    /// <summary>
    /// Relative to the project root. A folder named Resources is what Unity's Resources.Load reads
    /// from.
    /// </summary>
    public static readonly PathStr GENERATED_RESOURCES_DIR = "Assets/Generated/Resources";
  }
}
