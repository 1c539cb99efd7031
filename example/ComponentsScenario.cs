/*
 * Runs a scripted tour of gameplay components on a simulated engine host and prints what each one
 * does, with a timestamp on every line. `run()` resets the host and creates the shared "Events"
 * object and a tagged main camera. It then calls the section methods in a fixed order. Each
 * section builds objects with `Scene.obj`, attaches components with name/value field pairs, fires
 * them through `onEvent` or simulated collisions, and advances time with `run(seconds)`. Most code
 * events and every `probe` live on the static `events` object, so `run()` must create it before
 * any section runs.
 */
using System;
using System.Linq;
using Assets.modules.camera_chase;
using Assets.modules.code_events.Events;
using Assets.modules.code_events.MoveTowards;
using Assets.modules.code_events.Triggers;
using Assets.modules.legacy_block_bar;
using Assets.modules.module_sounds;
using Assets.MiniScripts.Util;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.ObroVia.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AudioSettings = Assets.modules.module_sounds.AudioSettings;

// The gameplay components in a small scene: a player body, a trigger zone, a target and audio sources.
static class ComponentsScenario {
  /// <summary>
  /// Layer index shared by the player, the floor and every layer mask here: `1 &lt;&lt; 8` is 256,
  /// a mask that matches only this layer.
  /// </summary>
  const int PLAYER_LAYER = 8;
  /// <summary>
  /// Host object for most code events and probes. It is assigned in `run()`, and `probe`
  /// dereferences it, so a section called before `run()` would fail on null.
  /// </summary>
  static GameObject events;

  /// <summary>
  /// Prefixes each message with `Time.time`, padded to width 5 with two decimals: 1.5 s prints as
  /// `[ 1.50s]`.
  /// </summary>
  static void say(string msg) => Console.WriteLine($"[{Time.time,5:0.00}s] {msg}");
  static void section(string name) => Console.WriteLine($"\n== {name}");
  /// <summary>
  /// Converts seconds to 60 Hz frames, rounding up, so short waits still advance at least one
  /// frame: 0.02 s gives 1.2, which becomes 2 frames, and 0.25 s gives 15 frames.
  /// </summary>
  static void run(float seconds) => EngineHost.frames(Mathf.CeilToInt(seconds * 60), 1 / 60f);

  // A code event that reports when it runs.
  static CodeEvent probe(string label) =>
    events.add<CodeEventToUnityEvent>(("unityEvent", Scene.unityEvent(() => say(label))));

  /// <summary>
  /// Wraps one probe in an array, because many components take their code events as arrays.
  /// </summary>
  static CodeEvent[] probes(string label) => new CodeEvent[] { probe(label) };

  public static void run() {
    EngineHost.reset();
    events = Scene.obj("Events").wake();
    var cam = Scene.obj("Main Camera", position: new Vector3(0, 0, -10));
    // `Camera.main` finds cameras by this tag, and later sections use `Camera.main`, so the tag
    // must be set.
    cam.tag = "MainCamera";
    cam.add<Camera>();
    cam.wake();

    codeEvents();
    gameObjectEvents();
    triggers();
    cameraView();
    moveTowards();
    cameraChase(cam.transform);
    blockBar();
    sounds();
    misc();
  }

  /// <summary>
  /// Fires each plain code event once and prints the state it changed. Destruction checks advance a
  /// couple of frames first, because Unity destroys objects at the end of a frame.
  /// </summary>
  static void codeEvents() {
    section("Code events");
    var delayed = events.add<CodeEventDelayed>(("codeEvents", probes("CodeEventDelayed: ran 0.5s after firing")), ("delaySeconds", 0.5f));
    var randomDelayed = events.add<CodeEventRandomDelayed>(
      ("codeEvents", probes("CodeEventRandomDelayed: ran between 0.2s and 0.4s after firing")),
      ("delaySecondsFrom", 0.2f), ("delaySecondsTo", 0.4f)
    );
    say("firing the delayed events");
    delayed.onEvent();
    randomDelayed.onEvent();
    // 0.6 s is longer than the 0.5 s fixed delay and the 0.4 s upper bound of the random delay, so
    // both probes print before the section moves on.
    run(0.6f);

    var body = Scene.obj("Body").add<Rigidbody2D>();
    var body2 = Scene.obj("Body 2").add<Rigidbody2D>();
    events.add<CodeEventBodyType>(("body", body), ("type", RigidbodyType2D.Kinematic)).onEvent();
    say($"CodeEventBodyType: body type {body.bodyType}");
    events.add<CodeEventBodyTypeMultiple>(("bodies", new[] { body, body2 }), ("type", RigidbodyType2D.Static)).onEvent();
    say($"CodeEventBodyTypeMultiple: body types {body.bodyType} and {body2.bodyType}");

    var doomed = Scene.obj("Doomed").wake();
    events.add<CodeEventDestroyGO>(("objectToDestroy", doomed)).onEvent();
    // The frames let the deferred destroy finish. The check below relies on Unity's bool
    // conversion, which is false once an object is destroyed.
    run(0.02f);
    say($"CodeEventDestroyGO: the object is {(doomed ? "alive" : "destroyed")}");

    var child = Scene.obj("Child", events.transform);
    events.add<CodeEventSetLocalPosition>(("target", child.transform), ("localPosition", new Vector3(1, 2, 3))).onEvent();
    say($"CodeEventSetLocalPosition: local position {child.transform.localPosition}");
    var holder = Scene.obj("Holder").wake();
    // The component lives on `holder`, not on `child`. Destroying `holder` afterwards shows
    // whether `destroyTargetWhenThisGetsDestroyed` takes the detached child with it.
    var setNullParent = holder.add<CodeEventSetNullParent>(("target", child.transform), ("destroyTargetWhenThisGetsDestroyed", true));
    setNullParent.onEvent();
    say($"CodeEventSetNullParent: parent is {(child.transform.parent ? child.transform.parent.name : "none")}");
    UnityEngine.Object.Destroy(holder);
    run(0.02f);
    say($"CodeEventSetNullParent: its object was destroyed, so the target is {(child ? "alive" : "destroyed")}");

    var alive = Scene.obj("Alive").wake();
    var gone = Scene.obj("Gone").wake();
    UnityEngine.Object.Destroy(gone);
    // `gone` must be fully destroyed before the alive checks run, otherwise it would still count
    // as alive.
    run(0.02f);
    events.add<CodeEventIfObjectAlive>(("objectToCheck", alive), ("codeEvents", probes("CodeEventIfObjectAlive: the object lives, so the events ran"))).onEvent();
    events.add<CodeEventIfObjectAlive>(("objectToCheck", gone), ("codeEvents", probes("CodeEventIfObjectAlive: must not run for a destroyed object"))).onEvent();
    // No mode is set here, and the probe label expects it not to run, because one of the two
    // objects is destroyed.
    events.add<CodeEventIfObjectsAlive>(("objectsToCheck", new UnityEngine.Object[] { alive, gone }), ("codeEvents", probes("CodeEventIfObjectsAlive(All): must not run"))).onEvent();
    var any = events.add<CodeEventIfObjectsAlive>(("objectsToCheck", new UnityEngine.Object[] { alive, gone }), ("codeEvents", probes("CodeEventIfObjectsAlive(Any): one lives, so the events ran")));
    // `Mode` is a non-public nested enum, so reflection finds the type and `Enum.Parse` builds the
    // `Any` value before it is set by name. If the enum were renamed, `GetNestedType` would return
    // null and `Enum.Parse` would throw.
    any.set("mode", Enum.Parse(any.GetType().GetNestedType("Mode", System.Reflection.BindingFlags.NonPublic), "Any"));
    any.onEvent();

    var particles = Scene.obj("Particles").add<ParticleSystem>();
    events.add<CodeEventParticlesGravityModifier>(("target", particles), ("value", 0.25f)).onEvent();
    say($"CodeEventParticlesGravityModifier: gravity modifier {particles.main.gravityModifierMultiplier}");
    ((CodeEvent) events.add("Assets.modules.code_events.Events.ParticleSystemStartStop", ("ParticleSystem", particles), ("ShouldStart", true))).onEvent();
    say($"ParticleSystemStartStop: playing = {particles.isPlaying}");

    var runnable = events.add<UnityEventRunnable>(("codeEvents", probes("CodeEventRunRunnable: the runnable ran its events")));
    events.add<CodeEventRunRunnable>(("runnable", runnable)).onEvent();
    events.add<CodeEventToUnityEvent>(("unityEvent", Scene.unityEvent(() => say("CodeEventToUnityEvent: the UnityEvent was invoked")))).onEvent();

    // The `ReferenceEvent` gets ID "door" and is woken before any `DoReferenceEvent` fires. The
    // second call uses an ID that no `ReferenceEvent` has, so it should print nothing.
    Scene.obj("Reference").add<ReferenceEvent>(("ID", "door"), ("codeEvents", probes("DoReferenceEvent: the ReferenceEvent 'door' ran"))).gameObject.wake();
    events.add<DoReferenceEvent>(("ID", "door")).onEvent();
    events.add<DoReferenceEvent>(("ID", "nothing")).onEvent();

    var target = Scene.obj("Toggled").wake();
    var collider = target.add<BoxCollider2D>();
    var collider3D = target.add<BoxCollider>();
    var behaviour = target.add<AudioSource>();
    // Each toggle targets a different kind of component on the same object. The single line below
    // prints all four results, disabling the whole object last.
    events.add<EnableDisableBehaviour>(("Behaviour", behaviour), ("Enabled", false)).onEvent();
    events.add<EnableDisableCollider>(("Collider", collider3D), ("Enable", false)).onEvent();
    events.add<EnableDisableCollider2D>(("Collider", collider), ("Enable", false)).onEvent();
    events.add<EnableDisableGameObject>(("_gameObject", target), ("_enabled", false)).onEvent();
    say($"EnableDisable*: behaviour {behaviour.enabled}, collider {collider3D.enabled}, collider2D {collider.enabled}, object {target.activeSelf}");

    // Two instances: one holds an option with 50, the other an empty option. They are fired in
    // that order, to set the far clip plane and then restore it.
    var farClip = events.add<CodeEventCameraFarClipPlane>(("cameraFarClip", new UnityOptionFloat(Some.a(50f))));
    var restoreClip = events.add<CodeEventCameraFarClipPlane>(("cameraFarClip", new UnityOptionFloat()));
    farClip.onEvent();
    say($"CodeEventCameraFarClipPlane: far clip plane {Camera.main.farClipPlane}");
    restoreClip.onEvent();
    say($"CodeEventCameraFarClipPlane: restored to {Camera.main.farClipPlane}");

    // With `skipEvents` at 2, the first two of the three calls below are skipped and only the
    // third reaches the probe.
    var skip = (CodeEvent) events.add("Assets.modules.code_events.Events.CodeEventSkipXEvents", ("skipEvents", 2), ("codeEvents", probes("CodeEventSkipXEvents: ran on the third call")));
    for (var i = 0; i < 3; i++) skip.onEvent();

    events.add<EventBlock>(("events", new[] { probe("EventBlock: first event"), probe("EventBlock: second event") })).onEvent();
  }

  /// <summary>
  /// Covers the events that are looked up by full type name. Objects built here, such as `from` and
  /// `spot`, are reused by later steps in this method.
  /// </summary>
  static void gameObjectEvents() {
    section("Events from EventInOutOfCameraView.cs");
    // Local shorthand that prefixes the events namespace to a type name, adds the component by
    // that name and casts it to `CodeEvent`.
    CodeEvent add(string type, params (string, object)[] fields) =>
      (CodeEvent) events.add("Assets.modules.code_events.Events." + type, fields);

    var from = Scene.obj("From").add<Rigidbody2D>();
    var to = Scene.obj("To").add<Rigidbody2D>();
    // The two bodies start with different velocities, (1,0) and (0,2), so the print shows which
    // one was copied onto `to`.
    from.velocity = new Vector2(1, 0);
    to.velocity = new Vector2(0, 2);
    add("InheritVelocityFromOtherRigidbody2D", ("bodyToInheritFrom", from), ("bodyToInheritFor", to)).onEvent();
    say($"InheritVelocityFromOtherRigidbody2D: velocity {to.velocity}");

    add("LogMessage", ("Message", "LogMessage: hello from a code event")).onEvent();

    // The subscription is disposed right after the single firing, so later offset events elsewhere
    // print nothing.
    var offsets = MoveCameraOffsetOverTime.onEvent_.subscribe(e => say($"MoveCameraOffsetOverTime: game code got offset {e.offset} over {e.duration}s"));
    add("MoveCameraOffsetOverTime", ("_offset", new Vector3(0, 3, 0)), ("_duration", 2f)).onEvent();
    offsets.Dispose();

    var destroyed = Scene.obj("With OnDestroyEvent");
    // The component is added before `wake`, so it is in place when the object wakes and when it is
    // destroyed two lines later.
    destroyed.add("Assets.modules.code_events.Events.OnDestroyEvent", ("codeEvents", probes("OnDestroyEvent: its object was destroyed")));
    destroyed.wake();
    UnityEngine.Object.Destroy(destroyed);
    run(0.02f);

    var pushed = Scene.obj("Pushed").wake().add<Rigidbody2D>();
    ((CodeEvent) pushed.gameObject.add("Assets.modules.code_events.Events.RandomForce", ("from", new Vector2(1, 1)), ("to", new Vector2(2, 2)))).onEvent();
    // `from` and `to` are equal here, so the random force is always (0,5) and the printed velocity
    // of `from` can be predicted.
    add("RandomForceMultiple", ("forceToApply", new[] { from }), ("from", new Vector2(0, 5)), ("to", new Vector2(0, 5))).onEvent();
    say($"RandomForce / Multiple: velocities {pushed.velocity} and {from.velocity}");

    var prefab = Scene.obj("Coin").wake();
    var spawner = Scene.obj("Spawner", position: new Vector3(5, 0, 0)).wake();
    // Counts live clones of the coin prefab by the "(Clone)" suffix Unity adds on instantiation.
    // The count grows with each spawn step below rather than restarting.
    int coins() => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "Coin(Clone)");
    ((CodeEvent) spawner.add("Assets.modules.code_events.Events.RandomSpawn", ("toSpawn", new[] { prefab }), ("counToSpawnFrom", 2), ("counToSpawnTo", 3))).onEvent();
    // With a range of 2 to 3, this first spawn leaves 2 or 3 coins.
    say($"RandomSpawn: {coins()} coins");
    var spot = Scene.obj("Spot", position: new Vector3(0, 7, 0)).wake();
    // Builds an instance of a nested serializable type found by assembly-qualified name. The same
    // instance is listed twice in `spawnTimes`.
    var spawnInfo = Scene.make(Type.GetType("Assets.modules.code_events.Events.RandomSpawnOnlyOnce, ObroVia"), "SpawnInfo", ("position", spot.transform));
    ((CodeEvent) spawner.add("Assets.modules.code_events.Events.RandomSpawnOnlyOnce", ("objectPool", new[] { prefab }), ("spawnTimes", new[] { spawnInfo, spawnInfo }))).onEvent();
    say($"RandomSpawnOnlyOnce: {coins()} coins");
    var specific = Scene.make(Type.GetType("Assets.modules.code_events.Events.RandomSpawnSpecific, ObroVia"), "SpecifiedObject",
      ("toSpawn", new[] { prefab }), ("counToSpawnFrom", 1), ("counToSpawnTo", 2));
    ((CodeEvent) spawner.add("Assets.modules.code_events.Events.RandomSpawnSpecific", ("objects", new[] { specific }))).onEvent();
    say($"RandomSpawnSpecific: {coins()} coins");
    // The area option (1,1,0) bounds how far from the spawner the coin may appear, which the next
    // print checks against the spawner at (5,0,0).
    spawner.add<Spawn>(("toSpawn", prefab), ("inArea", new UnityOptionVector3(Some.a(new Vector3(1, 1, 0))))).onEvent();
    var spawned = UnityEngine.Object.FindObjectsOfType<Transform>().Last(t => t.name == "Coin(Clone)");
    say($"Spawn: {coins()} coins, the last at {spawned.position} (within 1 of the spawner at {spawner.transform.position})");

    var ball = Scene.obj("Ball").wake().add<Rigidbody2D>();
    // `forceFrom` and `forceTo` are both 3, so the impulse magnitude is fixed and only its
    // direction, if any, can vary.
    add("SpawnBodyWithForce", ("go", ball), ("position", spot.transform), ("forceMode", ForceMode2D.Impulse), ("forceFrom", 3f), ("forceTo", 3f)).onEvent();
    var shot = UnityEngine.Object.FindObjectsOfType<Rigidbody2D>().Last(b => b.name == "Ball(Clone)");
    say($"SpawnBodyWithForce: a ball at {shot.transform.position} moving at {shot.velocity}");

    var select = events.add<SelectRandom>(("events", new[] { probe("SelectRandom: picked the first"), probe("SelectRandom: picked the second") }));
    for (var i = 0; i < 3; i++) select.onEvent();

    // 1.1 s pass before the first call, longer than the 1 s cooldown, so the first call invokes.
    // The second call comes with no time in between and falls inside the cooldown.
    var cooldown = events.add<UnityEventWithCooldown>(("cooldownSeconds", 1f), ("evt", Scene.unityEvent(() => say("UnityEventWithCooldown: invoked"))));
    run(1.1f);
    cooldown.onEvent();
    cooldown.onEvent();
    say("UnityEventWithCooldown: the second call inside the cooldown was ignored");

    // The host counts vibration requests, so the print shows whether the event reached the device
    // call.
    add("VibrateDeviceEvent").onEvent();
    say($"VibrateDeviceEvent: the device vibrated {EngineHost.vibrations} time(s)");
  }

  /// <summary>
  /// The player is on layer 8 and tagged "Player"; the rock is neither, so every zone listener
  /// should ignore the rock. Collisions and triggers are raised directly through the host, not by
  /// physics.
  /// </summary>
  static void triggers() {
    section("Triggers");
    var player = Scene.obj("Player");
    // Layer and tag are set before `wake` so listeners see them from the first contact.
    player.layer = PLAYER_LAYER;
    player.tag = "Player";
    var playerBody = player.add<Rigidbody2D>();
    var playerCollider = player.add<BoxCollider2D>();
    player.wake();
    var rock = Scene.obj("Rock");
    var rockCollider = rock.add<BoxCollider2D>();
    rock.wake();

    Scene.obj("On start").add<UnityEventOnStart>(("codeEvent", probes("UnityEventOnStart: ran on the first frame"))).gameObject.wake();
    Scene.obj("Delayed").add<UnityEventDelayed>(("delaySeconds", 0.3f), ("codeEvents", probes("UnityEventDelayed: ran 0.3s after enabling"))).gameObject.wake();
    // 0.4 s (24 frames) covers both the first frame for the on-start event and the 0.3 s delay.
    run(0.4f);

    var repeated = Scene.obj("Repeatedly").add<UnityEventRepeatedly>(
      ("intervals", new[] { 0.2f, 0.3f }), ("codeEvent", probes("UnityEventRepeatedly: tick")), ("unityEvent", Scene.unityEvent(() => {}))
    );
    repeated.gameObject.wake();
    say("UnityEventRepeatedly: start() with intervals 0.2s, 0.3s");
    repeated.start();
    run(1.05f);
    repeated.stop();
    say("UnityEventRepeatedly: stop()");
    // The 0.6 s after `stop()` should produce no further ticks.
    run(0.6f);

    var zone = Scene.obj("Zone");
    var zoneCollider = zone.add<BoxCollider2D>();
    // Mask 256 matches only layer 8, the player's layer.
    zone.add<UnityEventOnCollisionLayer>(("layerMask", (LayerMask) (1 << PLAYER_LAYER)), ("codeEvent", probes("UnityEventOnCollisionLayer: the player hit it (only once)")));
    // The counter of 2 means this fires on the player's second hit, and the zone is hit twice
    // below.
    zone.add<UnityEventOnCollisionLayerWithCounter>(("layerMask", (LayerMask) (1 << PLAYER_LAYER)), ("counter", 2), ("codeEvents", probes("UnityEventOnCollisionLayerWithCounter: fired on the 2nd hit")));
    // `onlyOnce` is false, so this should print for both player hits, unlike the layer listener
    // above.
    zone.add<UnityEventOnTagCollisionEnter>(("tag", "Player"), ("onlyOnce", false), ("codeEvents", probes("UnityEventOnTagCollisionEnter: Player")));
    zone.add<UnityEventOnTagCollisionExit>(("tag", "Player"), ("codeEvents", probes("UnityEventOnTagCollisionExit: Player left")));
    // The second code-event list holds a game-object spawn that places a spark in the colliding
    // object. `as` yields null if the added component is not a `CodeEventGameObject`.
    zone.add<UnityEventOnTagTriggerEnter>(("tag", "Player"), ("codeEvents", probes("UnityEventOnTagTriggerEnter: Player")),
      ("codeEventsGO", new CodeEventGameObject[] { events.add("Assets.modules.code_events.EventsGameObject.Spawn",
        ("toSpawn", Scene.obj("Spark").wake()), ("inCollidingObject", true)) as CodeEventGameObject }));
    zone.add<UnityEventOnTagTriggerExit>(("tag", "Player"), ("codeEvents", probes("UnityEventOnTagTriggerExit: Player")));
    zone.add<UnityEventOnTriggerTag>(("tag", "Player"), ("unityEvent", Scene.unityEvent(() => say("UnityEventOnTriggerTag: Player"))));
    zone.add<UnityEventOnTriggerEnterLayer>(("layerMask", (LayerMask) (1 << PLAYER_LAYER)), ("codeEvents", probes("UnityEventOnTriggerEnterLayer: player layer")));
    zone.add<UnityEventOnTriggerExitLayer>(("layerMask", (LayerMask) (1 << PLAYER_LAYER)), ("codeEvents", probes("UnityEventOnTriggerExitLayer: player layer")));
    // The zone is woken only after every listener is attached.
    zone.wake();

    say("the rock hits the zone");
    EngineHost.collisionEnter2D(rockCollider, zoneCollider);
    EngineHost.collisionExit2D(rockCollider, zoneCollider);
    say("the player hits the zone twice");
    EngineHost.collisionEnter2D(playerCollider, zoneCollider);
    EngineHost.collisionExit2D(playerCollider, zoneCollider);
    EngineHost.collisionEnter2D(playerCollider, zoneCollider);
    EngineHost.collisionExit2D(playerCollider, zoneCollider);
    say("the player walks through the trigger");
    // The player is moved to x=3 before the trigger, so the spark's position shows it was placed
    // at the colliding player rather than at the zone.
    player.transform.position = new Vector3(3, 0, 0);
    EngineHost.triggerEnter2D(playerCollider, zoneCollider);
    EngineHost.triggerExit2D(playerCollider, zoneCollider);
    // `First` throws if no spark was spawned.
    var spark = UnityEngine.Object.FindObjectsOfType<Transform>().First(t => t.name == "Spark(Clone)");
    say($"EventsGameObject.Spawn: a spark at {spark.position}, in the player's collider");

    var floor = Scene.obj("Floor");
    var floorCollider = floor.add<BoxCollider2D>();
    // The floor is on the player layer only so that it matches the sensor's mask.
    floor.layer = PLAYER_LAYER;
    floor.wake();
    var sensor = Scene.obj("Sensor");
    sensor.add<Rigidbody2D>();
    var sensorCollider = sensor.add<BoxCollider2D>();
    sensor.add<UnityEventWhileColliding>(
      ("layerMask", (LayerMask) (1 << PLAYER_LAYER)), ("durationInFrames", 3),
      ("startCollidingCodeEvents", probes("UnityEventWhileColliding: started")),
      ("endCollidingCodeEvents", probes("UnityEventWhileColliding: ended, 3 fixed frames after contact was lost"))
    );
    var whiles = 0;
    // The while-colliding event is set after `add` to a closure that counts frames in `whiles`.
    sensor.GetComponent<UnityEventWhileColliding>().set("whileCollidingUnityEvent", Scene.unityEvent(() => whiles++));
    sensor.wake();
    EngineHost.collisionEnter2D(sensorCollider, floorCollider);
    // Contact is held for 0.1 s (6 frames). The 0.2 s after the exit (12 frames) is more than the
    // 3-frame grace period, so the end events fire before the count is printed.
    run(0.1f);
    EngineHost.collisionExit2D(sensorCollider, floorCollider);
    run(0.2f);
    say($"UnityEventWhileColliding: while-events on {whiles} fixed frames");
  }

  static void cameraView() {
    section("In or out of camera view");
    var sprite = Scene.obj("Sprite");
    sprite.add<SpriteRenderer>();
    sprite.add<EventInOutOfCameraView>(
      ("outOfCameraView", probes("EventInOutOfCameraView: left the camera's view")),
      ("inCameraView", probes("EventInOutOfCameraView: came into the camera's view"))
    );
    sprite.wake();
    // Each step gives the component frames to notice the change. The first run sees the sprite at
    // the origin, in front of the camera at z=-10.
    run(0.1f);
    say("the sprite moves far away");
    sprite.transform.position = new Vector3(100, 0, 0);
    run(0.1f);
    say("the sprite comes back");
    sprite.transform.position = Vector3.zero;
    run(0.1f);
    // The sprite is removed so it cannot trigger view events in later sections.
    UnityEngine.Object.Destroy(sprite);
  }

  static void moveTowards() {
    section("MoveTowards");
    var target = Scene.obj("Target", position: new Vector3(10, 0, 0)).wake();
    var accelerated = Scene.obj("Accelerated");
    // This mover starts at the origin and the target is 10 units away on x.
    accelerated.add<MoveTowardsAccelerated>(("_target", target.transform), ("initialSpeed", 2f), ("acceleration", 4f),
      ("onFinish", probes("MoveTowardsAccelerated: reached the target, onFinish")));
    var timed = Scene.obj("Timed", position: new Vector3(0, 5, 0));
    // The timed mover starts at (0,5,0) and has 1.5 s to arrive. The first 1 s run stops it
    // midway, and the second 1 s run passes the deadline so `onFinish` fires.
    timed.add<MoveTowardsTimed>(("_target", target.transform), ("time", 1.5f), ("offset", 0.05f),
      ("onFinish", probes("MoveTowardsTimed: reached the target, onFinish")));
    accelerated.wake();
    timed.wake();
    run(1f);
    say($"after 1s: accelerated at {accelerated.transform.position}, timed at {timed.transform.position}");
    run(1f);
  }

  /// <summary>
  /// The controller is driven by hand: the two subscriptions forward chase and reset events to it,
  /// and `follow` applies its output to the camera each frame.
  /// </summary>
  static void cameraChase(Transform cam) {
    section("Camera chase");
    var controller = new CameraChaseController();
    // The camera position is captured before any chase and passed every frame as the player-camera
    // position.
    var playerCamPos = cam.position;
    CameraChaseEvent.onEvent_.subscribe(e =>
      controller.chase(new Either<Transform, Vector3>(e.transformToChase), e.duration, e.zoom));
    // The reset starts from wherever the camera is when the reset event arrives.
    CameraResetChaseEvent.onEvent_.subscribe(e => controller.resetChase(e.duration, cam.position));
    var boss = Scene.obj("Boss", position: new Vector3(20, 5, 0)).wake();
    var chase = events.add<CameraChaseEvent>(("_transformToChase", boss.transform), ("_duration", 0.3f), ("_zoom", -40f));
    var reset = events.add<CameraResetChaseEvent>(("_duration", 0.5f));
    // Steps single 1/60 s frames; `follow(2f)` gives 120 frames. The camera is only moved while
    // the controller's state is not `None`, so an idle controller leaves it in place.
    void follow(float seconds) {
      for (var i = 0; i < seconds * 60; i++) {
        EngineHost.frame(1 / 60f);
        if (controller.state != CameraChaseController.ChaseState.None)
          cam.position = controller.getCameraPos(cam.position, playerCamPos, Time.deltaTime);
      }
      say($"camera at {cam.position}, state {controller.state}");
    }
    chase.onEvent();
    follow(2f);
    reset.onEvent();
    follow(0.6f);
  }

  /// <summary>
  /// Builds one block, a fill image plus a half-transparent background under a child, and hands it
  /// to the bar as its first block. The bar is then resized and clicked.
  /// </summary>
  static void blockBar() {
    section("Block bar");
    var bar = Scene.obj("Bar");
    var first = Scene.obj("Block", bar.transform);
    var image = Scene.obj("Fill", first.transform).add<Image>(("color", Color.green));
    var background = Scene.obj("Background", first.transform).add<Image>(("color", new Color(0, 0, 0, 0.5f)));
    first.add<BlockBarElement>(("bar", image), ("background", background));
    bar.add<BlockBar>(("_firstBlock", first.GetComponent<BlockBarElement>()));
    bar.wake();
    var blocks = bar.GetComponent<BlockBar>();
    blocks.click.subscribe(n => say($"BlockBar: block {n} was clicked"));
    // A frame passes after `wake` before the counts are changed.
    run(0.02f);
    blocks.maxActions = 5;
    blocks.activeActions = 2.5f;
    // Reads the fill amount of every element in child order, so the print shows how the 2.5 active
    // actions are split across blocks.
    string fills() => string.Join(", ", bar.GetComponentsInChildren<BlockBarElement>().Select(e => e.bar.fillAmount));
    say($"maxActions 5, activeActions 2.5: fills {fills()}");
    blocks.maxActions = 3;
    run(0.02f);
    say($"maxActions 3: fills {fills()}");
    // Index 2 requires at least three elements, which holds after `maxActions` becomes 3.
    var third = bar.GetComponentsInChildren<BlockBarElement>()[2].gameObject;
    // `ExecuteEvents.Execute` calls the object's pointer-click handlers directly, so no raycast or
    // input module is involved.
    ExecuteEvents.Execute(third, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    ExecuteEvents.Execute(first, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
  }

  /// <summary>
  /// Builds a sound asset holding one silent mono clip at 44100 Hz: 0.3 s gives 13230 samples.
  /// Simultaneous plays default to 4.
  /// </summary>
  static SoundInfo sound(string name, float seconds, int max = 4) {
    var info = ScriptableObject.CreateInstance<SoundInfo>();
    info.name = name;
    info.set("clips", new[] { AudioClip.Create(name, (int) (44100 * seconds), 1, 44100, false) });
    info.maxSimultaneousSounds = max;
    return info;
  }

  static string playing() => string.Join(", ", UnityEngine.Object.FindObjectsOfType<AudioSource>()
    .Where(a => a.isPlaying).Select(a => $"{a.clip.name}@{a.volume:0.00}"));

  static void sounds() {
    section("Sounds");
    var beep = sound("beep", 0.3f, max: 2);
    // Four immediate plays with a limit of 2. The resulting `isPlaying` flags show which plays
    // were accepted.
    var played = Enumerable.Range(0, 4).Select(_ => beep.play().isPlaying).ToArray();
    say($"SoundInfo.play x4 with maxSimultaneousSounds 2: playing {string.Join(", ", played)}");
    run(0.25f);
    say($"after delayBetweenSounds a new one may play: {beep.play().isPlaying}");
    // 1 s is longer than the 0.3 s beep, so those sources stop before the next step.
    run(1f);

    Scene.obj("Effect").add<SoundEffectPlayer>(("soundInfo", sound("jump", 0.2f)), ("playOnEnable", true)).gameObject.wake();
    say($"SoundEffectPlayer on enable: playing {playing()}");
    run(1f);

    // Two 0.5 s clips are queued. The checks at 0.6 s and 1.2 s show the second clip after the
    // first ends, and then nothing playing.
    var sequence = new SoundSequence();
    sequence.play(sound("one", 0.5f));
    sequence.play(sound("two", 0.5f));
    say($"SoundSequence: playing {playing()}");
    run(0.6f);
    say($"SoundSequence: playing {playing()}");
    run(0.6f);
    say($"SoundSequence: playing [{playing()}]");

    var engine = ScriptableObject.CreateInstance<ContinuousSoundInfo>();
    engine.set("loop", AudioClip.Create("engine", 44100, 1, 44100, false));
    // A linear curve that falls from 1 at 0 to 0 at 1. The car is printed at distance 0 and then
    // 10, with a maximum distance of 20.
    engine.set("curve", AnimationCurve.Linear(0, 1, 1, 0));
    engine.set("maxDistance", 20f);
    var car = Scene.obj("Car").wake();
    var player = Scene.obj("Engine player").add<ContinuousSoundPlayer>();
    player.gameObject.wake();
    // `init` supplies the sound before `playWithTarget` attaches it to the car.
    player.init(engine);
    player.playWithTarget(car);
    run(0.05f);
    say($"ContinuousSoundPlayer, the car at the camera: playing {playing()}");
    car.transform.position = new Vector3(10, 0, 0);
    run(0.05f);
    say($"the car 10 away (max distance 20): playing {playing()}");
    player.fadeOut();
    run(1f);
    say($"after fadeOut: playing [{playing()}], helper object {(UnityEngine.Object.FindObjectsOfType<ContinuousSoundHelper>().Any() ? "left" : "destroyed")}");

    var chain = ScriptableObject.CreateInstance<ChainBackgroundAudio>();
    // The intro is 1 s (44100 samples) and the verse 0.5 s (22050 samples).
    chain.chain = new[] { AudioClip.Create("intro", 44100, 1, 44100, false), AudioClip.Create("verse", 22050, 1, 44100, false) };
    var music = Scene.obj("Music").wake().AddComponent<ChainBackgroundPlayer>();
    music.init(chain);
    run(0.25f);
    // Samples after 0.25 s and then every 0.5 s, listing only sources whose playback time is above
    // zero.
    for (var i = 0; i < 5; i++) {
      if (i > 0) run(0.5f);
      say($"ChainBackgroundPlayer: {string.Join(", ", music.GetComponents<AudioSource>().Where(a => a.time > 0).Select(a => $"{a.clip.name} at {a.time:0.00}s"))}");
    }
    UnityEngine.Object.Destroy(music.gameObject);

    // Sounds are switched off only for the single `playing2` call and then switched back on.
    AudioSettings.soundsEnabled.value = false;
    say($"AudioSettings.soundsEnabled off: a new sound plays at volume {playing2(beep)}");
    AudioSettings.soundsEnabled.value = true;
    run(1f);
    AudioSettings.musicEnabled.value = false;
    // The curve is flat at 1 and the type is Music, so the sampled volumes depend only on the
    // `musicEnabled` setting.
    var song = ScriptableObject.CreateInstance<ContinuousSoundInfo>();
    song.set("loop", AudioClip.Create("song", 44100, 1, 44100, false));
    song.set("curve", AnimationCurve.Linear(0, 1, 1, 1));
    song.set("_type", Assets.modules.module_sounds.AudioType.Music);
    ContinuousSoundHelper.playWithVolume(car, song, 1);
    run(0.05f);
    say($"AudioSettings.musicEnabled off: music plays at {playing()}");
    AudioSettings.musicEnabled.value = true;
    run(0.05f);
    say($"AudioSettings.musicEnabled on: music plays at {playing()}");
  }

  /// <summary>
  /// Plays the sound and reads the volume of the last `AudioSource` the object search returns.
  /// </summary>
  static string playing2(SoundInfo s) {
    s.play();
    return UnityEngine.Object.FindObjectsOfType<AudioSource>().Last().volume.ToString("0.00");
  }

  static void misc() {
    section("RotateAnimation and CodeEventBase.Reset");
    // 90 degrees on z, run for 1 s, then `reset()`, shows both the turned angle and the restored
    // one.
    var spinner = Scene.obj("Spinner").add<RotateAnimation>();
    spinner.rotation = new Vector3(0, 0, 90);
    spinner.gameObject.wake();
    run(1f);
    say($"RotateAnimation: after 1s at {spinner.transform.eulerAngles}");
    spinner.reset();
    say($"RotateAnimation: reset() to {spinner.transform.eulerAngles}");

    var crate = Scene.obj("Crate").wake();
    var crateBody = crate.add<Rigidbody2D>();
    // The body field is left unset on purpose. `SendMessage` calls the component's `Reset` method
    // by name, and that method fills the field from the object's own `Rigidbody2D` before the
    // event fires.
    var bodyType = crate.add<CodeEventBodyType>(("type", RigidbodyType2D.Static));
    crate.SendMessage("Reset");
    bodyType.onEvent();
    say($"CodeEventBase.Reset: the body field was filled from its object, whose body type is now {crateBody.bodyType}");
  }
}
