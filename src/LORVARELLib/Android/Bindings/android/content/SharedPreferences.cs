/*
 * Reads and writes an app's shared preferences through Java. The getters return the given default
 * when the key is absent. edit gives an Editor whose puts chain on the C# side and take effect
 * only at commit, which returns whether the write succeeded.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.content {
  // android.content.SharedPreferences
  public class SharedPreferences : Binding {
    public SharedPreferences(AndroidJavaObject java) : base(java) {}

    public bool getBool(string key, bool defValue) => java.Call<bool>("getBoolean", key, defValue);
    public string getString(string key, string defValue) => java.Call<string>("getString", key, defValue);
    public Editor edit() => new Editor(java.cjo("edit"));

    // android.content.SharedPreferences$Editor: the puts chain, commit() writes them.
    public class Editor : Binding {
      public Editor(AndroidJavaObject java) : base(java) {}

      Editor put(string method, string key, object value) { java.cjo(method, key, value).Dispose(); return this; }
      public Editor putBool(string key, bool value) => put("putBoolean", key, value);
      public bool commit() => java.Call<bool>("commit");
    }
  }
}
