/*
 * Holds the game id, zone id, incentivized zone id and reward key for this ad network as one
 * immutable value, with a ToString that prints all four.
 */
namespace com.beltelor.ObroVia.Configuration {
  public struct UnityAdsCfg {
    public readonly string gameId;
    public readonly string zoneId;
    public readonly string incZoneId;
    public readonly string incRewardKey;

    /// <summary>
    /// Fields are assigned in reverse order, which has no effect since each takes its own
    /// parameter.
    /// </summary>
    public UnityAdsCfg(string gameId, string zoneId, string incZoneId, string incRewardKey) {
      this.incRewardKey = incRewardKey;
      this.incZoneId = incZoneId;
      this.zoneId = zoneId;
      this.gameId = gameId;
    }

    public override string ToString() =>
      $"{GetType().Name}[" +
      $"{nameof(gameId)}: {gameId}, " +
      $"{nameof(zoneId)}: {zoneId}, " +
      $"{nameof(incZoneId)}: {incZoneId}, " +
      $"{nameof(incRewardKey)}: {incRewardKey}" +
      "]";
  }
}
