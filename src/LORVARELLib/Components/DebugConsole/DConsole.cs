using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.DebugConsole {
  // The in-game debug console: when shown, the game registers commands that a developer can list and run.
  public class DConsole {
    public static readonly DConsole instance = new DConsole();
    public static readonly bool[] bools = { false, true };

    public struct Command {
      public readonly string group, name;
      public readonly Fn<object> run;
      // What a toggle shows beside its name: its current value, and its comment.
      public readonly Option<Fn<string>> toggle;

      public Command(string group, string name, Fn<object> run, Option<Fn<string>> toggle = default(Option<Fn<string>>)) {
        this.group = group;
        this.name = name;
        this.run = run;
        this.toggle = toggle;
      }

      public override string ToString() => $"{group}/{name}";
    }

    // Mouse taps in a grid of screen sectors, numbered row by row from the top left.
    public struct DebugSequenceMouseData {
      public readonly int width, height;
      public readonly ImmutableList<int> sequence;

      public DebugSequenceMouseData(int width, int height, ImmutableList<int> sequence) {
        this.width = width;
        this.height = height;
        this.sequence = sequence;
      }

      public int sectorOf(Vector2 pos) {
        var col = Mathf.Clamp((int) (pos.x * width / Screen.width), 0, width - 1);
        var row = Mathf.Clamp((int) ((Screen.height - pos.y) * height / Screen.height), 0, height - 1);
        return row * width + col;
      }
    }

    DConsole() {}

    public event Act<DConsole> onShow;

    readonly List<Command> _commands = new List<Command>();
    public IReadOnlyList<Command> commands => _commands;
    DConsoleView view;

    public DConsoleRegistrar registrarFor(string group) => new DConsoleRegistrar(this, group);

    internal void add(Command command) => _commands.Add(command);

    // Lets the game register its commands anew, and shows them on screen.
    public void show() {
      _commands.Clear();
      onShow?.Invoke(this);
      if (!view) view = DConsoleView.create();
      view.show(_commands);
    }

    public Option<object> run(string group, string name) =>
      _commands.Where(c => c.group == group && c.name == name).Select(c => c.run().some()).FirstOrDefault();

    // Shows the console, then fires, when the player taps the sectors in the order of the sequence.
    public static Reactive.IObservable<Unit> registerDebugSequence(IDisposableTracker tracker, DebugSequenceMouseData data) {
      var subject = new Subject<Unit>();
      var taps = new List<int>();
      var behaviour = new GameObject("Debug Sequence").AddComponent<EveryFrame>();
      UnityEngine.Object.DontDestroyOnLoad(behaviour.gameObject);
      behaviour.onUpdate = () => {
        if (!Input.GetMouseButtonDown(0)) return;
        taps.Add(data.sectorOf(Input.mousePosition));
        if (taps.Count > data.sequence.Count) taps.RemoveAt(0);
        if (taps.SequenceEqual(data.sequence)) {
          taps.Clear();
          instance.show();
          subject.push(Unit.instance);
        }
      };
      tracker.track(new Subscription(() => { if (behaviour) UnityEngine.Object.Destroy(behaviour.gameObject); }));
      return subject;
    }

    class EveryFrame : MonoBehaviour {
      public Action onUpdate;
      void Update() => onUpdate?.Invoke();
    }
  }

  public delegate Option<A> HasObjFn<A>();

  public class DConsoleRegistrar {
    readonly DConsole console;
    readonly string group;

    public DConsoleRegistrar(DConsole console, string group) {
      this.console = console;
      this.group = group;
    }

    public void register(string name, Action run) =>
      console.add(new DConsole.Command(group, name, () => { run(); return F.unit; }));

    public void register<A>(string name, Fn<A> run) => console.add(new DConsole.Command(group, name, () => run()));

    // Runs f on the object when there is one.
    public void register<A>(string name, HasObjFn<A> obj, Act<A> f) => register(name, () => obj().map(a => { f(a); return F.unit; }));
    public void register<A, B>(string name, HasObjFn<A> obj, Fn<A, B> f) => register(name, () => obj().map(f));

    public void registerToggle(string name, Fn<bool> current, Act<bool> set, string comment = null) =>
      console.add(new DConsole.Command(group, name, () => {
        set(!current());
        return current();
      }, F.some<Fn<string>>(() => comment == null ? $"{current()}" : $"{current()} ({comment})")));

    public void registerToggle(string name, Ref<bool> r) => registerToggle(name, () => r.value, v => r.value = v);

    // Runs the action only on the count-th call in a row.
    public void registerCountdown(string name, uint count, Action run) {
      var left = count;
      register(name, () => {
        if (--left > 0) return $"{left} more";
        left = count;
        run();
        return "done";
      });
    }
  }

  public static class DConsoleExts {
    // One toggle for each possible value: whether the set has it.
    public static void registerHashSet<A>(this DConsole dc, string name, Ref<ImmutableHashSet<A>> set, IEnumerable<A> all) {
      var r = dc.registrarFor(name);
      foreach (var a in all)
        r.registerToggle(a.ToString(), () => set.value.Contains(a), v => set.value = v ? set.value.Add(a) : set.value.Remove(a));
    }
  }
}
