/*
 * Byte enum of Amazon ad sizes: five fixed width by height sizes and two automatic options;
 * SIZE_320x50 is 0 and SIZE_AUTO_NO_SCALE is 6.
 */
using Smooth.Algebra;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using Unit = com.beltelor.LORVARELLib.Functional.Unit;

namespace com.beltelor.ObroVia.Configuration {
  public enum AmazonAdSize : byte {
    SIZE_320x50,
    SIZE_300x250,
    SIZE_600x90,
    SIZE_728x90,
    SIZE_1024x50,
    SIZE_AUTO,
    SIZE_AUTO_NO_SCALE
  }
}
