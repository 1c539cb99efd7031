/*
 * Runs a scripted gamepad session on the simulated engine and prints what the game's input code
 * reports. It first builds three things: a group of controller hints, a menu canvas with one
 * button, and a controller cursor over that canvas. It then attaches a virtual pad and checks
 * several things in turn: controller detection, the default bindings, the repeat trackers, cursor
 * movement and clicks, and detaching the pad. Changes to the pad take effect only after EngineHost
 * advances a frame. For that reason, every press or stick move is followed by a frame or a run
 * before its result is read.
 */
using System;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.ObroVia.Components.MouseCursor;

// A gamepad drives the game: the player actions, the virtual mouse cursor over a menu, and the hints shown only with a controller.
public static class InputScenario {
  /// <summary>
  /// The game time is printed to two decimals in a field five characters wide, so 1.5 s prints as
  /// "[ 1.50s]".
  /// </summary>
  static void say(string msg) => Console.WriteLine($"[{Time.time,5:0.00}s] {msg}");
  static void section(string name) => Console.WriteLine($"\n== {name}");
  /// <summary>
  /// Turns seconds into 60 Hz frames, rounding up. For example, 0.5 s gives 30 frames of 1/60 s
  /// each, and a duration that falls between frames gets one more whole frame.
  /// </summary>
  static void run(float seconds) => EngineHost.frames(Mathf.CeilToInt(seconds * 60), 1 / 60f);

  /// <summary>
  /// Reads the static property on every use, so it always follows whatever InputController
  /// currently holds.
  /// </summary>
  static PlayerActions actions => InputController.playerActions;
  /// <summary>
  /// Lists sixteen actions. The binding checks and the stick check filter only this array, so an
  /// action left out here never shows up in their output.
  /// </summary>
  static PlayerAction[] allActions() => new[] {
    actions.a, actions.b, actions.x, actions.y, actions.start, actions.back, actions.reset, actions.zeroKey,
    actions.left, actions.right, actions.up, actions.down, actions.upKey, actions.downKey, actions.leftTrigger, actions.rightTrigger
  };

  // Holds a pad control for one frame, then lets it go for one.
  public static void tap(InputDevice pad, InputControlType control) {
    // The release frame lets the pad's return to zero register. Without it, two taps in a row
    // would read as one long hold.
    pad.set(control, 1);
    EngineHost.frame();
    pad.set(control, 0);
    EngineHost.frame();
  }

  // A full-screen overlay canvas with a button centred at a screen point.
  public static Canvas menu(Vector2 buttonAt, Action onClick) {
    var go = Scene.obj("Canvas");
    var rect = go.AddComponent<RectTransform>();
    // The canvas rect is sized to the screen and centred on it, so it covers the whole screen.
    rect.sizeDelta = new Vector2(Screen.width, Screen.height);
    rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f);
    var canvas = go.add<Canvas>();
    var button = Scene.obj("Play button", rect, buttonAt);
    button.add<Image>().rectTransform.sizeDelta = new Vector2(160, 60);
    button.add<Button>().onClick.AddListener(() => onClick());
    // Button clicks are dispatched through UI events, so the scene needs an EventSystem. Both
    // objects are woken only after their components are in place.
    Scene.obj("EventSystem").add<EventSystem>().gameObject.wake();
    go.wake();
    return canvas;
  }

  // The cursor as a scene holds it, with its own canvas to sort above the menu; the game starts it over the root canvas.
  public static (ControllerMouseCursor.Init init, GameObject go) cursor(Canvas root) {
    var go = Scene.obj("Mouse cursor");
    var rect = go.AddComponent<RectTransform>();
    // With raycastTarget off, the cursor image does not catch the pointer raycasts meant for the
    // button under it.
    go.add<Image>(("raycastTarget", false));
    var backing = go.add<ControllerMouseCursor>(
      ("cursorSpeed", ScriptableObject.CreateInstance<MouseCursorSpeedVariables>()), ("mouseCursorTransform", rect),
      ("canvas", go.add<Canvas>())
    );
    go.wake();
    // The cursor's game object is returned with Init so that the scenario can read whether the
    // cursor is shown and where its image sits.
    return (new ControllerMouseCursor.Init(backing, RxVal.cached(root), sortingLayerID: 3), go);
  }

  // Button hints that make sense only with a controller.
  public static GameObject hints() {
    var go = Scene.obj("Controller hints");
    Scene.obj("A: select", go.transform);
    Scene.obj("B: back", go.transform);
    // The component sits on the parent, and shown reads the activeSelf of each child to report its
    // effect.
    go.add<DisableChildrenOnInactiveController>();
    return go.wake();
  }

  /// <summary>
  /// Casting the transform to Transform enumerates only direct children, giving for example "A:
  /// select on, B: back off".
  /// </summary>
  static string shown(GameObject go) => string.Join(", ", go.transform.Cast<Transform>().Select(t => $"{t.name} {(t.gameObject.activeSelf ? "on" : "off")}"));

  public static void run() {
    EngineHost.reset();
    var all = allActions();
    var pad = new InputDevice("Gamepad");
    var hintsGo = hints();
    // The button sits at (900, 360). The cursor has to be moved right from where it starts before
    // A can land on it.
    var canvas = menu(new Vector2(900, 360), () => say("Play button: clicked"));
    var (init, cursorGo) = cursor(canvas);
    string cursorState() => $"cursor {(cursorGo.activeSelf ? "shown" : "hidden")}";
    // Lets the new objects run their first frames before anything is read.
    run(0.1f);

    section("Controller detection");
    // Printed before the pad is attached, as a baseline for the reading taken after attaching.
    say($"no controller: devices {ControllerIsConnected.devicesCount.value}, connected {ControllerIsConnected.isConnected.value}; {shown(hintsGo)}");
    InputManager.AttachDevice(pad);
    run(0.1f);
    say($"{pad.Name} attached: devices {ControllerIsConnected.devicesCount.value}, connected {ControllerIsConnected.isConnected.value}; {shown(hintsGo)}");

    section("InputController.playerActions: default bindings");
    // Each control is held for one frame and then released for one. WasPressed is true only on the
    // frame the press starts, so it is read between those two frames. The printed list holds every
    // action bound to that control: several, one or none.
    foreach (var control in new[] {
      InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4, InputControlType.Start,
      InputControlType.Pause, InputControlType.Back, InputControlType.LeftTrigger, InputControlType.RightTrigger,
      InputControlType.DPadUp, InputControlType.DPadDown, InputControlType.DPadLeft, InputControlType.DPadRight
    }) {
      pad.set(control, 1);
      EngineHost.frame();
      say($"{control,-12} -> {string.Join(", ", all.Where(a => a.WasPressed).Select(a => a.Name))}");
      pad.set(control, 0);
      EngineHost.frame();
    }
    // The stick stays held, so this reads IsPressed rather than WasPressed. The horizontal and
    // vertical axes show the raw stick values as the actions see them.
    pad.setStick(new Vector2(-1, 0.5f));
    EngineHost.frame();
    say($"left stick (-1, 0.5) -> {string.Join(", ", all.Where(a => a.IsPressed).Select(a => a.Name))}; horizontal {actions.horizontal.Value}, vertical {actions.vertical.Value}");
    pad.setStick(Vector2.zero);
    // Recentring the stick and running a few frames lets the axes settle before the trackers
    // start.
    run(0.1f);

    section("InputController.track: the d-pad once every 250ms while held, the triggers once a press");
    // The d-pad tracker repeats every 250 ms for as long as a direction is held. The trigger
    // tracker, with holding false, reports once per press. Both subscriptions are disposed before
    // the cursor section, so stick and button use there prints nothing from them.
    var dpad = InputController.track(InputController.dpadList, new Duration(250)).subscribe(d => say($"d-pad {d}"));
    var triggers = InputController.track(InputController.triggersList, holding: false).subscribe(t => say($"trigger {t}"));
    say("holding d-pad right for 1s");
    pad.set(InputControlType.DPadRight, 1);
    run(1);
    pad.set(InputControlType.DPadRight, 0);
    say("holding the left trigger for 0.5s, then tapping the right one");
    pad.set(InputControlType.LeftTrigger, 1);
    run(0.5f);
    pad.set(InputControlType.LeftTrigger, 0);
    // The left trigger has already been released, so this tap is a separate press of the other
    // trigger.
    tap(pad, InputControlType.RightTrigger);
    dpad.Dispose();
    triggers.Dispose();

    section("ControllerMouseCursor");
    say($"before the game enables it: {cursorState()}");
    // The cursor stays inactive until the game sets enabled. The line before this one records its
    // state before that happens.
    init.enabled.value = true;
    say($"enabled: {cursorState()} at {init.cursorPosition.value.position}");
    say("A at the centre, off the button: no click");
    // The cursor starts away from the button, so this press of A should print no click.
    tap(pad, InputControlType.Action1);
    // The pixel range in the message fits a screen 720 px tall: 720 × 15 / 20 = 540 and 720 × 35 /
    // 20 = 1260.
    say("stick right: from 15/20 to 35/20 screen heights a second (540 to 1260 px/s) along the speed curve");
    pad.setStick(Vector2.right);
    // The speed is the change in x over each 0.1 s step, times 10. For example, moving 54 px in
    // one step prints 540 px/s. last is updated after each step so that every step is measured on
    // its own.
    var last = init.cursorPosition.value.position.x;
    for (var i = 0; i < 4; i++) {
      run(0.1f);
      var at = init.cursorPosition.value.position;
      say($"cursor at {at}, {(at.x - last) * 10:0} px/s; image at local {(Vector2)cursorGo.transform.localPosition}");
      last = at.x;
    }
    pad.setStick(Vector2.zero);
    say("A on the button");
    tap(pad, InputControlType.Action1);
    say("stick up and right for 2s");
    pad.setStick(new Vector2(1, 1));
    // Two seconds up and to the right is far longer than the cursor needs to reach a corner, so
    // the final position shows the cursor being held inside the screen.
    run(2);
    pad.setStick(Vector2.zero);
    say($"cursor at {init.cursorPosition.value.position}, kept on the {Screen.width}x{Screen.height} screen");
    // A frame follows each change of enabled, so the cursor's object has been updated before its
    // state is read.
    init.enabled.value = false;
    EngineHost.frame();
    say($"game disables it: {cursorState()}");
    init.enabled.value = true;
    EngineHost.frame();
    say($"game enables it: {cursorState()}");

    section("Controller detached");
    // Detaching and then reattaching the same pad shows that the device count, the cursor and the
    // hints all follow the connection state.
    InputManager.DetachDevice(pad);
    EngineHost.frame();
    say($"{pad.Name} detached: devices {ControllerIsConnected.devicesCount.value}; {cursorState()}; {shown(hintsGo)}");
    InputManager.AttachDevice(pad);
    EngineHost.frame();
    say($"{pad.Name} attached again: {cursorState()}; {shown(hintsGo)}");
  }
}
