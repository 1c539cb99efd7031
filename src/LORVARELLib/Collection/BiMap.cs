/*
 * Keeps two dictionaries in step, one from A to B and one from B to A, so a pair can be looked up
 * from either side.
 */
using System.Collections;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Collection {
  // A one-to-one map that can be looked up from either side.
  public class BiMap<A, B> : IEnumerable<KeyValuePair<A, B>> {
    readonly Dictionary<A, B> left = new Dictionary<A, B>();
    readonly Dictionary<B, A> right = new Dictionary<B, A>();

    /// <summary>
    /// A repeated a or a repeated b throws, since Dictionary.Add rejects duplicate keys.
    /// </summary>
    public void Add(A a, B b) {
      left.Add(a, b);
      right.Add(b, a);
    }

    /// <summary>
    /// An unknown a throws, while get on the other side returns None instead.
    /// </summary>
    public B this[A a] => left[a];

    public Option<A> get(B b) {
      A a;
      return right.TryGetValue(b, out a) ? a.some() : Option<A>.None;
    }

    /// <summary>
    /// Enumerates the left map, giving each pair as a to b.
    /// </summary>
    public IEnumerator<KeyValuePair<A, B>> GetEnumerator() => left.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
