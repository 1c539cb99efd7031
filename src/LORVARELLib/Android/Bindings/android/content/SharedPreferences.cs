using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.android.content {
  // android.content.SharedPreferences
  public class SharedPreferences : Binding {
    public SharedPreferences(AndroidJavaObject java) : base(java) {}

    public bool getBool(string key, bool defValue) => java.Call<bool>("getBoolean", key, defValue);
    public int getInt(string key, int defValue) => java.Call<int>("getInt", key, defValue);
    public long getLong(string key, long defValue) => java.Call<long>("getLong", key, defValue);
    public string getString(string key, string defValue) => java.Call<string>("getString", key, defValue);
    public Editor edit() => new Editor(java.cjo("edit"));

    // android.content.SharedPreferences$Editor: the puts chain, commit() writes them.
    public class Editor : Binding {
      public Editor(AndroidJavaObject java) : base(java) {}

      Editor put(string method, string key, object value) { java.cjo(method, key, value).Dispose(); return this; }
      public Editor putBool(string key, bool value) => put("putBoolean", key, value);
      public Editor putInt(string key, int value) => put("putInt", key, value);
      public Editor putLong(string key, long value) => put("putLong", key, value);
      public Editor putString(string key, string value) => put("putString", key, value);
      public bool commit() => java.Call<bool>("commit");
    }
  }
}
