/*
 * When fired with a GameObject, spawns a random number of copies of a prefab. Each copy is placed
 * at a random point inside that object's 2D collider bounds, at an optional position transform, or
 * at this object's position. Each copy is then optionally parented, uniformly scaled and given
 * this object's rotation. Copies are always instantiated with identity rotation first.
 */
using Assets.modules.code_events.Events;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.modules.code_events.EventsGameObject {
  [AddComponentMenu("")]
  class Spawn : CodeEventGameObject {
    [SerializeField] [NotNull] private GameObject toSpawn;
    [SerializeField] private int counToSpawnFrom = 1;
    [SerializeField] private int counToSpawnTo = 1;
    [SerializeField] private bool scaleSpawnedObject;
    [SerializeField] [AdvancedInspector.Inspect("scaleObject")] private float scaleTo = 1;
    [SerializeField] private bool inheritRotation;
    [SerializeField] private bool inObject;
    [SerializeField] private bool inCollidingObject;
    [SerializeField] private bool parentCollidingObject;
    [SerializeField] [AdvancedInspector.Help(AdvancedInspector.HelpType.Info, "If position is not set it will spawn on object pivot.")]
    [AdvancedInspector.Inspect("inObjectCollider")] private Transform position;


    public override void onEvent(GameObject obj) {
      // The integer overload of Range excludes its maximum, hence the +1: a range from 1 to 3
      // yields 1, 2 or 3 copies. If the "to" value is below the "from" value, the count can be
      // below the minimum, and a count of zero or less spawns nothing.
      var numberOfCounts = UnityEngine.Random.Range(counToSpawnFrom, counToSpawnTo + 1);
      for (int i = 0; i < numberOfCounts; i++) {
        var go = Instantiate(toSpawn,  targetPosition(obj), Quaternion.identity);
        // The position is computed separately for each copy, so with inCollidingObject each copy
        // gets its own random point.
        if(inObject) go.transform.parent = gameObject.transform;
        // This check runs after inObject, so when both flags are set the passed object wins as the
        // parent.
        if(parentCollidingObject) go.transform.parent = obj.transform;
        if(scaleSpawnedObject) go.transform.localScale = new Vector3(scaleTo, scaleTo, scaleTo);
        if(inheritRotation) go.transform.rotation = transform.rotation;
      }
    }

    /// <summary>
    /// Uses a random point in the passed object's collider only when inCollidingObject is on and
    /// that object has a Collider2D. Otherwise it uses the position transform, or this object's
    /// position when that is unassigned.
    /// </summary>
    private Vector3 targetPosition(GameObject obj) {
      if(inCollidingObject) {
        var coll = obj.GetComponent<Collider2D>();
        if(coll) {
            return randomColliderBounds(coll);
        }
      }
      return position ? position.position : gameObject.transform.position;
    }

    /// <summary>
    /// Picks each axis independently inside the collider's world-space axis-aligned bounds. The
    /// point can therefore fall outside a collider that is rotated or not rectangular.
    /// </summary>
    private static Vector3 randomColliderBounds(Collider2D col) {
        var bounds = col.bounds;
        return new Vector3(UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
                           UnityEngine.Random.Range(bounds.min.y, bounds.max.y),
                           UnityEngine.Random.Range(bounds.min.z, bounds.max.z));
    }

    /// <summary>
    /// Inspector visibility predicates: scaleTo shows only when scaling is on, and position shows
    /// only when not spawning inside the colliding object.
    /// </summary>
    private bool scaleObject() => scaleSpawnedObject;
    private bool inObjectCollider() => !inCollidingObject;
}
}
