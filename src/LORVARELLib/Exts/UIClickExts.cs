/*
 * Gives a game object's click events as an observable, adding a UIClickForwarder on the first call
 * and reusing it on later calls.
 */
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Exts {
  public static class UIClickExts {
    public static IObservable<Unit> uiClick(this GameObject go) => go.EnsureComponent<UIClickForwarder>().onClick;
  }
}
