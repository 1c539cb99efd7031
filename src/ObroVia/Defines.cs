namespace com.beltelor.ObroVia {
  // The build's scripting define symbols, as constants.
  public static class Defines {
    public const bool AMAZON_PLATFORM =
#if AMAZON_PLATFORM
      true;
#else
      false;
#endif
  }
}
