/*
 * Captures a call stack as a non-empty list of method names with optional file and line, for logs
 * and for passing to Java as StackTraceElements.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Logger {
  public struct BacktraceElem {
    public struct FileInfo {
      public readonly string file;
      public readonly int lineNo;

      public FileInfo(string file, int lineNo) {
        this.file = file;
        this.lineNo = lineNo;
      }
    }

    public readonly string method;
    public readonly Option<FileInfo> fileInfo;

    public BacktraceElem(string method, Option<FileInfo> fileInfo) {
      this.method = method;
      this.fileInfo = fileInfo;
    }

    /// <summary>
    /// E.g. "Game.Player.jump (Player.cs:42)", or just the method name when there is no file info.
    /// </summary>
    public override string ToString() => method + fileInfo.fold("", fi => $" ({fi.file}:{fi.lineNo})");

    // As a java.lang.StackTraceElement, for the Java side.
    public UnityEngine.AndroidJavaObject asAndroid() {
      // Splits at the last dot into class and method: "A.B.run" gives "A.B" and "run"; with no dot
      // the class is empty. A missing line number is passed as -1.
      var lastDot = method.LastIndexOf('.');
      return new UnityEngine.AndroidJavaObject(
        "java.lang.StackTraceElement", lastDot < 0 ? "" : method.Substring(0, lastDot), method.Substring(lastDot + 1),
        fileInfo.fold((string) null, fi => fi.file), fileInfo.fold(-1, fi => fi.lineNo)
      );
    }
  }

  public struct Backtrace {
    public readonly NonEmpty<ImmutableList<BacktraceElem>> elements;

    public Backtrace(NonEmpty<ImmutableList<BacktraceElem>> elements) { this.elements = elements; }

    // The calls that led here, this method's caller first.
    public static Option<Backtrace> generateFromHere() => from(new StackTrace(1, true));

    public static Option<Backtrace> fromException(Exception e) => from(new StackTrace(e, true));

    /// <summary>
    /// Frames without a method are dropped and a null frame array counts as empty; when nothing is
    /// left the result is None, so a Backtrace never has zero elements.
    /// </summary>
    static Option<Backtrace> from(StackTrace trace) =>
      NonEmpty.a((trace.GetFrames() ?? new StackFrame[0]).Where(f => f.GetMethod() != null).Select(f => new BacktraceElem(
        $"{f.GetMethod().DeclaringType?.FullName}.{f.GetMethod().Name}",
        f.GetFileName() == null ? Option<BacktraceElem.FileInfo>.None
          : new BacktraceElem.FileInfo(f.GetFileName(), f.GetFileLineNumber()).some()
      )).ToImmutableList()).map(ne => new Backtrace(ne));
  }
}
