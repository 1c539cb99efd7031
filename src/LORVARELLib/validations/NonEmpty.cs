using System;

namespace com.beltelor.LORVARELLib.validations {
  // Marks a collection field that must have at least one element.
  [AttributeUsage(AttributeTargets.Field)]
  public class NonEmptyAttribute : Attribute {}
}
