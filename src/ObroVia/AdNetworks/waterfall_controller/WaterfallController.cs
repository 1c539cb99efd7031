/*
 * Static holder for the reset action name and the Ad handle interfaces: an Ad names its network
 * and offers consumed, and Ad<A> adds the typed payload.
 */
using System.Collections.Immutable;
using Smooth.Collections;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.AdNetworks.waterfall_controller {
  public static class AdWaterfallController {
    public const string ACT_RESET = "reset";
    public interface Ad {
      AdNetwork network { get; }
      void consumed();
    }
    /// <summary>
    /// The out modifier makes Ad&lt;A&gt; covariant, so an Ad&lt;Derived&gt; can stand where an
    /// Ad&lt;Base&gt; is expected.
    /// </summary>
    public interface Ad<out A> : Ad {
      A value { get; }
    }
  }
}
