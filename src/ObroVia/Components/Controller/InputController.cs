/*
 * Turns InControl actions into per-frame observable streams. PlayerActions declares the named
 * actions and pairs left/right and down/up into axes. createWithDefaultBindings attaches keyboard
 * and gamepad defaults and sets the rules for rebinding. InputController holds one shared instance
 * of the actions, plus tables for the triggers and d-pad. track turns each (action, value) pair
 * into a stream that emits the value on the frames the action is pressed, passes each stream
 * through an optional transform, and joins them into one observable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Extensions;
using InControl;

namespace com.beltelor.ObroVia.Components.Controller {
  /// Generic input manager which supports Keyboard, mouse and gamepads.
  public static class InputController {
    public static readonly Duration TRIGGER_RESET_DURATION = new Duration(400);

    public enum DPad : byte { Left , Up , Right , Down }
    public enum Trigger : byte { Left , Right }

    /// <summary>
    /// Created once when the class is initialized, so every reader of playerActions and of the two
    /// tables below shares the same actions and bindings.
    /// </summary>
    public static readonly PlayerActions playerActions = PlayerActions.createWithDefaultBindings();

    /// <summary>
    /// Pairs each trigger action with the value to emit, in the shape that track expects.
    /// </summary>
    public static readonly ImmutableList<Tpl<PlayerAction, Trigger>> triggersList = ImmutableList.Create(
      F.t(playerActions.leftTrigger, Trigger.Left),
      F.t(playerActions.rightTrigger, Trigger.Right)
    );

    public static readonly ImmutableList<Tpl<PlayerAction, DPad>> dpadList = ImmutableList.Create(
      F.t(playerActions.up, DPad.Up),
      F.t(playerActions.right, DPad.Right),
      F.t(playerActions.down, DPad.Down),
      F.t(playerActions.left, DPad.Left)
    );

    /// <summary>
    /// Applies onceEvery(timeout) to each action's stream separately before they are joined, so the
    /// limit is per action rather than shared across actions.
    /// </summary>
    public static com.beltelor.LORVARELLib.Reactive.IObservable<A> track<A>(IEnumerable<Tpl<PlayerAction, A>> inputs, Duration timeout) => track(
      inputs, a => a.onceEvery(timeout)
    );

    public static com.beltelor.LORVARELLib.Reactive.IObservable<A> track<A>(
      IEnumerable<Tpl<PlayerAction, A>> inputs, Fn<com.beltelor.LORVARELLib.Reactive.IObservable<A>, com.beltelor.LORVARELLib.Reactive.IObservable<A>> processStream = null, 
      bool holding = true
    ) {
      // A null transform becomes the identity, so the streams pass through unchanged.
      processStream = processStream ?? (a => a);
      // ToList builds the streams now, one per input, before joinAll combines them.
      var trackers = inputs
        .Select(input => createStream(input._1, input._2, holding))
        .Select(stream => processStream(stream))
        .ToList();
      return trackers.joinAll();
    }

    /// <summary>
    /// Each frame, the chosen check (IsPressed when holding, otherwise WasPressed) is turned into
    /// an optional a, and collect passes on only the present ones. With holding, a is emitted on
    /// every frame the control is held; without it, a is emitted only on the frame of the press.
    /// </summary>
    static com.beltelor.LORVARELLib.Reactive.IObservable<A> createStream<A>(IInputControl action, A a, bool holding = true) =>
      Observable
        .everyFrame
        .collect(_ => (holding ? action.IsPressed : action.WasPressed).opt(a));
  }

  /// <summary>
  /// Used to fetch inputs in a more generic way
  /// </summary>
  public class PlayerActions : PlayerActionSet {
    public readonly PlayerAction back;
    public readonly PlayerAction start;
    public readonly PlayerAction reset;

    public readonly PlayerAction a;
    public readonly PlayerAction b;
    public readonly PlayerAction x;
    public readonly PlayerAction y;

    public readonly PlayerAction zeroKey;
    
    /// <summary>
    /// upKey and downKey get only arrow-key bindings, while up and down also take the sticks and
    /// the d-pad.
    /// </summary>
    public readonly PlayerAction left, right, up, down, upKey, downKey;

    public readonly PlayerOneAxisAction horizontal, vertical;

    public readonly PlayerAction leftTrigger;
    public readonly PlayerAction rightTrigger;

    /// <summary>
    /// CreatePlayerAction registers each action with this set. The one-axis actions must be created
    /// after left, right, down and up, because they are built from them. The first argument is the
    /// negative side, so down is negative and up is positive on vertical.
    /// </summary>
    public PlayerActions() {
      reset = CreatePlayerAction("Reset");
      back = CreatePlayerAction("Cancel");
      start = CreatePlayerAction("Start");

      a = CreatePlayerAction("Action1");
      b = CreatePlayerAction("Action2");
      x = CreatePlayerAction("Action3");
      y= CreatePlayerAction("Action4");

      zeroKey = CreatePlayerAction("Zero Key");

      left = CreatePlayerAction("Move Left");
      right = CreatePlayerAction("Move Right");
      up = CreatePlayerAction("Move Up");
      down = CreatePlayerAction("Move Down");
      upKey = CreatePlayerAction("Move Up Key");
      downKey = CreatePlayerAction("Move Down Key");

      horizontal = CreateOneAxisPlayerAction(left, right);
      vertical = CreateOneAxisPlayerAction(down, up);

      leftTrigger = CreatePlayerAction("LeftTrigger");
      rightTrigger = CreatePlayerAction("RightTrigger");
    }

    public static PlayerActions createWithDefaultBindings() {
      var actions = new PlayerActions();

      // Several actions take both a keyboard key and a gamepad control, so either device works.
      // The up and down arrows feed both up/down and upKey/downKey.
      actions.reset.AddDefaultBinding(Key.R);
      actions.start.AddDefaultBinding(InputControlType.Start);
      actions.start.AddDefaultBinding(InputControlType.Pause);
      actions.back.AddDefaultBinding(InputControlType.Back);

      actions.a.AddDefaultBinding(Key.Space);
      actions.a.AddDefaultBinding(InputControlType.Action1);
      actions.b.AddDefaultBinding(InputControlType.Action2);
      actions.b.AddDefaultBinding(Key.Backspace);
      actions.x.AddDefaultBinding(InputControlType.Action3);
      actions.x.AddDefaultBinding(Key.Z);
      actions.y.AddDefaultBinding(InputControlType.Action4);
      actions.y.AddDefaultBinding(Key.X);

      actions.zeroKey.AddDefaultBinding(Key.Key0);

      // The left stick, d-pad and right stick all drive movement, so horizontal and vertical
      // respond to any of them. Only left and right also accept numpad keys.
      actions.left.AddDefaultBinding(InputControlType.LeftStickLeft);
      actions.left.AddDefaultBinding(InputControlType.DPadLeft);
      actions.left.AddDefaultBinding(InputControlType.RightStickLeft);
      actions.left.AddDefaultBinding(Key.LeftArrow);
      actions.left.AddDefaultBinding(Key.Pad4);

      actions.right.AddDefaultBinding(InputControlType.LeftStickRight);
      actions.right.AddDefaultBinding(InputControlType.DPadRight);
      actions.right.AddDefaultBinding(InputControlType.RightStickRight);
      actions.right.AddDefaultBinding(Key.RightArrow);
      actions.right.AddDefaultBinding(Key.Pad6);

      actions.up.AddDefaultBinding(InputControlType.LeftStickUp);
      actions.up.AddDefaultBinding(InputControlType.DPadUp);
      actions.up.AddDefaultBinding(InputControlType.RightStickUp);
      actions.up.AddDefaultBinding(Key.UpArrow);

      actions.down.AddDefaultBinding(InputControlType.LeftStickDown);
      actions.down.AddDefaultBinding(InputControlType.DPadDown);
      actions.down.AddDefaultBinding(InputControlType.RightStickDown);
      actions.down.AddDefaultBinding(Key.DownArrow);

      actions.leftTrigger.AddDefaultBinding(InputControlType.LeftTrigger);
      actions.rightTrigger.AddDefaultBinding(InputControlType.RightTrigger);

      actions.downKey.AddDefaultBinding(Key.DownArrow);
      actions.upKey.AddDefaultBinding(Key.UpArrow);


      // Listening settings for rebinding: unknown controllers may supply bindings, and each action
      // keeps at most 4.
      actions.ListenOptions.IncludeUnknownControllers = true;
      actions.ListenOptions.MaxAllowedBindings = 4;
      // Returning false rejects the found binding. Escape also stops listening, which cancels the
      // rebind, while any other input is accepted.
      actions.ListenOptions.OnBindingFound = (action, binding) => {
        if (binding == new KeyBindingSource(Key.Escape)) {
          action.StopListeningForBinding();
          return false;
        }
        else return true;
      };

      return actions;
    }
  }
}
