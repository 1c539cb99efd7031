/*
 * Chains tweeners into one DOTween Sequence, appending each in order so they play one after
 * another.
 */
using System.Linq;
using DG.Tweening;

namespace com.beltelor.ObroVia.Utils {
  public static class DOTweenUtils {
    public static Sequence sequence(this System.Collections.Generic.IEnumerable<Tweener> tweeners) =>
      tweeners.Aggregate(DOTween.Sequence(), (s, t) => s.Append(t));
  }
}
