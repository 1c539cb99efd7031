// Stand-in for Android's android.content.SharedPreferences: one store per name, kept in a file (see Device.sharedPreferences).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Android.android.content {
  public class SharedPreferences {
    // The file's form: one map per value type.
    sealed class Stored {
      public Dictionary<string, string> strings { get; set; } = new();
      public Dictionary<string, bool> booleans { get; set; } = new();
    }

    readonly string path;
    readonly Dictionary<string, object> values = new();

    internal SharedPreferences(string path) {
      this.path = path;
      if (!File.Exists(path)) return;
      var s = JsonSerializer.Deserialize<Stored>(File.ReadAllText(path));
      void add<T>(Dictionary<string, T> d) { foreach (var (k, v) in d) values[k] = v; }
      add(s.strings); add(s.booleans);
    }

    void save() {
      Dictionary<string, T> of<T>() => values.Where(kv => kv.Value is T).ToDictionary(kv => kv.Key, kv => (T)kv.Value);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllText(path, JsonSerializer.Serialize(new Stored { strings = of<string>(), booleans = of<bool>() }));
    }

    // A value of another type throws InvalidCastException, as Java's ClassCastException.
    T get<T>(string key, T defValue) => values.TryGetValue(key, out var v) ? (T)v : defValue;
    public string getString(string key, string defValue) => get(key, defValue);
    public bool getBoolean(string key, bool defValue) => get(key, defValue);
    public Editor edit() => new(this);

    // SharedPreferences$Editor: changes are kept until commit(), which writes the file; null stands for remove.
    public class Editor {
      readonly SharedPreferences prefs;
      readonly Dictionary<string, object> changes = new();
      internal Editor(SharedPreferences prefs) { this.prefs = prefs; }

      Editor put(string key, object value) { changes[key] = value; return this; }
      public Editor putString(string key, string value) => put(key, value);
      public Editor putBoolean(string key, bool value) => put(key, value);
      public Editor remove(string key) => put(key, null);
      public bool commit() {
        foreach (var (k, v) in changes) if (v == null) prefs.values.Remove(k); else prefs.values[k] = v;
        changes.Clear();
        prefs.save();
        return true;
      }
    }
  }
}
