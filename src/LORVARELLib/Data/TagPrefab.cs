using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  // A prefab, tagged so that it is not mistaken for a live object of the scene.
  public struct TagPrefab<A> where A : Object {
    public readonly A prefab;

    public TagPrefab(A prefab) { this.prefab = prefab; }

    public override string ToString() => $"TagPrefab({prefab})";
  }

  public static class TagPrefab {
    public static TagPrefab<A> asTag<A>(this A prefab) where A : Object => new TagPrefab<A>(prefab);
  }
}
