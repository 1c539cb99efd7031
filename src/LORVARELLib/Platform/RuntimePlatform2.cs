/*
 * Every RuntimePlatform enum value, read once through Enum.GetValues.
 */
using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Platform {
  public static class RuntimePlatform2 {
    public static readonly RuntimePlatform[] all = (RuntimePlatform[]) Enum.GetValues(typeof(RuntimePlatform));
  }
}
