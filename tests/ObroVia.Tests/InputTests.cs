/*
 * Checks controller input with a fake gamepad: that pad controls drive the player actions and the
 * tracked trigger and d-pad streams, that a stick-driven on-screen cursor moves, clicks and stays
 * on screen, and that hint objects and the cursor show only while at least one controller is
 * attached. Time is advanced through EngineHost frames: run steps 60 frames per simulated second
 * at 1/60 s each, so 0.5 s is 30 frames. Each test resets the engine first, so attached devices
 * and cursor state do not carry over between tests.
 */
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.ObroVia.Components.Controller;

public class InputTests {
  readonly InputDevice pad = new InputDevice("Gamepad");
  readonly PlayerActions actions = InputController.playerActions;
  readonly List<string> clicks = new List<string>();

  public InputTests() {
    EngineHost.reset();
    EngineHost.printLogs = false;
  }

  /// <summary>
  /// Rounds up, so a duration that is not a whole number of frames still gets its last partial
  /// frame.
  /// </summary>
  static void run(float seconds) => EngineHost.frames(Mathf.CeilToInt(seconds * 60), 1 / 60f);

  /// <summary>
  /// True only when every child of the hints object is active; with no children it is vacuously
  /// true.
  /// </summary>
  static bool shown(GameObject hints) => hints.transform.Cast<Transform>().All(t => t.gameObject.activeSelf);

  (com.beltelor.ObroVia.Components.MouseCursor.ControllerMouseCursor.Init init, GameObject go) enabledCursor() {
    var cursor = InputScenario.cursor(InputScenario.menu(new Vector2(900, 360), () => clicks.Add("play")));
    // The cursor is created disabled, and setting enabled here is what activates its GameObject.
    cursor.init.enabled.value = true;
    return cursor;
  }

  [Fact]
  public void padControlsDriveTheirActionsAndTrackEmitsThem() {
    InputManager.AttachDevice(pad);
    var triggers = new List<InputController.Trigger>();
    InputController.track(InputController.triggersList, holding: false).subscribe(triggers.Add);
    // Only the left trigger is pressed, so tracking with holding false should emit Trigger.Left
    // alone.
    pad.set(InputControlType.Action2, 1);
    pad.set(InputControlType.LeftTrigger, 1);
    pad.set(InputControlType.DPadUp, 1);
    pad.setStick(new Vector2(-1, 0));
    run(0.2f);
    // Of the six actions listed, four are pressed, and their names come out in list order; the
    // stick at (-1, 0) presses Move Left and sets horizontal to -1.
    Assert.Equal(new[] { "Action2", "LeftTrigger", "Move Left", "Move Up" },
      new[] { actions.a, actions.b, actions.leftTrigger, actions.rightTrigger, actions.left, actions.up }.Where(a => a.IsPressed).Select(a => a.Name));
    Assert.Equal(-1, actions.horizontal.Value);
    Assert.Equal(new[] { InputController.Trigger.Left }, triggers);
  }

  [Fact]
  public void trackPassesEachHeldInputOnceEveryTimeout() {
    InputManager.AttachDevice(pad);
    var seen = new List<(InputController.DPad, float)>();
    // With a 250 ms timeout, a held input is passed again roughly every quarter second.
    InputController.track(InputController.dpadList, new Duration(250)).subscribe(d => seen.Add((d, Time.time)));
    pad.set(InputControlType.DPadRight, 1);
    run(0.5f);
    pad.set(InputControlType.DPadUp, 1);
    run(0.5f);
    pad.set(InputControlType.DPadRight, 0);
    pad.set(InputControlType.DPadUp, 0);
    run(0.5f);
    var right = seen.Where(s => s.Item1 == InputController.DPad.Right).Select(s => s.Item2).ToArray();
    // Right is held for 1 s across two runs, which gives emissions near 0, 0.25, 0.5 and 0.75 s:
    // four in all.
    Assert.Equal(4, right.Length);
    // The window 0.245–0.27 s allows for 1/60 s frame steps pushing each repeat up to one frame
    // late.
    Assert.All(right.Zip(right.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 0.245f, 0.27f));
    // Up is held for only 0.5 s, which gives two emissions.
    Assert.Equal(2, seen.Count(s => s.Item1 == InputController.DPad.Up));
  }

  [Fact]
  public void cursorMovesWithTheStickAndClicksWithA() {
    InputManager.AttachDevice(pad);
    var (init, go) = enabledCursor();
    Assert.True(go.activeSelf);
    pad.setStick(Vector2.right);
    EngineHost.frames(2);
    // The first frames move at the least speed: 15/20 screen heights a second.
    Assert.Equal(640 + 2 * 720 * 0.75f / 60, init.cursorPosition.value.position.x, 2);
    run(0.3f);
    pad.setStick(Vector2.zero);
    InputScenario.tap(pad, InputControlType.Action1);
    Assert.Equal(new[] { "play" }, clicks);
    // After the click, the cursor GameObject sits where the cursor position says.
    Assert.True(Vector2.Distance(init.cursorPosition.value.position, go.transform.position) < 0.01f);

    init.enabled.value = false;
    Assert.False(go.activeSelf);
  }

  [Fact]
  public void cursorStaysOnTheScreen() {
    InputManager.AttachDevice(pad);
    var (init, _) = enabledCursor();
    pad.setStick(new Vector2(1, 1));
    run(2);
    // Held up and right for 2 s, the cursor is clamped at the last pixel of each axis rather than
    // leaving the screen.
    Assert.Equal(new Vector2(Screen.width - 1, Screen.height - 1), init.cursorPosition.value.position);
    pad.setStick(new Vector2(-1, -1));
    run(0.5f);
    var before = init.cursorPosition.value.position;
    EngineHost.frame();
    // Held long enough, it moves at the most speed: 35/20 screen heights a second.
    Assert.Equal(before.x - 720 * 1.75f / 60, init.cursorPosition.value.position.x, 1);
    run(1);
    // Held down and left long enough, the cursor stops exactly at the origin.
    Assert.Equal(Vector2.zero, init.cursorPosition.value.position);
  }

  [Fact]
  public void controllerShowsTheChildrenWhileAttached() {
    var hints = InputScenario.hints();
    EngineHost.frame();
    Assert.False(shown(hints));
    InputManager.AttachDevice(pad);
    // Attaching a device updates the connected flag and the hints straight away, without another
    // frame.
    Assert.True(ControllerIsConnected.isConnected.value);
    Assert.True(shown(hints));
  }

  [Fact]
  public void detachHidesCursorAndChildrenOnlyWhenNoControllerIsLeft() {
    var second = new InputDevice("Second pad");
    InputManager.AttachDevice(pad);
    InputManager.AttachDevice(second);
    var hints = InputScenario.hints();
    var (_, cursor) = enabledCursor();
    pad.set(InputControlType.Action1, 1);
    EngineHost.frame();
    InputManager.DetachDevice(second);
    // With one pad still attached, the hints and cursor stay shown.
    Assert.True(shown(hints) && cursor.activeSelf);

    InputManager.DetachDevice(pad);
    EngineHost.frame();
    Assert.Equal(0, ControllerIsConnected.devicesCount.value);
    Assert.False(shown(hints) || cursor.activeSelf);
    // Removing the pad while Action1 was held leaves the action released rather than stuck
    // pressed.
    Assert.True(actions.a.WasReleased);
  }
}
