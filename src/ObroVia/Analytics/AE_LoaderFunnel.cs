/*
 * Records one step of a loading sequence: the device model, graphics device, OS version, step name
 * and index, and the time the step took. crunchy sends all six as loader-funnel query parameters,
 * converting each through s(). ToString lists the same fields by name for logs.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Analytics {
  public class AE_LoaderFunnel : ICrunchyEvent, IAnalyticsEvent {
    private readonly string deviceModel;
    private readonly string graphicsDeviceName;
    private readonly string osVersion;
    private readonly string stepName;
    /// <summary>
    /// Both ints go out through s(), under step_index and time_taken_ms, the same way the strings
    /// do.
    /// </summary>
    private readonly int stepIndex;
    private readonly int timeTakenMs;

    public AE_LoaderFunnel(
      string deviceModel, string graphicsDeviceName, string osVersion, string stepName, 
      int stepIndex, int timeTakenMs
    ) {
      this.deviceModel = deviceModel;
      this.graphicsDeviceName = graphicsDeviceName;
      this.osVersion = osVersion;
      this.stepName = stepName;
      this.stepIndex = stepIndex;
      this.timeTakenMs = timeTakenMs;
    }

    public CrunchyData crunchy =>
      new CrunchyData(
        "loader-funnel",
        ImmutableArray.Create(
          F.kv("device_model", deviceModel.s()),
          F.kv("graphics_device_name", graphicsDeviceName.s()),
          F.kv("os_version", osVersion.s()),
          F.kv("step_name", stepName.s()),
          F.kv("step_index", stepIndex.s()),
          F.kv("time_taken_ms", timeTakenMs.s())
        )
      );

    /// <summary>
    /// Uses nameof, so the labels follow a field rename.
    /// </summary>
    public override string ToString() =>
      $"{nameof(AE_LoaderFunnel)}[" +
      $"{nameof(deviceModel)}: {deviceModel}, " +
      $"{nameof(graphicsDeviceName)}: {graphicsDeviceName}, " +
      $"{nameof(osVersion)}: {osVersion}, " +
      $"{nameof(stepName)}: {stepName}, " +
      $"{nameof(stepIndex)}: {stepIndex}, " +
      $"{nameof(timeTakenMs)}: {timeTakenMs}" +
      "]";
  }
}
