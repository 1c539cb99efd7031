/*
 * Holds the global sound and music on/off flags as reactive refs created through PrefVal's
 * player.boolean, and maps an AudioType to the matching flag.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using System;
using UnityEngine;
using static com.beltelor.LORVARELLib.Data.PrefVal;

namespace Assets.modules.module_sounds {
  public static class AudioSettings {
    public static readonly IRxRef<bool> soundsEnabled = player.boolean("sounds-enabled", true, true);
    public static readonly IRxRef<bool> musicEnabled = player.boolean("music-enabled", true, true);

    public static IRxVal<bool> audioEnabled(AudioType type) {
      switch(type) {
        case AudioType.Music:
          return musicEnabled;
        case AudioType.Sound:
          return soundsEnabled;
      }
      // Any AudioType other than Music or Sound is logged as an error and treated as disabled.
      Log.d.error($"Unknown enum type: {Enum.GetName(typeof(AudioType), type)}");
      return RxVal.cached(false);
    }
  }
}
