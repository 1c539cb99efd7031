/*
 * Wraps a HashSet of AdNetwork values and stores the caller's set by reference, so later changes
 * to that set are visible through this struct. ToString prints the contents with asDebugString.
 */
using System.Collections.Generic;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using static com.beltelor.LORVARELLib.Configuration.IConfigExts;
using static com.beltelor.LORVARELLib.Extensions.IEnumerableExts;

namespace com.beltelor.ObroVia.Configuration {
  public struct ForceInitAdNetworks {
    public readonly HashSet<AdNetwork> networks;

    public ForceInitAdNetworks(HashSet<AdNetwork> networks) {
      this.networks = networks;
    }

    public override string ToString() =>
      $"{nameof(ForceInitAdNetworks)}[" +
        $"{nameof(networks)}: {networks.asDebugString()}" +
      "]";
  }
}
