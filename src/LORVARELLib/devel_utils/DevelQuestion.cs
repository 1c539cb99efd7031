using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.devel_utils {
  // Asks the developer a yes/no question while testing. Off the editor, or when nobody answers, it gives the default.
  public static class DevelQuestion {
    // Set by the host that plays the developer's part.
    public static Option<bool> answer = Option<bool>.None;

    public static bool askDeveloper(string title, bool defaultAnswer, string question, string yes, string no) =>
      answer.getOrElse(defaultAnswer);
  }
}
