namespace com.beltelor.ObroVia {
  // The parts of the SDK that this build of the game includes.
  public static class Parts {
    public const bool obrovia_config = true, obrovia_ads = true;
  }

  public static class LORVARELSettings {
    // Whether the game runs in portrait; set by the ObroVia constructor.
    public static bool portrait;
  }
}
