using System;

namespace com.beltelor.LORVARELLib.validations {
  // Marks a field whose value must differ from the same field of every other object in the category.
  [AttributeUsage(AttributeTargets.Field)]
  public class UniqueValueAttribute : Attribute {
    public readonly string category;
    public UniqueValueAttribute(string category) { this.category = category; }
  }
}
