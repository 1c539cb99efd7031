/*
 * Creates an empty Java HashMap; put discards the previous value that Java returns.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.java.util {
  // java.util.HashMap
  public class HashMap : Binding {
    public HashMap() : base(new AndroidJavaObject("java.util.HashMap")) {}

    public void put(object key, object value) => java.cjo("put", key, value)?.Dispose();
  }
}
