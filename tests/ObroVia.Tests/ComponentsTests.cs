using System.Collections.Generic;
using System.Linq;
using Assets.MiniScripts.Util;
using Assets.modules.camera_chase;
using Assets.modules.code_events.Events;
using Assets.modules.code_events.MoveTowards;
using Assets.modules.code_events.Triggers;
using Assets.modules.legacy_block_bar;
using Assets.modules.module_sounds;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.ObroVia.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using AudioSettings = Assets.modules.module_sounds.AudioSettings;

public class ComponentsTests {
  readonly GameObject events;
  readonly List<string> fired = new List<string>();

  public ComponentsTests() {
    EngineHost.reset();
    EngineHost.printLogs = false;
    events = Scene.obj("Events").wake();
  }

  static void run(float seconds) => EngineHost.frames(Mathf.CeilToInt(seconds * 60), 1 / 60f);

  CodeEvent[] probe(string label) =>
    new CodeEvent[] { events.add<CodeEventToUnityEvent>(("unityEvent", Scene.unityEvent(() => fired.Add(label)))) };

  [Fact]
  public void codeEventsDoTheirActions() {
    var delayed = events.add<CodeEventDelayed>(("codeEvents", probe("delayed")), ("delaySeconds", 0.5f));
    delayed.onEvent();
    run(0.4f);
    Assert.Empty(fired);
    run(0.2f);
    Assert.Equal(new[] { "delayed" }, fired);

    var doomed = Scene.obj("Doomed").wake();
    events.add<CodeEventDestroyGO>(("objectToDestroy", doomed)).onEvent();
    run(0.02f);
    Assert.True(doomed == null);

    var runnable = events.add<UnityEventRunnable>(("codeEvents", probe("runnable")));
    events.add<CodeEventRunRunnable>(("runnable", runnable)).onEvent();
    Scene.obj("Ref").add<ReferenceEvent>(("ID", "door"), ("codeEvents", probe("reference"))).gameObject.wake();
    events.add<DoReferenceEvent>(("ID", "door")).onEvent();
    var skip = (CodeEvent) events.add("Assets.modules.code_events.Events.CodeEventSkipXEvents", ("skipEvents", 1), ("codeEvents", probe("skip")));
    skip.onEvent();
    skip.onEvent();
    Assert.Equal(new[] { "delayed", "runnable", "reference", "skip" }, fired);

    var cam = Scene.obj("Camera");
    cam.tag = "MainCamera";
    cam.add<Camera>();
    cam.wake();
    events.add<CodeEventCameraFarClipPlane>(("cameraFarClip", new UnityOptionFloat(Some.a(50f)))).onEvent();
    Assert.Equal(50f, Camera.main.farClipPlane);
    events.add<CodeEventCameraFarClipPlane>(("cameraFarClip", new UnityOptionFloat())).onEvent();
    Assert.Equal(1000f, Camera.main.farClipPlane);
  }

  [Fact]
  public void objectAliveChecksSkipDestroyedTargets() {
    var gone = Scene.obj("Gone").wake();
    Object.Destroy(gone);
    run(0.02f);
    events.add<CodeEventIfObjectAlive>(("objectToCheck", gone), ("codeEvents", probe("gone"))).onEvent();
    events.add<CodeEventIfObjectAlive>(("objectToCheck", events), ("codeEvents", probe("alive"))).onEvent();
    events.add<CodeEventIfObjectsAlive>(("objectsToCheck", new Object[] { events, gone }), ("codeEvents", probe("all"))).onEvent();
    Assert.Equal(new[] { "alive" }, fired);
  }

  [Fact]
  public void collisionLayerTriggersFireOnceAndOnlyForTheMask() {
    var zone = Scene.obj("Zone");
    var zoneCollider = zone.add<BoxCollider2D>();
    zone.add<UnityEventOnCollisionLayer>(("layerMask", (LayerMask) (1 << 8)), ("codeEvent", probe("layer")));
    zone.add<UnityEventOnCollisionLayerWithCounter>(("layerMask", (LayerMask) (1 << 8)), ("counter", 3), ("codeEvents", probe("third")));
    zone.wake();
    var rock = Scene.obj("Rock").wake().add<BoxCollider2D>();
    var player = Scene.obj("Player").wake();
    player.layer = 8;
    var playerCollider = player.add<BoxCollider2D>();

    EngineHost.collisionEnter2D(rock, zoneCollider);
    Assert.Empty(fired);
    for (var i = 0; i < 4; i++) EngineHost.collisionEnter2D(playerCollider, zoneCollider);
    Assert.Equal(new[] { "layer", "third" }, fired);
  }

  [Fact]
  public void tagAndLayerTriggersFollowEnterAndExit() {
    var zone = Scene.obj("Zone");
    var zoneCollider = zone.add<BoxCollider2D>();
    zone.add<UnityEventOnTagTriggerEnter>(("tag", "Player"), ("onlyOnce", false), ("codeEvents", probe("tag enter")));
    zone.add<UnityEventOnTagTriggerExit>(("tag", "Player"), ("codeEvents", probe("tag exit")));
    zone.add<UnityEventOnTriggerEnterLayer>(("layerMask", (LayerMask) (1 << 8)), ("codeEvents", probe("layer enter")));
    zone.add<UnityEventOnTriggerExitLayer>(("layerMask", (LayerMask) (1 << 8)), ("codeEvents", probe("layer exit")));
    zone.add<UnityEventOnTagCollisionEnter>(("tag", "Player"), ("codeEvents", probe("collision enter")));
    zone.wake();
    var player = Scene.obj("Player").wake();
    player.tag = "Player";
    player.layer = 8;
    var playerCollider = player.add<BoxCollider2D>();
    var other = Scene.obj("Other").wake().add<BoxCollider2D>();

    EngineHost.triggerEnter2D(other, zoneCollider);
    EngineHost.triggerEnter2D(playerCollider, zoneCollider);
    EngineHost.triggerExit2D(playerCollider, zoneCollider);
    EngineHost.triggerEnter2D(playerCollider, zoneCollider);
    zone.GetComponent<UnityEventOnTagTriggerEnter>().enabled = false;
    EngineHost.triggerEnter2D(playerCollider, zoneCollider);
    Assert.Equal(new[] { "tag enter", "layer enter", "tag exit", "layer exit", "tag enter" }, fired);
  }

  [Fact]
  public void whileCollidingEndsAfterItsGraceFrames() {
    var floor = Scene.obj("Floor").wake();
    floor.layer = 8;
    var floorCollider = floor.add<BoxCollider2D>();
    var sensor = Scene.obj("Sensor");
    sensor.add<Rigidbody2D>();
    var sensorCollider = sensor.add<BoxCollider2D>();
    sensor.add<UnityEventWhileColliding>(("layerMask", (LayerMask) (1 << 8)), ("durationInFrames", 2),
      ("startCollidingCodeEvents", probe("start")), ("endCollidingCodeEvents", probe("end")));
    sensor.wake();
    EngineHost.collisionEnter2D(sensorCollider, floorCollider);
    run(0.1f);
    EngineHost.collisionExit2D(sensorCollider, floorCollider);
    EngineHost.frames(2, 0.02f);
    Assert.Equal(new[] { "start" }, fired);
    EngineHost.frame(0.02f);
    Assert.Equal(new[] { "start", "end" }, fired);
  }

  [Fact]
  public void startDelayedAndRepeatedTriggersRunOnTheFrameClock() {
    Scene.obj("Start").add<UnityEventOnStart>(("codeEvent", probe("start"))).gameObject.wake();
    Scene.obj("Delayed").add<UnityEventDelayed>(("delaySeconds", 0.3f), ("codeEvents", probe("delayed"))).gameObject.wake();
    var repeated = Scene.obj("Repeatedly").add<UnityEventRepeatedly>(("intervals", new[] { 0.25f }), ("codeEvent", probe("tick")));
    repeated.gameObject.wake();
    repeated.start();
    run(0.2f);
    Assert.Equal(new[] { "start" }, fired);
    run(0.9f);
    repeated.stop();
    run(1f);
    Assert.Equal(new[] { "start", "tick", "delayed", "tick", "tick", "tick" }, fired);
  }

  [Fact]
  public void inAndOutOfCameraViewFollowsTheRenderer() {
    var cam = Scene.obj("Camera", position: new Vector3(0, 0, -10));
    cam.tag = "MainCamera";
    cam.add<Camera>();
    cam.wake();
    var sprite = Scene.obj("Sprite");
    sprite.add<SpriteRenderer>();
    sprite.add<EventInOutOfCameraView>(("outOfCameraView", probe("out")), ("inCameraView", probe("in")));
    sprite.wake();
    run(0.1f);
    sprite.transform.position = new Vector3(100, 0, 0);
    run(0.1f);
    Assert.Equal(new[] { "in", "out" }, fired);
  }

  [Fact]
  public void moveTowardsReachesItsTargetThenFinishes() {
    var target = Scene.obj("Target", position: new Vector3(10, 0, 0)).wake();
    var mover = Scene.obj("Mover");
    mover.add<MoveTowardsTimed>(("_target", target.transform), ("time", 1f), ("onFinish", probe("timed")));
    var accelerated = Scene.obj("Accelerated");
    accelerated.add<MoveTowardsAccelerated>(("_target", target.transform), ("initialSpeed", 5f), ("onFinish", probe("accelerated")));
    mover.wake();
    accelerated.wake();
    run(0.5f);
    Assert.InRange(mover.transform.position.x, 3f, 7f);
    run(0.6f);
    Assert.Equal(new[] { "timed" }, fired);
    Assert.Equal(10f, mover.transform.position.x, 2);
    run(1f);
    Assert.Equal(new[] { "timed", "accelerated" }, fired);
  }

  [Fact]
  public void cameraChaseGoesToTheTargetAndReturns() {
    var controller = new CameraChaseController();
    var boss = Scene.obj("Boss", position: new Vector3(20, 5, 0)).wake();
    var cam = new Vector3(0, 0, -10);
    controller.chase(new Either<Transform, Vector3>(boss.transform), 0.2f, -40);
    for (var i = 0; i < 120; i++) cam = controller.getCameraPos(cam, Vector3.zero, 1 / 60f);
    Assert.True((new Vector3(20, 5, -40) - cam).magnitude < 0.01f);
    controller.resetChase(0.5f, cam);
    for (var i = 0; i < 40 && controller.state != CameraChaseController.ChaseState.None; i++)
      cam = controller.getCameraPos(cam, new Vector3(0, 0, -10), 1 / 60f);
    Assert.Equal(CameraChaseController.ChaseState.None, controller.state);
    Assert.True((new Vector3(0, 0, -10) - cam).magnitude < 0.01f);
  }

  [Fact]
  public void blockBarClonesFillsAndReportsClicks() {
    var bar = Scene.obj("Bar");
    var first = Scene.obj("Block", bar.transform);
    var fill = Scene.obj("Fill", first.transform).add<Image>();
    first.add<BlockBarElement>(("bar", fill));
    bar.add<BlockBar>(("_firstBlock", first.GetComponent<BlockBarElement>()));
    bar.wake();
    var blocks = bar.GetComponent<BlockBar>();
    var clicks = new List<int>();
    blocks.click.subscribe(clicks.Add);
    blocks.maxActions = 4;
    blocks.activeActions = 1.5f;
    var elements = bar.GetComponentsInChildren<BlockBarElement>();
    Assert.Equal(new[] { 1f, 0.5f, 1f, 1f }, elements.Select(e => e.bar.fillAmount));
    Assert.All(elements.Skip(1), e => Assert.NotSame(fill, e.bar));
    ExecuteEvents.Execute(elements[2].gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
    blocks.maxActions = 2;
    run(0.02f);
    Assert.Equal(2, bar.GetComponentsInChildren<BlockBarElement>().Length);
    Assert.Equal(new[] { 3 }, clicks);
  }

  static SoundInfo sound(string name, float seconds, int max = 4) {
    var info = ScriptableObject.CreateInstance<SoundInfo>();
    info.name = name;
    info.set("clips", new[] { AudioClip.Create(name, (int) (44100 * seconds), 1, 44100, false) });
    info.maxSimultaneousSounds = max;
    return info;
  }

  static AudioSource[] playing() => Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).ToArray();

  [Fact]
  public void soundInfoKeepsToItsLimitAndTheSettings() {
    var beep = sound("beep", 0.3f, max: 2);
    Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(_ => beep.play().isPlaying));
    run(0.25f);
    Assert.True(beep.play().isPlaying);
    run(1f);
    Assert.Empty(Object.FindObjectsOfType<AudioSource>());

    AudioSettings.soundsEnabled.value = false;
    try {
      beep.play();
      Assert.Equal(0f, playing().Single().volume);
    }
    finally { AudioSettings.soundsEnabled.value = true; }
  }

  [Fact]
  public void soundSequenceAndChainPlayOneAfterAnother() {
    var sequence = new SoundSequence();
    sequence.play(sound("one", 0.5f));
    sequence.play(sound("two", 0.5f));
    Assert.Equal("one", playing().Single().clip.name);
    run(0.6f);
    Assert.Equal("two", playing().Single().clip.name);

    var chain = ScriptableObject.CreateInstance<ChainBackgroundAudio>();
    chain.chain = new[] { AudioClip.Create("a", 44100, 1, 44100, false), AudioClip.Create("b", 44100, 1, 44100, false) };
    Scene.obj("Music").wake().AddComponent<ChainBackgroundPlayer>().init(chain);
    var heard = new List<string>();
    for (var i = 0; i < 150; i++) {
      EngineHost.frame(1 / 60f);
      var audible = playing().Where(a => a.clip.name.Length == 1 && a.time > 0).ToArray();
      Assert.True(audible.Length <= 1);
      if (audible.Length == 1 && heard.LastOrDefault() != audible[0].clip.name) heard.Add(audible[0].clip.name);
    }
    Assert.Equal(new[] { "a", "b", "a" }, heard);
  }

  [Fact]
  public void continuousSoundFollowsDistanceAndFadesOut() {
    var cam = Scene.obj("Camera");
    cam.tag = "MainCamera";
    cam.add<Camera>();
    cam.wake();
    var engine = ScriptableObject.CreateInstance<ContinuousSoundInfo>();
    engine.set("loop", AudioClip.Create("engine", 44100, 1, 44100, false));
    engine.set("curve", AnimationCurve.Linear(0, 1, 1, 0));
    engine.set("maxDistance", 20f);
    var car = Scene.obj("Car").wake();
    var player = Scene.obj("Player").wake().AddComponent<ContinuousSoundPlayer>();
    player.init(engine);
    player.playWithTarget(car);
    run(0.05f);
    Assert.Equal(1f, playing().Single().volume, 3);
    car.transform.position = new Vector3(10, 0, 0);
    run(0.05f);
    Assert.Equal(0.5f, playing().Single().volume, 3);
    player.fadeOut();
    run(1f);
    Assert.Empty(Object.FindObjectsOfType<ContinuousSoundHelper>());
  }

  [Fact]
  public void rotateAnimationTurnsAndResets() {
    var spinner = Scene.obj("Spinner").add<RotateAnimation>();
    spinner.rotation = new Vector3(0, 0, 90);
    spinner.gameObject.wake();
    run(0.5f);
    Assert.Equal(45f, spinner.transform.eulerAngles.z, 0);
    spinner.reset();
    Assert.Equal(0f, spinner.transform.eulerAngles.z, 3);
  }

  [Fact]
  public void codeEventBaseResetFillsReferencesFromItsObject() {
    var crate = Scene.obj("Crate").wake();
    var body = crate.add<Rigidbody2D>();
    var bodyType = crate.add<CodeEventBodyType>(("type", RigidbodyType2D.Static));
    crate.SendMessage("Reset");
    bodyType.onEvent();
    Assert.Equal(RigidbodyType2D.Static, body.bodyType);
  }
}
