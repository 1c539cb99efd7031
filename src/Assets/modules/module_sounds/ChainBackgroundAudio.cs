/*
 * Asset holding the ordered clips that ChainBackgroundPlayer schedules back to back, wrapping to
 * the first clip.
 */
using AdvancedInspector;
using UnityEngine;

namespace Assets.modules.module_sounds {
  [AdvancedInspector(true)]
  public class ChainBackgroundAudio : ScriptableObject {
    [Expandable(true, true)]
    public AudioClip[] chain;
  }
}
