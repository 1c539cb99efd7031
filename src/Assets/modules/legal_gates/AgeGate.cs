/*
 * Shows a year-of-birth picker and resolves a future with the chosen year once the player
 * confirms. Init builds a list of years from 1900 to the current year, with an empty placeholder
 * between 2000 and 2001, and keeps one index into that list. Slides, the left and right buttons
 * and the OK button all act on that index. Every index change goes through updateDisplay, which
 * wraps the index and refreshes the three visible labels and the OK button state. Confirming while
 * the placeholder is selected replays the scale tweens instead of completing.
 */
using System;
using System.Collections.Generic;
using Assets.modules.module_sounds;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Forwarders;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.validations;

namespace Assets.modules.legal_gates {
  public class AgeGate : MonoBehaviour {
    public class Init {
      readonly AgeGate binding;
      const int startYear = 1900;
      const int splitAfter = 2000;
      int currentElementIdx;
      readonly List<Option<int>> elements = new List<Option<int>>();
      public readonly Future<DateTime> dateSelected;
      public Init(AgeGate binding, Option<DateTime> dateOfBirthOpt) {
        this.binding = binding;
        binding.gameObject.SetActive(true);
        
        var currentYear = DateTime.Now.Year;
        for (var year = startYear; year <= splitAfter; year++) elements.Add(F.some(year));
        // The placeholder stands for no year and is the starting selection when no date of birth
        // is given, so OK stays inactive until the player moves.
        elements.Add(F.none<int>());
        currentElementIdx = elements.Count - 1;
        for (var year = splitAfter + 1; year <= currentYear; year++) elements.Add(F.some(year));
        // Maps a stored year to its index and skips past the placeholder for years after 2000:
        // 1985 gives 85, and 2005 gives 105 + 1 = 106.
        dateOfBirthOpt.each(
          date => currentElementIdx = 
            (date.Year - startYear) + (date.Year > splitAfter ? 1 : 0)
        );

        updateDisplay();
        // A nonzero horizontal slide tick becomes a step opposite to its sign, so a tick of -1
        // moves the index by +1.
        var pages = binding.slideTicker.onSlideTick
          .filter(point => point.x != 0)
          .map(p => -p.x);
        pages
          .join(binding.left.onClick.map(_ => -1))
          .join(binding.right.onClick.map(_ => 1))
          .subscribe(binding.gameObject, delta => {
            currentElementIdx += delta;
            updateDisplay();
          });

        // Only slide steps click, and at most once per 0.15 s of unscaled time, so fast swipes
        // don't stack sounds.
        pages.onceEvery(0.15f.seconds(), TimeContext.unscaledTime).subscribe(
          binding.gameObject,
          _ => binding.clickSound.playIfSet()
        );

        Promise<DateTime> selected;
        dateSelected = Future<DateTime>.async(out selected);

        // The tweens are built once, paused and not auto-killed, so each OK press on the
        // placeholder can restart them.
        var arrowAnimations = binding.elementsToScale
          .map(t => scaleTween(t, 1.5f));
        binding.ok.onClick.subscribe(binding.gameObject, _ => {
          var selectedYear = elements[currentElementIdx];
          // A real year completes the promise with 31 December of that year, while the placeholder
          // replays the arrow tweens.
          selectedYear.voidFold(
            () => {
              if (selectedYear.isNone) {
                foreach (var anim in arrowAnimations) {
                  anim.Restart();
                }
              }
            },
            year => selected.tryComplete(new DateTime(year, 12, 31))
          );
        });
      }

      void updateDisplay() {
        currentElementIdx = wrapElement(currentElementIdx);
        binding.text1.text = elementDisplayText(currentElementIdx - 1);
        binding.text2.text = elementDisplayText(currentElementIdx);
        binding.text3.text = elementDisplayText(currentElementIdx + 1);
        
        var ageSufficient = elements[currentElementIdx].isSome;
        binding.okActive.SetActive(ageSufficient);
        binding.okInactive.SetActive(!ageSufficient);
      }
      string elementDisplayText(int elementIdx) => elements[wrapElement(elementIdx)]
        .map(_ => _.ToString()).getOrElse("----");
      /// <summary>
      /// Wraps by repeatedly adding or subtracting the list length, so -1 becomes the last index
      /// and Count becomes 0. The labels next to either end therefore show the other end of the
      /// list.
      /// </summary>
      int wrapElement(int elementIdx) {
        while (elementIdx < 0) elementIdx += elements.Count;
        while (elementIdx >= elements.Count) elementIdx -= elements.Count;
        return elementIdx;
      }

      /// <summary>
      /// Scales to the given factor over 0.1 s and then back again through the two yoyo loops.
      /// </summary>
      static Tweener scaleTween(Transform t, float scale) =>
        t.DOScale(scale, 0.1f)
          .SetLoops(2, LoopType.Yoyo)
          .SetEase(Ease.OutQuad)
          .SetAutoKill(false)
          .Pause();
    }

    [SerializeField, NotNull] UIClickForwarder left;
    [SerializeField, NotNull] UIClickForwarder right;
    [SerializeField, NotNull] UIClickForwarder ok;
    [SerializeField, NotNull] Transform[] elementsToScale;
    [SerializeField, NotNull] Text text1, text2, text3;
    [SerializeField, NotNull] SlideTickerForwarder slideTicker;
    [SerializeField, NotNull] SoundInfo clickSound;
    [SerializeField, NotNull] GameObject okActive, okInactive;
  }
}
