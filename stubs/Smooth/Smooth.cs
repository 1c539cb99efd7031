// Stand-in for the Smooth.Foundations library: its list pool.
using System;
using System.Collections.Generic;

namespace Smooth.Pools {
  public class ListPool<T> {
    public static readonly ListPool<T> Instance = new ListPool<T>();

    readonly Stack<List<T>> free = new Stack<List<T>>();

    public List<T> Borrow() => free.Count > 0 ? free.Pop() : new List<T>();

    public void Release(List<T> list) {
      list.Clear();
      free.Push(list);
    }

    public Dispose.Disposable<List<T>> BorrowDisposable() => new Dispose.Disposable<List<T>>(Borrow(), Release);
  }
}

namespace Smooth.Dispose {
  // A value that is handed back when disposed.
  public class Disposable<T> : IDisposable {
    public readonly T value;
    readonly Action<T> dispose;

    public Disposable(T value, Action<T> dispose) {
      this.value = value;
      this.dispose = dispose;
    }

    public void Dispose() => dispose(value);
  }
}

namespace Smooth.Collections {
  // The namespace is imported by the SDK's files; none of its members are called yet.
  static class Collections {}
}

namespace Smooth.Slinq {
  // The namespace is imported by the SDK's files; none of its members are called yet.
  static class Slinq {}
}

namespace Smooth.Compare {
  // The namespace is imported by the SDK's files; none of its members are called yet.
  static class Comparisons {}
}

namespace Smooth.Algebra {
  // The namespace is imported by the SDK's files; none of its members are called yet.
  static class Algebra {}
}

namespace Smooth.Async {
  // The namespace is imported by the SDK's files; none of its members are called yet.
  static class Async {}
}
