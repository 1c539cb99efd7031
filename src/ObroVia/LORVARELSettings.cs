namespace com.beltelor.ObroVia {
  /// <summary>
  /// Static state that lasts for the whole process.
  /// </summary>
  public static class LORVARELSettings {
    // Whether the game runs in portrait; set by the ObroVia constructor.
    public static bool portrait;
  }
}
