using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Android.Bindings.java.util;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.util {
  // A java.util.HashMap filled straight from a C# dictionary, without a copy on the C# side.
  public sealed class GCFreeHashMap {
    public readonly HashMap map = new HashMap();

    GCFreeHashMap() {}

    public static GCFreeHashMap a<K, V>(IDictionary<K, V> dict) => a(dict, v => v);

    public static GCFreeHashMap a<K, V, V1>(IDictionary<K, V> dict, Fn<V, V1> mapValue) {
      var m = new GCFreeHashMap();
      foreach (var kv in dict) m.map.put(kv.Key, mapValue(kv.Value));
      return m;
    }
  }
}
