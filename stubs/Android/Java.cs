// Stand-in for the Java classes the SDK makes or reads through the Java bridge: java.lang.Integer, Throwable, java.util.HashMap and ArrayList.
using System.Collections.Generic;

namespace Android.java.lang {
  /// <summary>
  /// Equals is not overridden here, so two Integers of one value are different HashMap keys, unlike
  /// Java, where Integer.equals compares values.
  /// </summary>
  public class Integer {
    readonly int value;
    public Integer(int value) { this.value = value; }
    public override string ToString() => value.ToString();
  }

  public class Throwable {
    readonly string message;
    public Throwable(string message) { this.message = message; }
    public string getMessage() => message;
    public override string ToString() => message == null ? "java.lang.Throwable" : "java.lang.Throwable: " + message;
  }
}

namespace Android.java.util {
  // Keys and values as the app gave them (strings, numbers, or other fakes).
  public class HashMap {
    internal readonly Dictionary<object, object> entries = new();
    /// <summary>
    /// A null key throws here, while Java's HashMap accepts one.
    /// </summary>
    public object put(object key, object value) {
      entries.TryGetValue(key, out var previous);
      entries[key] = value;
      return previous;
    }
    public object get(object key) => entries.TryGetValue(key, out var v) ? v : null;
    public int size() => entries.Count;
  }

  public class ArrayList {
    readonly List<object> items = new();
    public bool add(object item) { items.Add(item); return true; }
    public object get(int index) => items[index];
    public int size() => items.Count;
  }
}

namespace Android.java.lang {
  public class StackTraceElement {
    readonly string declaringClass, methodName, fileName;
    readonly int lineNumber;

    public StackTraceElement(string declaringClass, string methodName, string fileName, int lineNumber) {
      this.declaringClass = declaringClass;
      this.methodName = methodName;
      this.fileName = fileName;
      this.lineNumber = lineNumber;
    }

    public override string ToString() => $"{declaringClass}.{methodName}({fileName}:{lineNumber})";
  }
}
