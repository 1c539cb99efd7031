// Stand-in for InControl (the controller input library): devices and their controls, player actions and their bindings,
// updated once a frame by the engine stand-in.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace InControl {
  public enum Key { R, Space, Backspace, Z, X, Key0, LeftArrow, RightArrow, UpArrow, DownArrow, Pad4, Pad6, Escape }

  // Each stick's directions go Up, Down, Left, Right (InputDevice.setStick relies on it).
  public enum InputControlType {
    LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, RightStickUp, RightStickDown, RightStickLeft, RightStickRight,
    DPadUp, DPadDown, DPadLeft, DPadRight, LeftTrigger, RightTrigger, Action1, Action2, Action3, Action4, Back, Start, Pause
  }

  public interface IInputControl {
    bool IsPressed { get; }
    bool WasPressed { get; }
  }

  // A control with one value, pressed while the value is not zero; WasPressed and WasReleased hold for the frame it changed.
  public class OneAxisInputControl : IInputControl {
    float value, lastValue;
    public float Value => value;
    public bool IsPressed => value != 0;
    public bool WasPressed => value != 0 && lastValue == 0;
    public bool WasReleased => value == 0 && lastValue != 0;
    public static implicit operator bool(OneAxisInputControl control) => control.IsPressed;

    internal void commit(float newValue) { lastValue = value; value = newValue; }
    internal void clear() => value = lastValue = 0;
  }

  // A device's button, trigger or stick direction; the host sets its raw value, the frame commits it.
  public class InputControl : OneAxisInputControl {
    internal float raw;
  }

  public class InputDevice {
    public static readonly InputDevice Null = new InputDevice("None");

    readonly Dictionary<InputControlType, InputControl> controls = new();
    internal ulong lastChangeTick;
    public string Name { get; }

    public InputDevice(string name) { Name = name; }

    internal InputControl GetControl(InputControlType type) =>
      controls.TryGetValue(type, out var control) ? control : controls[type] = new InputControl();

    // Not InControl API: the host holds a button or trigger at a value from 0 to 1; the next frame reads it.
    public void set(InputControlType type, float value) => GetControl(type).raw = value;

    // Not InControl API: the host pushes a stick; each direction reads its side of the axis.
    public void setStick(Vector2 v, bool right = false) {
      var up = right ? InputControlType.RightStickUp : InputControlType.LeftStickUp;
      set(up, Mathf.Max(0, v.y));
      set(up + 1, Mathf.Max(0, -v.y));
      set(up + 2, Mathf.Max(0, -v.x));
      set(up + 3, Mathf.Max(0, v.x));
    }

    internal void update(ulong tick) {
      foreach (var control in controls.Values) {
        if (control.raw != control.Value) lastChangeTick = tick;
        control.commit(control.raw);
      }
    }
  }

  public static class InputManager {
    static readonly List<InputDevice> devices = new();
    internal static readonly List<PlayerActionSet> actionSets = new();
    static ulong tick;

    public static readonly ReadOnlyCollection<InputDevice> Devices = devices.AsReadOnly();
    // The attached device that changed last; Null until one is used.
    public static InputDevice ActiveDevice { get; private set; } = InputDevice.Null;
    public static event Action<InputDevice> OnDeviceAttached, OnDeviceDetached, OnActiveDeviceChanged;

    // Not InControl API: the keyboard keys the host holds down.
    public static readonly HashSet<Key> keysHeld = new();

    public static void AttachDevice(InputDevice device) {
      if (devices.Contains(device)) return;
      devices.Add(device);
      OnDeviceAttached?.Invoke(device);
    }

    public static void DetachDevice(InputDevice device) {
      if (!devices.Remove(device)) return;
      if (ActiveDevice == device) ActiveDevice = InputDevice.Null;
      OnDeviceDetached?.Invoke(device);
    }

    // Not InControl API: the engine stand-in calls it each frame, before the behaviours' Update.
    public static void update() {
      tick++;
      foreach (var device in devices) device.update(tick);
      var last = ActiveDevice;
      foreach (var device in devices) if (device.lastChangeTick > ActiveDevice.lastChangeTick) ActiveDevice = device;
      if (last != ActiveDevice) OnActiveDeviceChanged?.Invoke(ActiveDevice);
      foreach (var set in actionSets) set.update(ActiveDevice);
    }

    // Not InControl API: detaches every device, lets go of every key and clears the actions.
    public static void reset() {
      foreach (var device in devices.ToArray()) DetachDevice(device);
      keysHeld.Clear();
      foreach (var set in actionSets) set.clear();
    }
  }

  public abstract record BindingSource {
    public abstract float GetValue(InputDevice device);
  }

  public sealed record KeyBindingSource(Key Control) : BindingSource {
    public override float GetValue(InputDevice device) => InputManager.keysHeld.Contains(Control) ? 1 : 0;
  }

  public sealed record DeviceBindingSource(InputControlType Control) : BindingSource {
    public override float GetValue(InputDevice device) => device.GetControl(Control).Value;
  }

  public class BindingListenOptions {
    public bool IncludeUnknownControllers;
    public uint MaxAllowedBindings;
    public Func<PlayerAction, BindingSource, bool> OnBindingFound;
  }

  // Takes the largest value of its bindings on the active device.
  public class PlayerAction : OneAxisInputControl {
    readonly List<BindingSource> bindings = new();
    public string Name { get; }

    internal PlayerAction(string name) { Name = name; }

    public void AddDefaultBinding(Key key) => AddDefaultBinding(new KeyBindingSource(key));
    public void AddDefaultBinding(InputControlType control) => AddDefaultBinding(new DeviceBindingSource(control));
    public void AddDefaultBinding(BindingSource binding) { if (!bindings.Contains(binding)) bindings.Add(binding); }

    // Nothing here starts listening for a new binding, so there is no listen to stop.
    public void StopListeningForBinding() {}

    internal void update(InputDevice device) => commit(bindings.Select(b => b.GetValue(device)).DefaultIfEmpty().Max());
  }

  // The positive action's value less the negative one's.
  public class PlayerOneAxisAction : OneAxisInputControl {
    readonly PlayerAction negativeAction, positiveAction;

    internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction) {
      this.negativeAction = negativeAction;
      this.positiveAction = positiveAction;
    }

    internal void update() => commit(positiveAction.Value - negativeAction.Value);
  }

  public abstract class PlayerActionSet {
    readonly List<PlayerAction> actions = new();
    readonly List<PlayerOneAxisAction> oneAxisActions = new();

    public BindingListenOptions ListenOptions { get; } = new BindingListenOptions();

    protected PlayerActionSet() { InputManager.actionSets.Add(this); }

    protected PlayerAction CreatePlayerAction(string name) {
      var action = new PlayerAction(name);
      actions.Add(action);
      return action;
    }

    protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction) {
      var action = new PlayerOneAxisAction(negativeAction, positiveAction);
      oneAxisActions.Add(action);
      return action;
    }

    internal void update(InputDevice device) {
      foreach (var action in actions) action.update(device);
      foreach (var action in oneAxisActions) action.update();
    }

    internal void clear() {
      foreach (var action in actions) action.clear();
      foreach (var action in oneAxisActions) action.clear();
    }
  }
}
