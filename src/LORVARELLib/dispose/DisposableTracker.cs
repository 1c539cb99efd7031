using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.dispose {
  public interface IDisposableTracker : IDisposable {
    void track(IDisposable disposable);
  }

  public class DisposableTracker : IDisposableTracker {
    readonly List<IDisposable> list = new List<IDisposable>();

    public void track(IDisposable disposable) => list.Add(disposable);

    public void Dispose() {
      foreach (var d in list) d.Dispose();
      list.Clear();
    }
  }
}
