/*
 * Try carries either a value or the exception thrown in its place. F.doTry produces it, and
 * callers branch with voidFold, toEither or getOrLog.
 */
using System;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELLib.Functional {
  // A value, or the exception that was thrown instead of it.
  public struct Try<A> {
    readonly A _value;
    readonly Exception _exception;

    public Try(A value) {
      _value = value;
      _exception = null;
    }

    public Try(Exception exception) {
      _value = default(A);
      _exception = exception;
    }

    /// <summary>
    /// Success is decided by _exception alone, so a default Try counts as a success holding
    /// default(A).
    /// </summary>
    public bool isSuccess => _exception == null;
    public bool isError => _exception != null;
    public Option<Exception> exception => isError ? _exception.some() : Option<Exception>.None;
    public Exception __unsafeException => _exception;
    public Either<Exception, A> toEither => isError ? new Either<Exception, A>(_exception) : new Either<Exception, A>(_value);

    public void voidFold(Act<A> onValue, Act<Exception> onException) {
      if (isError) onException(_exception); else onValue(_value);
    }

    // Logs the exception as an error.
    public Option<A> getOrLog(string errorMessage, UnityEngine.Object context = null, ILog log = null) {
      if (isSuccess) return _value.some();
      var entry = LogEntry.fromException(errorMessage, _exception);
      (log ?? Log.d).log(Log.Level.ERROR, new LogEntry(entry.message, entry.tags, entry.extras, entry.backtrace, context.opt()));
      return Option<A>.None;
    }

    public override string ToString() => isError ? $"Error({_exception})" : $"Success({_value})";
  }
}
