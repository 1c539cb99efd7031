/*
 * An error text wrapped in its own type; withMessage builds a new one from a function of the old
 * text.
 */
using System;

namespace com.beltelor.LORVARELLib.Data {
  public struct ErrorMsg {
    public readonly string s;

    public ErrorMsg(string s) { this.s = s; }

    public ErrorMsg withMessage(Fn<string, string> f) => new ErrorMsg(f(s));

    public override string ToString() => $"ErrorMsg({s})";
  }
}
