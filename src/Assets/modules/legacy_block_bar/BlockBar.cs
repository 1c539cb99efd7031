/*
 * Drives a row of UI blocks that shows a fractional count of actions. A template first block is
 * cloned or destroyed to match maxActions, and activeActions is spread across the blocks as fill
 * values. The first block is registered lazily, in Awake or when first needed, which also captures
 * its colours and wires its click. Clicking block n pushes n, counted from one, to the click
 * stream. Colour changes are copied to every block before the values are recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Exts;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.modules.legacy_block_bar {
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class BlockBar : MonoBehaviour, IMB_Start, IMB_Awake {
    [SerializeField] [NotNull] [FormerlySerializedAs("firstBlock")]
    private BlockBarElement _firstBlock;
    [SerializeField] Color inactiveColor = new Color(1, 1, 1, 0.3f);

    [SerializeField] bool activeOnlyLast;
    private readonly List<BlockBarElement> blockList = new List<BlockBarElement>();
    private BlockBarElement firstBlock => firstBlockL.strict;
    private readonly LazyVal<BlockBarElement> firstBlockL; 

    private float _activeActions = 1;
    private readonly Subject<int> _click = new Subject<int>();
    private Color activeColor;
    private Color backgroundColor;

    /// <summary>
    /// The lazy value is built here because its closure reads instance fields. Forcing it adds the
    /// serialized first block to blockList, takes its bar colour as the active colour, takes its
    /// background colour, subscribes its click and applies colours to the list.
    /// </summary>
    private BlockBar() {
      firstBlockL = F.lazy(() => {
        blockList.Add(_firstBlock);
        activeColor = _firstBlock.bar.color;
        backgroundColor = _firstBlock.backgroundColor;
        // The first block always reports 1 on click, which matches the numbers from one given to
        // cloned blocks.
        _firstBlock.gameObject.uiClick().subscribe(gameObject, _ => _click.push(1));
        refreshColors();
        return _firstBlock;
      });
    }

    public com.beltelor.LORVARELLib.Reactive.IObservable<int> click => _click;

    public float activeActions {
      get { return _activeActions; }
      set {
        if (_activeActions != value) {
          _activeActions = value;
          refreshValues();
        }
      }
    }

    /// <summary>
    /// Forcing the lazy value here puts the first block in blockList before Start refreshes values.
    /// The maxActions setter also forces it through firstBlock when cloning.
    /// </summary>
    public void Awake() => firstBlockL.strict.forSideEffects();

    public void Start() => refreshValues();

    private void refreshValues() {
      // Rounds up so a partial action still counts as a block, so 2.3 gives 3. Values above
      // maxActions are clamped, with a warning.
      var activeCnt = (uint) Mathf.CeilToInt(activeActions);
      if (maxActions < activeCnt) {
        if (Log.d.isWarn()) Log.d.warn($"{nameof(BlockBar)}({name}) active={activeActions} when max={maxActions}!");
        activeCnt = maxActions;
      }

      for (var i = 0; i < blockList.Count; i++) {
        // The block at index activeCnt - 1 gets the fractional part, and the epsilon makes whole
        // numbers give 1. For example, 2.3 gives 2.3 - floor(2.29999) = 0.3 on block 2 and 1 on
        // blocks 0 and 1, while 3.0 gives 1 on block 2. With activeOnlyLast, earlier blocks get 0.
        // When activeCnt is 0, activeCnt - 1 wraps as a uint and matches no index, so every block
        // gets 0.
        blockList[i].value = i == activeCnt - 1 ? activeActions - Mathf.Floor(activeActions - 1e-5f) : (activeOnlyLast ? 0 : (i < activeCnt ? 1 : 0));
      }
    }

    private void refreshColors() {
      for (var i = 0; i < blockList.Count; i++) {
        var block = blockList[i];
        block.activeColor = activeColor;
        block.inactiveColor = inactiveColor;
        block.backgroundColor = backgroundColor;
      }
    }

    /// <summary>
    /// Colours go to every block first and values are reapplied after, because
    /// BlockBarElement.value is what copies activeColor or inactiveColor onto the bar image.
    /// </summary>
    public void setColors(Color active, Color inactive, Color background) {
      activeColor = active;
      inactiveColor = inactive;
      backgroundColor = background;
      refreshColors();
      refreshValues();
    }

    /// <summary>
    /// Uses the new colour for the inactive and background colours as well, keeping their current
    /// alphas.
    /// </summary>
    public void setColors(Color active)
      => setColors(active, active.withAlpha(inactiveColor.a), active.withAlpha(backgroundColor.a));

    public uint maxActions {
      get { return (uint) blockList.Count; }
      set {
        // At least one block is kept, so setting 0 leaves just the first block.
        value = Math.Max(value, 1);
        while (blockList.Count < value) {
          // A clone copies the first block's current look, so it is reset to the bar's colours and
          // to a value of 0. The setter does not recompute values, so clones stay at 0 until
          // activeActions changes or setColors runs.
          var block = Instantiate(firstBlock);
          block.transform.SetParent(transform, false);
          block.activeColor = activeColor;
          block.inactiveColor = inactiveColor;
          block.backgroundColor = backgroundColor;
          block.value = 0;
          blockList.Add(block);
          // Captured per clone, so each new block reports its position counted from one, and the
          // second block pushes 2.
          var number = blockList.Count;
          block.gameObject.uiClick()
          .subscribe(gameObject, _ => _click.push(number));
        }

        while (blockList.Count > value) {
          // Removes from the end, and because at least one block is kept, the first block at index
          // 0 is not destroyed here.
          blockList.Last().gameObject.destroy();
          blockList.RemoveAt(blockList.Count - 1);
        }
      }
    }

    /// <summary>
    /// Calls f only on blocks that are a T, and other blocks are skipped.
    /// </summary>
    public void withEachElement<T>(Act<T> f) where T : BlockBarElement {
      foreach (var element in blockList) {
        foreach (var ltElement in (element as T).opt()) {
          f(ltElement);
        }
      }
    }

    /// <summary>
    /// ind must be a valid index into blockList. A block of another type is skipped.
    /// </summary>
    public void withIndElement<T>(int ind, Act<T> f) where T : BlockBarElement {
      foreach (var element in (blockList[ind] as T).opt()) {
        f(element);
      }
    }

    public void withEachIndAndElement<T>(Act<int, T> f) where T : BlockBarElement {
      for (var i = 0; i < blockList.Count; i++) {
        var element = blockList[i];
        foreach (var ltElement in (element as T).opt()) {
          f(i, ltElement);
        }
      }
    }
  }
}
