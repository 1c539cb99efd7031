/*
 * Byte enum naming four stages of a rewarded ad interaction, from its button being rendered and
 * clicked to a full or partial view.
 */
using System;
using System.Collections.Immutable;
using Smooth.Algebra;
using Smooth.Compare;
using Smooth.Dispose;
using Smooth.Pools;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using Object = System.Object;

namespace com.beltelor.ObroVia.Analytics {
  public enum AE_LORVARELAds_Rewarded_Kind : byte { ButtonRendered, ButtonClicked, FullView, PartialView }
}
