/*
 * Keeps one shared, optional LORVARELAds value in a public static field.
 */
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public static class GameEditorLORVARELAds {
    /// <summary>
    /// Starts as None, so readers must handle the empty case.
    /// </summary>
    public static Option<LORVARELAds> instance = Option<LORVARELAds>.None;
  }
}
