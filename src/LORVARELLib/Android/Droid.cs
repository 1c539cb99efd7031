using UnityEngine;

namespace com.beltelor.LORVARELLib.Android {
  // Short forms of Unity's Java bridge calls: j = java, c = call, s = static, g = get, o = object.
  public static class Droid {
    public static AndroidJavaClass jc(string className) => new AndroidJavaClass(className);
    public static AndroidJavaClass javaClass(string className) => jc(className);
    public static AndroidJavaObject jo(string className, params object[] args) => new AndroidJavaObject(className, args);
    public static AndroidJavaObject javaObject(string className, params object[] args) => jo(className, args);

    public static A c<A>(this AndroidJavaObject obj, string method, params object[] args) => obj.Call<A>(method, args);
    // Calls a method that returns a Java object.
    public static AndroidJavaObject cjo(this AndroidJavaObject obj, string method, params object[] args) =>
      obj.Call<AndroidJavaObject>(method, args);
    // Calls a static method that returns a Java object.
    public static AndroidJavaObject csjo(this AndroidJavaClass klass, string method, params object[] args) =>
      klass.CallStatic<AndroidJavaObject>(method, args);
    public static AndroidJavaObject callStaticJavaObject(this AndroidJavaClass klass, string method, params object[] args) =>
      klass.csjo(method, args);
    // Reads a static field that holds a Java object.
    public static AndroidJavaObject gsjo(this AndroidJavaClass klass, string field) => klass.GetStatic<AndroidJavaObject>(field);
  }
}
