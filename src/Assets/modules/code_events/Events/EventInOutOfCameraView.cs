/*
 * Collects small CodeEvent components that scenes wire together, each acting when fired. They
 * spawn prefabs, apply random forces, log, vibrate, toggle particles, gate a UnityEvent with a
 * cooldown, or re-broadcast themselves on a static subject for game code. EventInOutOfCameraView
 * is the MonoBehaviour driver here: it watches its renderers through render callbacks and fires
 * one event list when the object leaves a camera's view and another when it enters. OnDestroyEvent
 * fires its list from Unity's destroy callback instead, and CameraOffsetData is a plain value
 * pairing an offset with a duration.
 */
using System.Collections.Generic;
using System.Linq;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Forwarders;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.unity_serialization;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using Smooth.Pools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Assets.modules.code_events.Events {
  /// <summary>
  /// Seen-state moves through three stages: render callbacks set seenThisFrame, and each Update
  /// shifts the stages down and compares the two older ones, so enter and exit events fire two
  /// Updates after the frame whose rendering changed.
  /// </summary>
  public class EventInOutOfCameraView : MonoBehaviour, IMB_Start, IMB_Update, IMB_OnDestroy {
    [SerializeField, NotNull, CreateDerived, FormerlySerializedAs("onOutOfCamera")]
    CodeEvent[] outOfCameraView = CodeEvent.empty;
    [SerializeField, NotNull, CreateDerived] CodeEvent[] inCameraView = CodeEvent.empty;
    readonly IDisposableTracker tracker = new DisposableTracker();

    [
      SerializeField, 
      Help(HelpType.Info, "Optional. If not set uses main camera.")
    ] new Camera camera;

    [Inspect, Group("Debug"), ReadOnly] bool seenInSecondToLastFrame;
    [Inspect, Group("Debug"), ReadOnly] bool seenLastFrame;
    [Inspect, Group("Debug"), ReadOnly] bool seenThisFrame;

    public void Start() {
      // Renderers are gathered once, inactive ones included, into a pooled list that is returned
      // at the end of the using block; each gets an OnWillRenderObjectForwarder whose subscription
      // is held by tracker and ended in OnDestroy.
      using (var renderersD = ListPool<Renderer>.Instance.BorrowDisposable()) {
        GetComponentsInChildren(true, renderersD.value);
        foreach (var renderer in renderersD.value) {
          var forwarder = renderer.gameObject.EnsureComponent<OnWillRenderObjectForwarder>();
          forwarder.onEvent.subscribe(tracker, onWillRenderObject);
        }
        // With nothing to watch, the component logs and removes itself, so it can never fire
        // events.
        if (renderersD.value.isEmpty()) {
          Log.d.error($"Can't find any renderers on {this} for {nameof(EventInOutOfCameraView)}!");
          Destroy(this);
        }
      }
    }

    public void OnDestroy() => tracker.Dispose();

    public void Update() {
      // The camera is resolved each Update until set, so a serialized camera is kept and
      // Camera.main is used otherwise; render callbacks before the first Update compare against
      // whatever the field holds then.
      if (!camera) camera = Camera.main;
      // exited
      if (seenInSecondToLastFrame && !seenLastFrame) outOfCameraView.invoke();
      // entered
      else if (!seenInSecondToLastFrame && seenLastFrame) inCameraView.invoke();
      // shift previous frames
      seenInSecondToLastFrame = seenLastFrame;
      // Example: a render in frame N sets seenThisFrame; Update N+1 moves it to seenLastFrame;
      // Update N+2 sees second-to-last false and last true and fires inCameraView. Clearing
      // seenThisFrame next makes a frame with no matching render count as unseen.
      seenLastFrame = seenThisFrame;
      seenThisFrame = false;
    }

    /// <summary>
    /// Runs for every camera that renders any watched renderer; only the target camera counts, and
    /// several renderers in one frame just set the same flag.
    /// </summary>
    void onWillRenderObject(Camera camera) {
      if (camera != this.camera) return;
      seenThisFrame = true;
    }
  }

  [AddComponentMenu("")]
  class InheritVelocityFromOtherRigidbody2D : CodeEvent {
    [SerializeField, NotNull] Rigidbody2D bodyToInheritFrom;
    [SerializeField, NotNull] Rigidbody2D bodyToInheritFor;

    /// <summary>
    /// Adds the source velocity to the target's current velocity rather than replacing it, so
    /// repeated firing stacks.
    /// </summary>
    public override void onEvent() {
      bodyToInheritFor.velocity += bodyToInheritFrom.velocity;
    }
  }
  
  [AddComponentMenu("")]
  public class LogMessage : CodeEvent {
    public Log.Level Level = Log.Level.DEBUG;
    public string Message = "";

    public override void onEvent() {
      // Checking willLog first skips building the entry when the level is filtered out.
      if (Log.@default.willLog(this.Level))
        Log.@default.log(this.Level, LogEntry.simple(this.Message, context: this));
    }
  }

  /// <summary>
  /// Only pushes itself to a static subject shared by all instances; the offset is applied by
  /// whatever subscribes to onEvent_.
  /// </summary>
  [AddComponentMenu(""), Help(HelpType.Info, "This is not a standalone code event, game code needs to support it.")]
  public class MoveCameraOffsetOverTime : CodeEvent {
    [SerializeField, FormerlySerializedAs("offset")]
    private Vector3 _offset;

    [SerializeField, FormerlySerializedAs("duration")]
    private float _duration = 1f;

    [PublicAPI]
    public static IObservable<MoveCameraOffsetOverTime> onEvent_ {
      get { return eventSubject; }
    }

    public override void onEvent() {
      eventSubject.push(this);
    }

    public Vector3 offset {
      get { return _offset; }
    }

    public float duration {
      get { return _duration; }
    }

    static readonly Subject<MoveCameraOffsetOverTime> eventSubject = new Subject<MoveCameraOffsetOverTime>();
  }

  /// <summary>
  /// Value type compared by exact equality of offset and duration, which also backs == and !=.
  /// </summary>
  public struct CameraOffsetData : System.IEquatable<CameraOffsetData> {
    public readonly Vector3 offset;
    public readonly float duration;

    public CameraOffsetData(Vector3 offset, float duration) {
      this.offset = offset;
      this.duration = duration;
    }

    public override string ToString() {
      return "CameraOffsetData(" +
             "offset: " + offset +
             ", duration: " + duration + ")";
    }

    public override int GetHashCode() {
      unchecked {
        // Starting from 0, the first step reduces to the offset's hash; the duration hash is then
        // mixed in after multiplying by 397, with overflow allowed by unchecked.
        int hashCode = 0;
        hashCode = (hashCode * 397) ^ offset.GetHashCode();
        hashCode = (hashCode * 397) ^ duration.GetHashCode();
        return hashCode;
      }
    }

    public bool Equals(CameraOffsetData other) {
      return offset.Equals(other.offset) && duration.Equals(other.duration);
    }

    public override bool Equals(object obj) {
      // Boxed values match only when obj is a CameraOffsetData; null and other types give false.
      if (ReferenceEquals(null, obj)) return false;
      return obj is CameraOffsetData && Equals((CameraOffsetData) obj);
    }

    public static bool operator ==(CameraOffsetData left, CameraOffsetData right) {
      return left.Equals(right);
    }

    public static bool operator !=(CameraOffsetData left, CameraOffsetData right) {
      return !left.Equals(right);
    }
  }

  [AddComponentMenu("")]
  class OnDestroyEvent : CodeEvent, IMB_OnDestroy {
    [SerializeField, NotNull, CreateDerived] CodeEvent[] codeEvents = empty;

    /// <summary>
    /// Fires its list when Unity destroys this component or its object; the null-conditional
    /// tolerates an unset array.
    /// </summary>
    public void OnDestroy() => codeEvents?.invoke();

    /// <summary>
    /// Firing this as an event does nothing; destruction is its only trigger.
    /// </summary>
    public override void onEvent() { }
  }

  [AddComponentMenu("")]
  public class ParticleSystemStartStop : CodeEvent {
    public ParticleSystem ParticleSystem = null;
    public bool ShouldStart = false;
    
    public override void onEvent() {
      if (ShouldStart) ParticleSystem.Play();
      else ParticleSystem.Stop();
    }
  }

  [AddComponentMenu("")]
  class RandomForce : RandomForceBase {
    [SerializeField,
    Help(HelpType.Info, "If not set, will use this game object Rigidbody2D to apply force.")]
    Rigidbody2D forceToApply;

    /// <summary>
    /// Prefers the assigned body, falls back to this object's Rigidbody2D, and otherwise only logs
    /// the object's hierarchy path.
    /// </summary>
    protected override void applyFore() {
      if (forceToApply)
        forceToApply.AddForce(randomForceToBody());
      else {
        var rb = GetComponent<Rigidbody2D>();
        if (rb)
          rb.AddForce(randomForceToBody());
        else
          Debug.LogError("No RigidBody2D found on object: \n" +
              getRecursiveNameOfGameObject(gameObject) + ".");
      }
    }

    /// <summary>
    /// Builds the path child-first, e.g. "Bullet &lt;- Gun &lt;- Player" for Bullet under Gun under
    /// root Player.
    /// </summary>
    string getRecursiveNameOfGameObject(GameObject go) {
      return go.name +
          (go.transform.parent
              ? " <- " + getRecursiveNameOfGameObject(go.transform.parent.gameObject)
              : "");
    }
  }

  [AddComponentMenu("")]
  abstract class RandomForceBase : CodeEvent {
    [SerializeField] Vector2 from;
    [SerializeField] Vector2 to;

    protected abstract void applyFore();

    public override void onEvent() {
      applyFore();
    }

    /// <summary>
    /// Each axis is drawn from its own from/to pair, e.g. from (0,5) to (2,10) gives x in [0,2] and
    /// y in [5,10].
    /// </summary>
    protected Vector2 randomForceToBody() {
      return new Vector2(
          Random.Range(from.x, to.x), Random.Range(from.y, to.y)
      );
    }
  }

  class RandomForceMultiple : RandomForceBase {
    [SerializeField, NotNull] Rigidbody2D[] forceToApply;

    protected override void applyFore() {
      // Each body gets its own draw, so bodies in one firing receive different forces.
      foreach (var forceApply in forceToApply) {
        forceApply.AddForce(randomForceToBody());
      }
    }
  }

  
  [AddComponentMenu("")]
  class RandomSpawn : CodeEvent {
    [SerializeField, NotNull, NonEmpty]
    GameObject[] 
      toSpawn;

    [SerializeField] int
      counToSpawnFrom = 1,
      counToSpawnTo = 1;

    [SerializeField] bool 
      scaleSpawnedObject,
      inObject;

    [SerializeField,
    Inspect("scaleObject")]
    float scaleTo = 1;

    [SerializeField,
    Help(HelpType.Info, "If position is not set it will spawn on object pivot.")]
    Transform position;

    public override void onEvent() {
      foreach (var go in toSpawn.random()) {
        // Unity's integer Random.Range excludes its max, so +1 makes counToSpawnTo inclusive: 1
        // and 3 yield 1, 2 or 3 copies.
        var roll = UnityEngine.Random.Range(counToSpawnFrom, counToSpawnTo + 1);
        for (int i = 0; i < roll; i++) {
          var pos = position
              ? position.position
              : gameObject.transform.position;

          GameObject spawnedObject =
              Instantiate(go, pos, Quaternion.identity);
          // Assigning parent keeps the spawned object's world position.
          if (inObject)
            spawnedObject.transform.parent = gameObject.transform;

          if (scaleSpawnedObject)
            spawnedObject.transform.localScale = new Vector3(scaleTo, scaleTo, scaleTo);
        }
      }
    }

    /// <summary>
    /// Named by the Inspect attribute on scaleTo; returns the scaling toggle.
    /// </summary>
    bool scaleObject() {
      return scaleSpawnedObject;
    }
  }

  [AddComponentMenu("")]
  class RandomSpawnOnlyOnce : CodeEvent {
    /// <summary>
    /// Persists across firings, so draws continue where the previous event left off.
    /// </summary>
    IEnumerator<GameObject> randomized;

    [SerializeField, NotNull, NonEmpty]
    GameObject[] objectPool;

    [SerializeField, NotNull]
    SpawnInfo[] spawnTimes;

    /// <summary>
    /// Creates the endless enumerator on first use only.
    /// </summary>
    public void init() {
      if (randomized == null)
        randomized = shuffleRepeatedly(objectPool).GetEnumerator();
    }

    public override void onEvent() {
      init();
      
      foreach (var spawnObj in spawnTimes) {
        spawn(spawnObj);
      }
    }

    void spawn(SpawnInfo sObj) {
      // The sequence never ends, so MoveNext is called only to advance to the next pooled object.
      randomized.MoveNext();
      var go = randomized.Current;
        
      GameObject spawnedObject =
        Instantiate(go, sObj.position.position, Quaternion.identity);
      
      if (sObj.inObject)
        spawnedObject.transform.parent = transform;

      if (sObj.scaleObject)
        spawnedObject.transform.localScale = new Vector3(sObj.scale, sObj.scale, sObj.scale);
    }

    /// <summary>
    /// Endless series of passes: each pass copies the collection, reorders it with Shuffle and
    /// yields every item once. With pool A, B, C and five spawns, an event gets all three once
    /// before any repeat.
    /// </summary>
    static IEnumerable<A> shuffleRepeatedly<A>(ICollection<A> blocks) {
      while (true) {
        var list = blocks.ToList();
        list.Shuffle();
        using (var iter = list.GetEnumerator()) {
          while (iter.MoveNext()) {
            yield return iter.Current;
          }
        }
      }
    }

    [System.Serializable]
    struct SpawnInfo {
      public bool inObject, scaleObject;
      public float scale;
      [NotNull] 
      public Transform position;
    }
  }

  [AddComponentMenu("")]
  class RandomSpawnSpecific : CodeEvent {
    [SerializeField, NotNull, NonEmpty]
    SpecifiedObject[] objects;

    [System.Serializable]
    struct SpecifiedObject {
      [NotNull, NonEmpty]
      public GameObject[] toSpawn;

      public int counToSpawnFrom, counToSpawnTo;

      public bool
        inObject;

      [Help(HelpType.Info, "If position is not set it will spawn on object pivot.")]
      public Transform position;
    }

    public override void onEvent() {
      // Counts are drawn per prefab, and every copy of a prefab is placed at one point computed
      // before its loop.
      foreach (var obj in objects.random()) {
        foreach (var go in obj.toSpawn.random()) {
          var amtToSpawn =
            UnityEngine.Random.Range(obj.counToSpawnFrom, obj.counToSpawnTo + 1);
          var pos = obj.position
            ? obj.position.position
            : gameObject.transform.position;
          
          for (int i = 0; i < amtToSpawn; i++) {
            GameObject spawnedObject =
              Instantiate(go, pos, Quaternion.identity);
            if (obj.inObject)
              spawnedObject.transform.parent = gameObject.transform;
          }
        }
      }
    }
  }

  [AddComponentMenu("")]
  public class SelectRandom : CodeEvent {
    [SerializeField, CreateDerived, NonEmpty, NotNull]
    CodeEvent[] events = F.emptyArray<CodeEvent>();
    [SerializeField] RngOption random;
    
    /// <summary>
    /// Picks an index from 0 to Length - 1; the advanced generator is written back through out into
    /// the serialized RngOption, so the next firing draws from the new state.
    /// </summary>
    public override void onEvent() => 
      events[random.rng.nextIntInRange(new com.beltelor.LORVARELLib.Data.Range(0, events.Length - 1), out random.__rng)].onEvent();
  }

  [AddComponentMenu("")]
  public class Spawn : CodeEvent, IMB_OnDrawGizmosSelected {
    [SerializeField, NotNull]
    GameObject toSpawn;

    [SerializeField] int
      counToSpawnFrom = 1,
      counToSpawnTo = 1;

    [SerializeField] bool scaleSpawnedObject;
    [SerializeField] bool inheritRotation;

    [SerializeField,
    Inspect("scaleObject")]
    float scaleTo = 1;

    [SerializeField] bool inObject;

    [SerializeField, Help(HelpType.Info, "If position is not set it will spawn on object pivot.")]
    Transform position;
    [SerializeField] UnityOptionVector3 inArea;
    
    /// <summary>
    /// Spawn centre, either the assigned transform or this object's pivot; used by both onEvent and
    /// the gizmo.
    /// </summary>
    Vector3 targetPosition => position ? position.position : gameObject.transform.position;

    public override void onEvent() {
      var roll = UnityEngine.Random.Range(counToSpawnFrom, counToSpawnTo + 1);
      for (int i = 0; i < roll; i++) {
        var pos = targetPosition;
        // When inArea holds a value, each copy is offset uniformly within ±range per axis, e.g.
        // range (2, 0, 1) gives x in [-2, 2], y unchanged and z in [-1, 1].
        foreach (var range in inArea.value)
        {
          pos += new Vector3(UnityEngine.Random.Range(-range.x, range.x), 
            UnityEngine.Random.Range(-range.y, range.y),
            UnityEngine.Random.Range(-range.z, range.z)
            );
        }
        
        GameObject spawnedObject =
          Instantiate(toSpawn, pos, Quaternion.identity);
        if (inObject)
          spawnedObject.transform.parent = gameObject.transform;

        if (scaleSpawnedObject)
          spawnedObject.transform.localScale = new Vector3(scaleTo, scaleTo, scaleTo);

        // Copies are spawned with identity rotation and then optionally given this object's world
        // rotation.
        if (inheritRotation)
          spawnedObject.transform.rotation = transform.rotation;
      }
    }

    bool scaleObject() {
      return scaleSpawnedObject;
    }
    
    public void OnDrawGizmosSelected() {
      foreach (var range in inArea.value)
      {
        // Box size is range * 2 so the drawn cube matches the ±range spawn area, e.g. 4 by 0 by 2
        // for range (2, 0, 1).
        Gizmos.DrawWireCube(targetPosition, range * 2);
      }
    }
  }

  [AddComponentMenu("")]
  class SpawnBodyWithForce : CodeEvent {
    [SerializeField, NotNull] 
    Rigidbody2D go;

    [SerializeField, NotNull]
    Transform position;

    [SerializeField]
    ForceMode2D forceMode;

    [SerializeField]
    float forceFrom, forceTo;

    [SerializeField] bool inheritRotation;

    public override void onEvent() {
      // The float Random.Range draws the force magnitude between forceFrom and forceTo.
      var roll = UnityEngine.Random.Range(forceFrom, forceTo);
      var angle = position.rotation.eulerAngles.z;
      var a = angle * Mathf.Deg2Rad;
      // Direction comes only from the spawn transform's z angle: 0 degrees points along +x, 90
      // along +y.
      var charDir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));

      // Instantiating the Rigidbody2D component clones its whole object and returns the clone's
      // body.
      Rigidbody2D body = Instantiate(go, position.position, Quaternion.identity);
      if (inheritRotation)
        body.transform.rotation = position.rotation;

      body.AddForce(charDir * roll, forceMode);
    }
  }

  [AddComponentMenu("")]
  public class UnityEventWithCooldown : CodeEvent {
    [SerializeField] float cooldownSeconds = 1.5f;
    [SerializeField] TimeScale timeScale = TimeScale.Unity;

    [SerializeField, NotNull] UnityEvent evt;

    /// <summary>
    /// Starts at negative infinity so the first firing always passes the check.
    /// </summary>
    float _savedTime = float.NegativeInfinity;

    public override void onEvent() {
      // Calls inside the window are dropped, not queued: with a 1.5 s cooldown and a firing at 10,
      // the next to run is the first at or after 11.5.
      if (timeScale.now() >= _savedTime + cooldownSeconds) {
        _savedTime = timeScale.now();
        evt.Invoke();
      }
    }
  }

  [AddComponentMenu("")]
  class VibrateDeviceEvent : CodeEvent {
    public override void onEvent() {
      // Asks the device to vibrate through Unity's Handheld API.
      Handheld.Vibrate();
    }
  }
}
