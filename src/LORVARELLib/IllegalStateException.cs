using System;

namespace com.beltelor.LORVARELLib {
  // The object is in a state where the call makes no sense (java.lang.IllegalStateException).
  public class IllegalStateException : Exception {
    public IllegalStateException(string message) : base(message) {}
  }
}
