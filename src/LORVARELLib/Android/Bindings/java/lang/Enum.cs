/*
 * Reads constants of a Java enum class and wraps each in a C# type. EnumBuilder.a opens the class
 * once; each call of the builder's a reads the named static field and passes it to create, whose
 * result is returned.
 */
using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.java.lang {
  // java.lang.Enum: a constant of a Java enum.
  public class Enum : Binding {
    public Enum(AndroidJavaObject java) : base(java) {}
  }

  public static class EnumBuilder {
    public static EnumBuilder<T> a<T>(string javaClass, Fn<AndroidJavaObject, T> create) =>
      new EnumBuilder<T>(new AndroidJavaClass(javaClass), create);
  }

  // Reads the constants of one Java enum class.
  public class EnumBuilder<T> {
    readonly AndroidJavaClass klass;
    readonly Fn<AndroidJavaObject, T> create;

    public EnumBuilder(AndroidJavaClass klass, Fn<AndroidJavaObject, T> create) {
      this.klass = klass;
      this.create = create;
    }

    public T a(string constName) => create(klass.GetStatic<AndroidJavaObject>(constName));
  }
}
