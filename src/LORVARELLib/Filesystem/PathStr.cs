using System.IO;

namespace com.beltelor.LORVARELLib.Filesystem {
  // A filesystem path, joined with '/'.
  public struct PathStr {
    public readonly string path;

    public PathStr(string path) { this.path = path; }

    public static PathStr a(string path) => new PathStr(path);

    public static implicit operator PathStr(string path) => new PathStr(path);
    public static implicit operator string(PathStr path) => path.path;
    public static PathStr operator /(PathStr p, string part) => new PathStr(Path.Combine(p.path, part).Replace('\\', '/'));

    // The path as Unity's asset APIs take it: '/' separators only.
    public string unityPath => path.Replace('\\', '/');

    public override string ToString() => path;
  }
}
