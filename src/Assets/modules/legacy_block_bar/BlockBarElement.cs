/*
 * Represents one block of a block bar. Setting value fills the bar image and picks its colour, and
 * moving into full or empty calls overridable hooks for subclasses.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.modules.legacy_block_bar {
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class BlockBarElement : MonoBehaviour {
    public Image bar;
    [Header("Optional")]
    public Image background;
    [NonSerialized] public Color inactiveColor;
    [NonSerialized] public Color activeColor;
    /// <summary>
    /// Starts at -1, which matches neither 0 nor 1, so the first assignment of 0 or 1 always calls
    /// deactivate or activate.
    /// </summary>
    float _value = -1;

    public float value {
      set {
        // Without a background image, an empty block stays fully filled in the inactive colour so
        // it remains visible. With a background image, a fill of 0 leaves only the background
        // showing.
        if (value == 0 && background == null) {
          bar.fillAmount = 1;
          bar.color = inactiveColor;
        }
        else {
          bar.fillAmount = value;
          bar.color = activeColor;
        }

        // Hooks fire only on a change into exactly 1 or exactly 0. Fractional values update the
        // fill without calling either hook.
        if (value == 1 && _value != 1)
          activate();
        else if (value == 0 && _value != 0)
          deactivate();
        _value = value;
      }
    }

    public Color backgroundColor {
      set {
        if (background != null) {
          background.color = value;
        }
      }
      // With no background image, the getter reports white, and BlockBar copies that as its
      // background colour.
      get {
        if (background != null) {
          return background.color;
        }

        return Color.white;
      }
    }

    protected virtual void activate() { }

    protected virtual void deactivate() { }
  }
}
