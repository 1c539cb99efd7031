using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.java.lang {
  // java.lang.Integer, for Java parameters that take a boxed (nullable) int.
  public class Integer : AndroidJavaObject {
    public Integer(int value) : base("java.lang.Integer", value) {}
  }

  // java.lang.Throwable
  public class Throwable : Binding {
    public Throwable(AndroidJavaObject java) : base(java) {}

    public string message => java.Call<string>("getMessage");
  }
}
