/*
 * Drives game components through a scripted engine host and checks what they do. Each test builds
 * objects with Scene.obj, sets their serialized fields by name through add, wakes them, and
 * advances the frame clock with run or EngineHost.frames. Probe callbacks append labels to the
 * shared fired list, so assertions check both which events ran and in what order. The constructor
 * resets the host world before each test so objects and time from an earlier test don't carry
 * over. Code event types that are not public are looked up by name through reflection and added by
 * their full type name.
 */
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
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.ObroVia.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using AudioSettings = Assets.modules.module_sounds.AudioSettings;

public class ComponentsTests {
  /// <summary>
  /// Most code events under test are added to this object. xUnit constructs the class once per
  /// test, so each test gets a fresh, woken instance.
  /// </summary>
  readonly GameObject events;
  /// <summary>
  /// Probe callbacks append their labels here in the order they run, so an equality check on this
  /// list also checks ordering.
  /// </summary>
  readonly List<string> fired = new List<string>();

  /// <summary>
  /// Resetting first clears the host's objects and clock. Only after that is the Events object
  /// created, so it lands in the fresh world.
  /// </summary>
  public ComponentsTests() {
    EngineHost.reset();
    EngineHost.printLogs = false;
    events = Scene.obj("Events").wake();
  }

  /// <summary>
  /// Advances whole 60 Hz frames covering the given time, rounded up. For example, run(0.5f) gives
  /// 30 frames and run(0.02f) gives ceil(1.2) = 2 frames. A short run therefore still passes at
  /// least one full frame.
  /// </summary>
  static void run(float seconds) => EngineHost.frames(Mathf.CeilToInt(seconds * 60), 1 / 60f);

  /// <summary>
  /// Each call adds a new CodeEventToUnityEvent to the Events object whose event appends label to
  /// fired. It is returned as a one-element array because the code event fields under test take
  /// arrays.
  /// </summary>
  CodeEvent[] probe(string label) =>
    new CodeEvent[] { events.add<CodeEventToUnityEvent>(("unityEvent", Scene.unityEvent(() => fired.Add(label)))) };

  // The code events that the SDK keeps internal, named as a scene does.
  static System.Type type(string name) => typeof(CodeEvent).Assembly.GetType("Assets.modules.code_events.Events." + name);
  /// <summary>
  /// type returns null for a name outside the Events namespace, so FullName would throw before
  /// anything is added.
  /// </summary>
  CodeEvent add(string name, params (string, object)[] fields) => (CodeEvent) events.add(type(name).FullName, fields);
  /// <summary>
  /// Instantiate names copies with a "(Clone)" suffix, so the originals used as templates are not
  /// counted.
  /// </summary>
  static Transform[] clones(string name) => Object.FindObjectsOfType<Transform>().Where(t => t.name == name + "(Clone)").ToArray();

  [Fact]
  public void codeEventsDoTheirActions() {
    var delayed = events.add<CodeEventDelayed>(("codeEvents", probe("delayed")), ("delaySeconds", 0.5f));
    // The 0.5 s delay runs on the frame clock: after 0.4 s of frames nothing has fired, and after
    // 0.6 s in total the probe has run once.
    delayed.onEvent();
    run(0.4f);
    Assert.Empty(fired);
    run(0.2f);
    Assert.Equal(new[] { "delayed" }, fired);

    var doomed = Scene.obj("Doomed").wake();
    events.add<CodeEventDestroyGO>(("objectToDestroy", doomed)).onEvent();
    // Destroy takes effect at the end of a frame, so a frame must pass before the destroyed object
    // compares equal to null.
    run(0.02f);
    Assert.True(doomed == null);

    var runnable = events.add<UnityEventRunnable>(("codeEvents", probe("runnable")));
    events.add<CodeEventRunRunnable>(("runnable", runnable)).onEvent();
    // The reference object is given its ID before waking, so the later DoReferenceEvent lookup by
    // "door" finds it and runs its probe.
    Scene.obj("Ref").add<ReferenceEvent>(("ID", "door"), ("codeEvents", probe("reference"))).gameObject.wake();
    events.add<DoReferenceEvent>(("ID", "door")).onEvent();
    // With skipEvents set to 1 the first onEvent is swallowed and only the second reaches the
    // probe, so "skip" appears once.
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
    // An empty option brings the far plane back to 1000 after it had been set to 50.
    events.add<CodeEventCameraFarClipPlane>(("cameraFarClip", new UnityOptionFloat())).onEvent();
    Assert.Equal(1000f, Camera.main.farClipPlane);
  }

  [Fact]
  public void objectAliveChecksSkipDestroyedTargets() {
    var gone = Scene.obj("Gone").wake();
    Object.Destroy(gone);
    run(0.02f);
    // The destroyed target fails the check, and so does the multi-object check at the next line
    // because one of its two objects is gone. Only the check on the live Events object fires.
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
    // The rock on layer 0 fired nothing. Of these four entries by the layer-8 player, the plain
    // trigger fires on the first only and the counter of 3 fires on the third only, so each label
    // appears once.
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
    // The second entry fires the tag trigger again because onlyOnce is false. The layer enter
    // trigger adds nothing this time, so it fires only on the first entry here.
    EngineHost.triggerEnter2D(playerCollider, zoneCollider);
    zone.GetComponent<UnityEventOnTagTriggerEnter>().enabled = false;
    // With the tag trigger disabled this entry adds nothing. The collision-enter trigger never
    // fires in this test because only trigger messages are sent.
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
    // durationInFrames is 2, so the two frames after the exit still count as colliding. Only the
    // third frame reports the end.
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
    // This brings the total to 1.1 s. Ticks fall at 0.25, 0.5, 0.75 and 1.0 s, and the 0.3 s delay
    // lands between the first two. After stop the extra second adds no further ticks.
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
    // At the origin the sprite is seen by the camera at z = -10. At x = 100 it leaves the view and
    // the out event follows.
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
    // The timed mover covers 10 units in 1 s, so halfway through it should be near x = 5. The
    // range allows for frame rounding.
    Assert.InRange(mover.transform.position.x, 3f, 7f);
    run(0.6f);
    Assert.Equal(new[] { "timed" }, fired);
    Assert.Equal(10f, mover.transform.position.x, 2);
    // The accelerated mover starts at 5 units per second and finishes later than the timed one,
    // but within about 2.1 s in total.
    run(1f);
    Assert.Equal(new[] { "timed", "accelerated" }, fired);
  }

  [Fact]
  public void cameraChaseGoesToTheTargetAndReturns() {
    var controller = new CameraChaseController();
    var boss = Scene.obj("Boss", position: new Vector3(20, 5, 0)).wake();
    var cam = new Vector3(0, 0, -10);
    controller.chase(new Either<Transform, Vector3>(boss.transform), 0.2f, -40);
    // 120 frames are 2 s, well past the 0.2 s chase time. The camera ends at the boss's x and y
    // with the z of -40 passed to chase.
    for (var i = 0; i < 120; i++) cam = controller.getCameraPos(cam, Vector3.zero, 1 / 60f);
    Assert.True((new Vector3(20, 5, -40) - cam).magnitude < 0.01f);
    controller.resetChase(0.5f, cam);
    // The 0.5 s return is about 30 frames. The loop stops once the state reaches None, with 40
    // frames as an upper bound.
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
    // Setting maxActions to 4 clones the first block until there are four elements. With
    // activeActions at 1.5 the fills read 1, 0.5, 1, 1.
    blocks.activeActions = 1.5f;
    var elements = bar.GetComponentsInChildren<BlockBarElement>();
    Assert.Equal(new[] { 1f, 0.5f, 1f, 1f }, elements.Select(e => e.bar.fillAmount));
    Assert.All(elements.Skip(1), e => Assert.NotSame(fill, e.bar));
    // A click on the element at index 2 is reported as 3.
    ExecuteEvents.Execute(elements[2].gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
    blocks.maxActions = 2;
    // Shrinking to two elements destroys the extras, which only disappear after a frame has
    // passed.
    run(0.02f);
    Assert.Equal(2, bar.GetComponentsInChildren<BlockBarElement>().Length);
    Assert.Equal(new[] { 3 }, clicks);
  }

  /// <summary>
  /// Builds a SoundInfo with one silent mono clip at 44100 Hz; 0.3 s gives 13230 samples. set
  /// writes the serialized clips field by name, and max caps how many plays may sound at once.
  /// </summary>
  static SoundInfo sound(string name, float seconds, int max = 4) {
    var info = ScriptableObject.CreateInstance<SoundInfo>();
    info.name = name;
    info.set("clips", new[] { AudioClip.Create(name, (int) (44100 * seconds), 1, 44100, false) });
    info.maxSimultaneousSounds = max;
    return info;
  }

  /// <summary>
  /// Returns only sources still sounding, so finished ones don't affect counts or Single.
  /// </summary>
  static AudioSource[] playing() => Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).ToArray();

  [Fact]
  public void soundInfoKeepsToItsLimitAndTheSettings() {
    var beep = sound("beep", 0.3f, max: 2);
    // With a limit of 2, the third play in a row does not sound.
    Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(_ => beep.play().isPlaying));
    run(0.25f);
    Assert.True(beep.play().isPlaying);
    // After a further second every 0.3 s clip has ended and no AudioSource remains.
    run(1f);
    Assert.Empty(Object.FindObjectsOfType<AudioSource>());

    // The setting is process-wide, so the finally block restores it for later tests. While it is
    // off, play still creates a source, but at volume 0.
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
    // The sequence holds the second sound back until the first 0.5 s clip has finished.
    Assert.Equal("one", playing().Single().clip.name);
    run(0.6f);
    Assert.Equal("two", playing().Single().clip.name);

    var chain = ScriptableObject.CreateInstance<ChainBackgroundAudio>();
    chain.chain = new[] { AudioClip.Create("a", 44100, 1, 44100, false), AudioClip.Create("b", 44100, 1, 44100, false) };
    Scene.obj("Music").wake().AddComponent<ChainBackgroundPlayer>().init(chain);
    var heard = new List<string>();
    // 150 frames are 2.5 s of two 1 s clips, so the chain plays a, then b, then a again.
    for (var i = 0; i < 150; i++) {
      EngineHost.frame(1 / 60f);
      // Single-letter names pick out the chain's clips. time > 0 keeps only sources whose playback
      // has actually advanced, and at most one may be heard at a time.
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
    // With a maxDistance of 20, a distance of 10 is half the range, and the linear curve from 1 to
    // 0 gives a volume of 0.5.
    Assert.Equal(0.5f, playing().Single().volume, 3);
    player.fadeOut();
    run(1f);
    // After fading out, the helper object is gone within a second.
    Assert.Empty(Object.FindObjectsOfType<ContinuousSoundHelper>());
  }

  [Fact]
  public void rotateAnimationTurnsAndResets() {
    var spinner = Scene.obj("Spinner").add<RotateAnimation>();
    spinner.rotation = new Vector3(0, 0, 90);
    spinner.gameObject.wake();
    run(0.5f);
    // The rotation is given per second, so 0.5 s of 90 degrees about z gives 45.
    Assert.Equal(45f, spinner.transform.eulerAngles.z, 0);
    spinner.reset();
    Assert.Equal(0f, spinner.transform.eulerAngles.z, 3);
  }

  [Fact]
  public void codeEventBaseResetFillsReferencesFromItsObject() {
    var crate = Scene.obj("Crate").wake();
    var body = crate.add<Rigidbody2D>();
    var bodyType = crate.add<CodeEventBodyType>(("type", RigidbodyType2D.Static));
    // SendMessage triggers the component's Reset, which picks up the Rigidbody2D on the same
    // object. This lets onEvent change the body without the field ever being set.
    crate.SendMessage("Reset");
    bodyType.onEvent();
    Assert.Equal(RigidbodyType2D.Static, body.bodyType);
  }

  [Fact]
  public void randomDelayedRunsInItsRangeAndStopsWithItsObject() {
    events.add<CodeEventRandomDelayed>(("codeEvents", probe("delayed")), ("delaySecondsFrom", 0.2f), ("delaySecondsTo", 0.4f)).onEvent();
    var doomed = Scene.obj("Doomed").wake();
    foreach (var label in new[] { "doomed", "detached" })
      doomed.add<CodeEventRandomDelayed>(("codeEvents", probe(label)), ("delaySecondsFrom", 0.1f), ("delaySecondsTo", 0.1f),
        ("runOnSelf", label == "doomed")).onEvent();
    // The copy with runOnSelf waits on the doomed object and dies with it. The other keeps its own
    // timer and still fires after 0.1 s.
    Object.Destroy(doomed);
    run(0.15f);
    Assert.Equal(new[] { "detached" }, fired);
    // The random 0.2 to 0.4 s delay has elapsed by 0.45 s in total.
    run(0.3f);
    Assert.Equal(new[] { "detached", "delayed" }, fired);
  }

  [Fact]
  public void bodyEventsSetTypesAndVelocities() {
    var a = Scene.obj("A").add<Rigidbody2D>(("velocity", new Vector2(1, 0)));
    var b = Scene.obj("B").add<Rigidbody2D>(("velocity", new Vector2(0, 2)));
    events.add<CodeEventBodyTypeMultiple>(("bodies", new[] { a, b }), ("type", RigidbodyType2D.Kinematic)).onEvent();
    Assert.True(a.isKinematic && b.isKinematic);
    // The target keeps its own velocity and adds the source's, so (0, 2) plus (1, 0) gives (1, 2).
    add("InheritVelocityFromOtherRigidbody2D", ("bodyToInheritFrom", a), ("bodyToInheritFor", b)).onEvent();
    Assert.Equal(new Vector2(1, 2), b.velocity);

    var own = events.add<Rigidbody2D>();
    // Without forceToApply the force goes to the Rigidbody2D on the Events object. As the
    // assertions take each body to have unit mass, a force f for one fixed step adds f·dt to its
    // velocity.
    add("RandomForce", ("from", new Vector2(1, 1)), ("to", new Vector2(2, 2))).onEvent();
    // The fixed force of (-1, 0) turns a's velocity of (1, 0) into (1 - dt, 0).
    add("RandomForce", ("forceToApply", a), ("from", new Vector2(-1, 0)), ("to", new Vector2(-1, 0))).onEvent();
    // b is listed twice, so it gets two pushes of 5 to 10 each, adding 10·dt to 20·dt to its y
    // velocity.
    add("RandomForceMultiple", ("forceToApply", new[] { b, b }), ("from", new Vector2(0, 5)), ("to", new Vector2(0, 10))).onEvent();
    var dt = Time.fixedDeltaTime;
    Assert.All(new[] { own.velocity.x, own.velocity.y }, v => Assert.InRange(v, dt, 2 * dt));
    Assert.Equal(new Vector2(1 - dt, 0), a.velocity);
    Assert.InRange(b.velocity.y - 2, 10 * dt, 20 * dt);
  }

  [Fact]
  public void transformEventsPlaceAndDetachTheirTargets() {
    var parent = Scene.obj("Parent", position: new Vector3(10, 0, 0)).wake();
    var child = Scene.obj("Child", parent.transform);
    var kept = Scene.obj("Kept", parent.transform);
    events.add<CodeEventSetLocalPosition>(("target", child.transform), ("localPosition", new Vector3(1, 2, 3))).onEvent();
    var holder = Scene.obj("Holder").wake();
    // With this flag the detached child is destroyed together with the holder. The kept object,
    // detached without the flag, survives.
    holder.add<CodeEventSetNullParent>(("target", child.transform), ("destroyTargetWhenThisGetsDestroyed", true)).onEvent();
    holder.add<CodeEventSetNullParent>(("target", kept.transform)).onEvent();
    Assert.True(child.transform.parent == null && kept.transform.parent == null);
    // Detaching keeps the world position: local (1, 2, 3) under the parent at (10, 0, 0) stays at
    // (11, 2, 3).
    Assert.Equal(new Vector3(11, 2, 3), child.transform.position);
    Object.Destroy(holder);
    run(0.02f);
    Assert.True(child == null && kept != null);
  }

  [Fact]
  public void enableDisableAndParticleEventsSwitchTheirTargets() {
    var collider2D = events.add<BoxCollider2D>();
    var collider = events.add<BoxCollider>();
    var audio = events.add<AudioSource>();
    events.add<EnableDisableBehaviour>(("Behaviour", audio)).onEvent();
    events.add<EnableDisableCollider>(("Collider", collider)).onEvent();
    events.add<EnableDisableCollider2D>(("Collider", collider2D)).onEvent();
    // With no state set, one call leaves each of the three components disabled.
    Assert.Equal(new[] { false, false, false }, new[] { audio.enabled, collider.enabled, collider2D.enabled });
    var target = Scene.obj("Inactive");
    var enable = events.add<EnableDisableGameObject>(("_gameObject", target), ("_enabled", true));
    enable.onEvent();
    // A second call still leaves the object active, so the event sets the given state rather than
    // flipping it.
    enable.onEvent();
    Assert.True(target.activeSelf);

    var particles = events.add<ParticleSystem>();
    events.add<CodeEventParticlesGravityModifier>(("target", particles), ("value", 0.25f)).onEvent();
    events.add<ParticleSystemStartStop>(("ParticleSystem", particles), ("ShouldStart", true)).onEvent();
    Assert.True(particles.isPlaying && particles.main.gravityModifierMultiplier == 0.25f);
    // Without ShouldStart the same event stops the system.
    events.add<ParticleSystemStartStop>(("ParticleSystem", particles)).onEvent();
    Assert.False(particles.isPlaying);
  }

  [Fact]
  public void blockRunsAllSelectRandomOneAndCooldownThrottles() {
    events.add<EventBlock>(("events", probe("a").Concat(probe("b")).ToArray())).onEvent();
    var select = events.add<SelectRandom>(("events", probe("x").Concat(probe("y")).ToArray()));
    for (var i = 0; i < 20; i++) select.onEvent();
    Assert.Equal(new[] { "a", "b" }, fired.Take(2));
    // Each of the 20 calls runs exactly one of the two probes, and both have been seen.
    Assert.Equal(new[] { 2, 20 }, new[] { fired.Skip(2).Distinct().Count(), fired.Count - 2 });

    fired.Clear();
    var cooldown = events.add<UnityEventWithCooldown>(("cooldownSeconds", 1f), ("evt", Scene.unityEvent(() => fired.Add("cool"))));
    // Waits before each call of 1.1, 0.5 and 0.6 s: the first fires, the second falls inside the 1
    // s cooldown, and the third comes 1.1 s after the last fire. That gives two fires.
    foreach (var wait in new[] { 1.1f, 0.5f, 0.6f }) {
      run(wait);
      cooldown.onEvent();
    }
    Assert.Equal(2, fired.Count);
  }

  [Fact]
  public void logOffsetDestroyAndVibrateEventsReachTheHost() {
    var logs = new List<(string, LogType)>();
    Application.LogCallback cb = (m, _, t) => logs.Add((m, t));
    Application.logMessageReceived += cb;
    events.add<LogMessage>(("Message", "careful"), ("Level", Log.Level.WARN)).onEvent();
    // The callback is removed before asserting, so a failure cannot leave it attached to the
    // static event.
    Application.logMessageReceived -= cb;
    Assert.Contains(("[WARN] careful", LogType.Warning), logs);

    var move = events.add<MoveCameraOffsetOverTime>();
    var pushed = new List<MoveCameraOffsetOverTime>();
    // The event publishes the component itself on the static stream. The subscription is disposed
    // so later tests don't feed this list.
    var sub = MoveCameraOffsetOverTime.onEvent_.subscribe(pushed.Add);
    move.onEvent();
    sub.Dispose();
    Assert.Same(move, pushed.Single());

    var doomed = Scene.obj("Doomed").wake();
    doomed.add(type("OnDestroyEvent").FullName, ("codeEvents", probe("destroyed")));
    Object.Destroy(doomed);
    run(0.02f);
    Assert.Equal(new[] { "destroyed" }, fired);

    add("VibrateDeviceEvent").onEvent();
    // The host counts vibration requests, and one call adds exactly one.
    Assert.Equal(1, EngineHost.vibrations);
  }

  [Fact]
  public void randomSpawnsCloneFromTheirPools() {
    var (coin, gem, spot) = (Scene.obj("Coin").wake(), Scene.obj("Gem").wake(), Scene.obj("Spot", position: Vector3.up).wake().transform);
    events.transform.position = new Vector3(5, 0, 0);
    // The count is drawn from 2 to 3, and every copy is of one object from the pool. inObject
    // parents the copies to the Events object at its position.
    add("RandomSpawn", ("toSpawn", new[] { coin, gem }), ("counToSpawnFrom", 2), ("counToSpawnTo", 3), ("inObject", true)).onEvent();
    var spawned = clones("Coin").Concat(clones("Gem")).ToArray();
    Assert.InRange(spawned.Length, 2, 3);
    Assert.Single(spawned.Select(t => t.name).Distinct());
    Assert.All(spawned, t => Assert.True(t.parent == events.transform && t.position == events.transform.position));

    var (red, blue) = (Scene.obj("Red").wake(), Scene.obj("Blue").wake());
    // Builds the serializable SpawnInfo type nested in RandomSpawnOnlyOnce, placed at spot.
    var at = Scene.make(type("RandomSpawnOnlyOnce"), "SpawnInfo", ("position", spot));
    add("RandomSpawnOnlyOnce", ("objectPool", new[] { red, blue }), ("spawnTimes", new[] { at, at })).onEvent();
    // Two spawn entries with a pool of two use each object once, so red and blue get one clone
    // each.
    Assert.Equal(new[] { 1, 1 }, new[] { clones("Red").Length, clones("Blue").Length });
    var specific = Scene.make(type("RandomSpawnSpecific"), "SpecifiedObject", ("toSpawn", new[] { blue }), ("counToSpawnFrom", 1),
      ("counToSpawnTo", 2), ("position", spot));
    add("RandomSpawnSpecific", ("objects", new[] { specific })).onEvent();
    // One or two more blue clones on top of the earlier one make 2 or 3.
    Assert.InRange(clones("Blue").Length, 2, 3);
    Assert.All(clones("Red").Concat(clones("Blue")), t => Assert.Equal(spot.position, t.position));
  }

  [Fact]
  public void spawnFillsItsAreaAndSpawnBodyPushesAlongTheSpot() {
    events.transform.position = new Vector3(5, 0, 0);
    events.add<Spawn>(("toSpawn", Scene.obj("Coin").wake()), ("counToSpawnFrom", 3), ("counToSpawnTo", 3), ("scaleSpawnedObject", true),
      ("scaleTo", 2f), ("inArea", new UnityOptionVector3(Some.a(new Vector3(1, 1, 0))))).onEvent();
    Assert.Equal(3, clones("Coin").Length);
    var area = new Bounds(events.transform.position, new Vector3(2, 2, 0));
    // Half-extents of (1, 1, 0) around the Events object give a 2 by 2 area. Each coin lies inside
    // it, off its centre, and is scaled to 2.
    Assert.All(clones("Coin"), t => Assert.True(area.Contains(t.position) && t.position != area.center && t.localScale == Vector3.one * 2));
    // The count is drawn from the range with both ends in it.
    var sparks = (CodeEventGameObject) events.add("Assets.modules.code_events.EventsGameObject.Spawn", ("toSpawn", Scene.obj("Spark").wake()),
      ("counToSpawnFrom", 1), ("counToSpawnTo", 2));
    for (var i = 0; i < 40; i++) sparks.onEvent(events);
    // Forty calls of 1 or 2 give 40 to 80 clones. Requiring 41 to 79 checks that each end of the
    // range was drawn at least once.
    Assert.InRange(clones("Spark").Length, 41, 79);

    var spot = Scene.obj("Spot", position: Vector3.up).wake().transform;
    spot.rotation = Quaternion.Euler(0, 0, 90);
    add("SpawnBodyWithForce", ("go", Scene.obj("Ball").wake().add<Rigidbody2D>()), ("position", spot),
      ("forceMode", ForceMode2D.Impulse), ("forceFrom", 3f), ("forceTo", 3f)).onEvent();
    var shot = clones("Ball").Single().GetComponent<Rigidbody2D>();
    Assert.Equal(spot.position, shot.transform.position);
    // A 90 degree turn about z maps the spot's local x axis to +y, so the impulse of 3 ends up as
    // a velocity of (0, 3).
    Assert.True((shot.velocity - new Vector2(0, 3)).magnitude < 0.001f);
  }

  [Fact]
  public void tagCollisionAndTriggerTagEventsFireForTheTag() {
    var zone = Scene.obj("Zone");
    var zoneCollider = zone.add<BoxCollider2D>();
    zone.add<UnityEventOnTagCollisionEnter>(("tag", "Player"), ("onlyOnce", false), ("codeEvents", probe("enter")));
    zone.add<UnityEventOnTagCollisionExit>(("tag", "Player"), ("codeEvents", probe("exit")));
    var spark = events.add("Assets.modules.code_events.EventsGameObject.Spawn", ("toSpawn", Scene.obj("Spark").wake()), ("inCollidingObject", true));
    zone.add<UnityEventOnTriggerTag>(("tag", "Player"), ("unityEvent", Scene.unityEvent(() => fired.Add("trigger"))),
      ("codeEvents", probe("trigger code")), ("codeEventCollision", new[] { spark }));
    zone.wake();
    var player = Scene.obj("Player", position: new Vector3(3, 0, 0)).wake();
    player.tag = "Player";
    var playerCollider = player.add<BoxCollider2D>();
    foreach (var c in new[] { Scene.obj("Rock").wake().add<BoxCollider2D>(), playerCollider, playerCollider }) {
      EngineHost.collisionEnter2D(c, zoneCollider);
      EngineHost.collisionExit2D(c, zoneCollider);
      EngineHost.triggerEnter2D(c, zoneCollider);
    }
    // The rock fires nothing. The first player pass fires enter, exit and the trigger, with code
    // events before the unity event. The second pass fires enter again because onlyOnce is false,
    // while exit and the trigger fire once only.
    Assert.Equal(new[] { "enter", "exit", "trigger code", "trigger", "enter" }, fired);
    // The collision code event spawns its spark in the colliding object, the player at x = 3.
    Assert.True(playerCollider.bounds.Contains(clones("Spark").Single().position));
  }

  [Fact]
  public void soundEffectPlayerPlaysOnEnableAtItsPositionsVolume() {
    // Without playOnEnable this player makes no sound when woken.
    Scene.obj("Quiet").add<SoundEffectPlayer>(("soundInfo", sound("quiet", 0.2f))).gameObject.wake();
    var far = Scene.obj("Far", position: new Vector3(10, 0, 0)).add<SoundEffectPlayer>(("soundInfo", sound("far", 0.2f)), ("playOnEnable", true));
    SoundEffectPlayer.volumeFromPosition = p => 1 - p.x / 20;
    // The volume hook is static, so it is restored in the finally block. At x = 10 the hook gives
    // 1 - 10/20 = 0.5.
    try { far.gameObject.wake(); }
    finally { SoundEffectPlayer.volumeFromPosition = _ => 1f; }
    Assert.Equal(0.5f, playing().Single().volume, 3);
  }
}
