namespace com.beltelor.ObroVia {
  // The parts of the SDK that this build of the game includes.
  public static class Parts {
    /// <summary>
    /// These are constants, so code that checks them is settled at compile time.
    /// </summary>
    public const bool obrovia_config = true, obrovia_ads = true;
  }
}
