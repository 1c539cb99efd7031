namespace com.beltelor.LORVARELLib.Data {
  public struct ErrorMsg {
    public readonly string s;

    public ErrorMsg(string s) { this.s = s; }

    public override string ToString() => $"ErrorMsg({s})";
  }
}
