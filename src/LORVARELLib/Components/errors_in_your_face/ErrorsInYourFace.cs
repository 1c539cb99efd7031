using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.LORVARELLib.Components.errors_in_your_face {
  // Keeps the errors the game logs, to put them in the developer's face on screen.
  public static class ErrorsInYourFace {
    public class Init {
      readonly int maxChars;
      readonly StringBuilder errors = new StringBuilder();
      // Over the game, hidden while disabled; gone with the run it was made in.
      readonly Text overlay;
      bool _enabled;

      public bool enabled {
        get => _enabled;
        set { _enabled = value; refresh(); }
      }

      public Init(int maxChars) {
        this.maxChars = maxChars;
        var go = new GameObject("ErrorsInYourFace");
        Object.DontDestroyOnLoad(go);
        go.AddComponent<Canvas>().sortingOrder = short.MaxValue - 1;
        overlay = go.AddComponent<Text>();
        overlay.raycastTarget = false;
        refresh();
        Application.logMessageReceived += (message, stackTrace, type) => {
          if (type == LogType.Log || type == LogType.Warning) return;
          errors.Append($"[{type}] {message}\n");
          if (errors.Length > maxChars) errors.Remove(0, errors.Length - maxChars);
          refresh();
        };
      }

      // What the overlay shows: the latest errors, while enabled.
      public string text => enabled ? errors.ToString() : "";

      void refresh() {
        if (!overlay) return;
        overlay.text = text;
        overlay.gameObject.SetActive(enabled);
      }
    }
  }
}
