using System.Text;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.errors_in_your_face {
  // Keeps the errors the game logs, to put them in the developer's face on screen.
  public static class ErrorsInYourFace {
    public class Init {
      readonly int maxChars;
      readonly StringBuilder errors = new StringBuilder();

      public bool enabled { get; set; }

      public Init(int maxChars) {
        this.maxChars = maxChars;
        Application.logMessageReceived += (message, stackTrace, type) => {
          if (type == LogType.Log || type == LogType.Warning) return;
          errors.Append($"[{type}] {message}\n");
          if (errors.Length > maxChars) errors.Remove(0, errors.Length - maxChars);
        };
      }

      // What the overlay shows: the latest errors, while enabled.
      public string text => enabled ? errors.ToString() : "";
    }
  }
}
