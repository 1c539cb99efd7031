/*
 * Builds a debug console in code and fills it with one button per command. create makes the root
 * canvas, output text and close button once, kept across scene loads. Each call to show rebuilds
 * the command buttons and reactivates the root that Close deactivated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.beltelor.LORVARELLib.Components.DebugConsole {
  // The debug console on screen, built in code: over the game, a close button, what the last command gave, and a button
  // for each command, labelled with its group and name and, for a toggle, its value.
  public class DConsoleView : MonoBehaviour {
    Text output;
    GameObject entries;

    public static DConsoleView create() {
      var go = child(null, "DConsole");
      DontDestroyOnLoad(go);
      // The highest sorting order draws this canvas above other canvases.
      go.AddComponent<Canvas>().sortingOrder = short.MaxValue;
      var view = go.AddComponent<DConsoleView>();
      view.output = child(go.transform, "Output").AddComponent<Text>();
      button(go.transform, "Close", "Close", () => go.SetActive(false));
      return view;
    }

    public void show(IEnumerable<DConsole.Command> commands) {
      // Drops the previous call's buttons, so repeated shows don't stack duplicates.
      if (entries) Destroy(entries);
      entries = child(transform, "Entries");
      output.text = "";
      foreach (var command in commands) {
        var c = command;
        // Declared before it is assigned, so the click handler can capture it and relabel its own
        // button after running the command.
        Text label = null;
        label = button(entries.transform, c.ToString(), labelOf(c), () => {
          output.text = run(c);
          label.text = labelOf(c);
        });
      }
      gameObject.SetActive(true);
    }

    static string labelOf(DConsole.Command c) => c.toggle.fold(c.ToString(), current => $"{c}: {current()}");

    static string run(DConsole.Command c) {
      // A throwing command becomes text in the output instead of escaping the click handler.
      try { return $"{c}: {c.run()}"; }
      catch (Exception e) { return $"{c} threw {e.GetType().Name}: {e.Message}"; }
    }

    static GameObject child(Transform parent, string name) {
      var go = new GameObject(name, typeof(RectTransform));
      go.transform.SetParent(parent, false);
      return go;
    }

    static Text button(Transform parent, string name, string label, Action onClick) {
      var go = child(parent, name);
      go.AddComponent<Image>();
      go.AddComponent<Button>().onClick.AddListener(() => onClick());
      var text = child(go.transform, "Label").AddComponent<Text>();
      text.text = label;
      return text;
    }
  }
}
