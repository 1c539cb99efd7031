using System;
using AdvancedInspector;

namespace com.beltelor.LORVARELLib.Components.Validation {
  public static class FieldValidations {
    // Inspector help for a string field: its length against maxLength, and new lines when they are not allowed.
    public static HelpItem strHelp(Fn<string> value, int maxLength, bool noNewLines) {
      var s = value() ?? "";
      if (s.Length > maxLength) return new HelpItem(HelpType.Error, $"Too long: {s.Length}/{maxLength} characters.");
      if (noNewLines && s.Contains("\n")) return new HelpItem(HelpType.Error, "New lines are not allowed.");
      return new HelpItem(HelpType.None, $"{s.Length}/{maxLength} characters.");
    }
  }
}
