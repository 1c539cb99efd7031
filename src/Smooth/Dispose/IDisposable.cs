/*
 * Disposable wrapper that also exposes the value it holds.
 */
using System;

namespace Smooth.Dispose
{
    public interface IDisposable<A> : IDisposable {
        A value { get; }
    }
}
