/*
 * Builds the consent gate and the age gate, filling their serialised fields by name, and drives
 * them with pointer events sent directly through ExecuteEvents. It reads their private state back
 * through named field access. The first run deletes the stored prefs, so both gates appear. It
 * then clicks through consent, changes the age with arrows and slides, and confirms. The Future
 * from LegalGatesInitProcess carries the chosen date and is read at several points. The second run
 * resets the engine without deleting the prefs again, so it starts from whatever the first run
 * stored.
 */
using System;
using System.Linq;
using Assets.modules.legal_gates;
using Assets.modules.module_sounds;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The consent and age gates, built in code as their prefabs are, clicked as a player would.
public static class LegalGatesScenario {
  public static ConsentGate consentGate() {
    var go = Scene.obj("Consent Gate");
    // Each clickable field gets its own named child holding a UIClickForwarder, which is the
    // object that click later targets.
    UIClickForwarder button(string name) => Scene.obj(name, go.transform).AddComponent<UIClickForwarder>();
    go.add<ConsentGate>(("privacyPolicy", button("Privacy Policy")), ("termsOfService", button("Terms")),
      ("_continue", button("Continue")), ("gameName", Scene.obj("Game Name", go.transform).AddComponent<Text>()));
    return go.GetComponent<ConsentGate>();
  }

  public static AgeGate ageGate() {
    var go = Scene.obj("Age Gate");
    GameObject child(string name) => Scene.obj(name, go.transform);
    var sound = ScriptableObject.CreateInstance<SoundInfo>();
    sound.name = "click";
    // One channel of 4410 samples at 44100 Hz makes a 0.1 s clip, giving the click sound something
    // to play.
    sound.set("clips", new[] { AudioClip.Create("click", 4410, 1, 44100, false) });
    go.add<AgeGate>(
      ("left", child("Left").AddComponent<UIClickForwarder>()), ("right", child("Right").AddComponent<UIClickForwarder>()),
      ("ok", child("Ok").AddComponent<UIClickForwarder>()), ("elementsToScale", new[] { child("Arrow L").transform, child("Arrow R").transform }),
      ("text1", child("Text 1").AddComponent<Text>()), ("text2", child("Text 2").AddComponent<Text>()),
      ("text3", child("Text 3").AddComponent<Text>()), ("slideTicker", child("Slider").AddComponent<SlideTickerForwarder>()),
      ("clickSound", sound), ("okActive", child("Ok Active")), ("okInactive", child("Ok Inactive"))
    );
    return go.GetComponent<AgeGate>();
  }

  /// <summary>
  /// Sends a pointer-click straight to the object's handlers. No raycast or input module is
  /// involved, so the object's position and any overlap do not matter.
  /// </summary>
  public static void click(Component c) =>
    ExecuteEvents.Execute(c.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

  /// <summary>
  /// Starts a drag at (500, 300) and sends a single drag moved by dx; no end-drag follows. The
  /// scenario's notes count 50 px per tick, so −100 is two ticks and 150 is three.
  /// </summary>
  public static void slide(Component c, float dx) {
    var data = new PointerEventData(EventSystem.current) { position = new Vector2(500, 300) };
    ExecuteEvents.Execute(c.gameObject, data, ExecuteEvents.beginDragHandler);
    data.position += new Vector2(dx, 0);
    ExecuteEvents.Execute(c.gameObject, data, ExecuteEvents.dragHandler);
  }

  /// <summary>
  /// Reads the three text fields and the activeSelf of the okActive object, which is how the gate
  /// shows whether confirming is allowed.
  /// </summary>
  static void show(AgeGate gate) =>
    Console.WriteLine($"  age gate shows [{gate.get<Text>("text1").text}] [{gate.get<Text>("text2").text}] " +
      $"[{gate.get<Text>("text3").text}], ok {(gate.get<GameObject>("okActive").activeSelf ? "active" : "inactive")}");

  /// <summary>
  /// The out parameters hand both gates back to run, so it can inspect and click them after the
  /// init process has taken them.
  /// </summary>
  static Future<DateTime> start(LORVARELAnalytics analytics, out ConsentGate consent, out AgeGate age) {
    consent = consentGate();
    age = ageGate();
    return LegalGatesInitProcess.startConsentGate(consent, age, analytics);
  }

  public static void run() {
    EngineHost.reset();
    // Deleting both keys makes the first run behave like a fresh install, whatever earlier runs
    // stored.
    PlayerPrefs.DeleteKey("agreeded_on_consent");
    PlayerPrefs.DeleteKey("date_of_birth");
    var analytics = new LORVARELAnalyticsStackDevel(Option<CrunchyParams>.None, Log.d);

    Console.WriteLine("== First run");
    var date = start(analytics, out var consent, out var age);
    Console.WriteLine($"  consent gate active: {consent.gameObject.activeSelf}, game name '{consent.get<Text>("gameName").text}'");
    click(consent.get<UIClickForwarder>("privacyPolicy"));
    Console.WriteLine("  continue");
    click(consent.get<UIClickForwarder>("_continue"));
    EngineHost.frame();
    // Unity objects compare as false once destroyed, so the test tells a destroyed gate apart from
    // a present one.
    Console.WriteLine($"  consent gate {(consent ? "still there" : "destroyed")}, age gate active: {age.gameObject.activeSelf}");
    show(age);
    Console.WriteLine("  left");
    click(age.get<UIClickForwarder>("left"));
    show(age);
    Console.WriteLine("  right, right");
    click(age.get<UIClickForwarder>("right"));
    click(age.get<UIClickForwarder>("right"));
    show(age);
    Console.WriteLine("  slide left by two ticks");
    slide(age.get<SlideTickerForwarder>("slideTicker"), -100);
    show(age);
    // The number of AudioSource objects in the scene stands as the count of click sounds played.
    Console.WriteLine($"  click sounds played: {UnityEngine.Object.FindObjectsOfType<AudioSource>().Length}");
    Console.WriteLine("  slide right by three ticks, back to the placeholder");
    slide(age.get<SlideTickerForwarder>("slideTicker"), 150);
    show(age);
    Console.WriteLine("  ok on the placeholder");
    click(age.get<UIClickForwarder>("ok"));
    // The arrow is taken before the frames run, so that the same transform's scale can be printed
    // after 6 frames and then after 12 more.
    var arrow = age.get<Transform[]>("elementsToScale")[0];
    EngineHost.frames(6);
    Console.WriteLine($"  arrows scale to {arrow.localScale.x:0.00}; the date is {date.value}");
    EngineHost.frames(12);
    Console.WriteLine($"  arrows back to {arrow.localScale.x:0.00}");
    Console.WriteLine("  right, ok");
    click(age.get<UIClickForwarder>("right"));
    click(age.get<UIClickForwarder>("ok"));
    // One frame passes before the date and the gate's state are read.
    EngineHost.frame();
    Console.WriteLine($"  date of birth: {date.value}, age gate {(age ? "still there" : "destroyed")}");

    Console.WriteLine("\n== Second run: the stored prefs skip both gates");
    // Only the engine is reset here; the prefs keys are not deleted again.
    EngineHost.reset();
    date = start(analytics, out consent, out age);
    EngineHost.frame();
    Console.WriteLine($"  date of birth: {date.value}; consent gate {(consent ? "shown" : "destroyed")}, age gate {(age ? "shown" : "destroyed")}");
  }
}
