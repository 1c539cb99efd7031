// Stand-in for Android's android.content.SharedPreferences: in-memory, one store per name (see Device.sharedPreferences).
using System.Collections.Generic;

namespace Android.android.content {
  public class SharedPreferences {
    readonly Dictionary<string, object> values = new();

    // A value of another type throws InvalidCastException, as Java's ClassCastException.
    T get<T>(string key, T defValue) => values.TryGetValue(key, out var v) ? (T)v : defValue;
    public string getString(string key, string defValue) => get(key, defValue);
    public int getInt(string key, int defValue) => get(key, defValue);
    public bool getBoolean(string key, bool defValue) => get(key, defValue);
    public long getLong(string key, long defValue) => get(key, defValue);
    public bool contains(string key) => values.ContainsKey(key);
    public Editor edit() => new(this);

    // SharedPreferences$Editor: changes are kept until apply() or commit(); null stands for remove.
    public class Editor {
      readonly SharedPreferences prefs;
      readonly Dictionary<string, object> changes = new();
      internal Editor(SharedPreferences prefs) { this.prefs = prefs; }

      Editor put(string key, object value) { changes[key] = value; return this; }
      public Editor putString(string key, string value) => put(key, value);
      public Editor putInt(string key, int value) => put(key, value);
      public Editor putBoolean(string key, bool value) => put(key, value);
      public Editor putLong(string key, long value) => put(key, value);
      public Editor remove(string key) => put(key, null);
      public void apply() => commit();
      public bool commit() {
        foreach (var (k, v) in changes) if (v == null) prefs.values.Remove(k); else prefs.values[k] = v;
        changes.Clear();
        return true;
      }
    }
  }
}
