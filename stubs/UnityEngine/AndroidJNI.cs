// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy) over the C# fakes in stubs/Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public delegate void AndroidJavaRunnable();

  public class AndroidJavaException : Exception {
    public AndroidJavaException(string message) : base(message) {}
  }

  // Java class name → fake C# class: `a.b.C$D` is `Android.a.b.C+D`.
  static class AndroidFakes {
    internal static Type resolve(string javaName) => typeof(AndroidFakes).Assembly.GetType("Android." + javaName.Replace('$', '+'))
      ?? throw new AndroidJavaException($"java.lang.ClassNotFoundException: {javaName}");

    const BindingFlags Instance = BindingFlags.Public | BindingFlags.Instance, Static = BindingFlags.Public | BindingFlags.Static;
    internal static BindingFlags flags(bool isStatic) => isStatic ? Static : Instance;

    // Fits args to parameters: AndroidJavaObject ↔ fake, and primitive conversion (int → long…) on the second pass. Null if they don't fit.
    internal static object[] fit(Type[] ps, object[] args, bool loose) {
      if (ps.Length != args.Length) return null;
      var res = new object[args.Length];
      for (var i = 0; i < args.Length; i++) {
        var (p, a) = (ps[i], args[i]);
        if (a is AndroidJavaObject ajo && !p.IsInstanceOfType(a)) a = ajo.fake;
        else if (a != null && typeof(AndroidJavaObject).IsAssignableFrom(p) && !p.IsInstanceOfType(a)) a = AndroidJavaObject.wrap(a);
        if (loose && a != null && a.GetType().IsPrimitive && p.IsPrimitive && !p.IsInstanceOfType(a)) {
          try { a = Convert.ChangeType(a, p); } catch (Exception e) when (e is InvalidCastException or OverflowException) { return null; }
        }
        if (a == null ? p.IsValueType : !p.IsInstanceOfType(a)) return null;
        res[i] = a;
      }
      return res;
    }

    internal static (M, object[]) pick<M>(IEnumerable<M> candidates, object[] args) where M : MethodBase {
      var ms = candidates.ToArray();
      foreach (var loose in new[] { false, true })
        foreach (var m in ms) if (fit(m.GetParameters().Select(p => p.ParameterType).ToArray(), args, loose) is { } fitted) return (m, fitted);
      return (null, null);
    }

    internal static object invoke(MethodBase m, object target, object[] args) =>
      m is ConstructorInfo c ? c.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null)
        : m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);

    internal static T result<T>(object value) {
      if (value == null) return default;
      if (value is T t) return t;
      // A Java array: each element as the array's element type.
      if (typeof(T).IsArray && value is Array arr) {
        var res = Array.CreateInstance(typeof(T).GetElementType(), arr.Length);
        var one = typeof(AndroidFakes).GetMethod(nameof(result), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(T).GetElementType());
        for (var i = 0; i < arr.Length; i++) res.SetValue(one.Invoke(null, new[] { arr.GetValue(i) }), i);
        return (T)(object)res;
      }
      if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)AndroidJavaObject.wrap(value);
      if (value is AndroidJavaObject ajo && ajo.fake is T inner) return inner;
      return (T)Convert.ChangeType(value, typeof(T));
    }
  }

  public class AndroidJavaObject : IDisposable {
    internal object fake;
    internal Type type;

    protected AndroidJavaObject() {}
    internal static AndroidJavaObject wrap(object fake) =>
      fake as AndroidJavaObject ?? new AndroidJavaObject { fake = fake, type = fake.GetType() };

    public AndroidJavaObject(string className, params object[] args) {
      type = AndroidFakes.resolve(className);
      args ??= new object[] { null };
      var (ctor, fitted) = AndroidFakes.pick(type.GetConstructors(), args);
      if (ctor == null) throw new AndroidJavaException($"java.lang.NoSuchMethodError: {className}.<init> with {args.Length} args");
      fake = AndroidFakes.invoke(ctor, null, fitted);
    }

    object call(bool isStatic, string method, object[] args) {
      args ??= new object[] { null };
      var (m, fitted) = AndroidFakes.pick(type.GetMethods(AndroidFakes.flags(isStatic)).Where(x => x.Name == method), args);
      if (m == null) throw new AndroidJavaException($"java.lang.NoSuchMethodError: {type.FullName}.{method} with {args.Length} args");
      return AndroidFakes.invoke(m, isStatic ? null : fake, fitted);
    }

    MemberInfo member(bool isStatic, string field) =>
      (MemberInfo)type.GetField(field, AndroidFakes.flags(isStatic)) ?? type.GetProperty(field, AndroidFakes.flags(isStatic))
      ?? throw new AndroidJavaException($"java.lang.NoSuchFieldError: {type.FullName}.{field}");

    object get(bool isStatic, string field) => member(isStatic, field) switch {
      FieldInfo f => f.GetValue(isStatic ? null : fake), var p => ((PropertyInfo)p).GetValue(isStatic ? null : fake)
    };

    public void Call(string methodName, params object[] args) => call(false, methodName, args);
    public T Call<T>(string methodName, params object[] args) => AndroidFakes.result<T>(call(false, methodName, args));
    public void CallStatic(string methodName, params object[] args) => call(true, methodName, args);
    public T CallStatic<T>(string methodName, params object[] args) => AndroidFakes.result<T>(call(true, methodName, args));
    /// <summary>
    /// Falls back to a C# property of that name when no field has it, whereas Unity's Get reads
    /// only Java fields.
    /// </summary>
    public T Get<T>(string fieldName) => AndroidFakes.result<T>(get(false, fieldName));
    public T GetStatic<T>(string fieldName) => AndroidFakes.result<T>(get(true, fieldName));
    /// <summary>
    /// Releases nothing in this stub, whereas Unity's Dispose frees the JNI reference to the Java
    /// object.
    /// </summary>
    public void Dispose() {}
  }

  public class AndroidJavaClass : AndroidJavaObject {
    public AndroidJavaClass(string className) { type = AndroidFakes.resolve(className); fake = type; }
    internal AndroidJavaClass(Type type) { this.type = type; fake = type; }
  }

  public class AndroidJavaProxy {
    // The Java side calls it by method name: a Java interface needs no fake of its own.
    public AndroidJavaProxy(string javaInterface) {}

    public virtual AndroidJavaObject Invoke(string methodName, object[] args) {
      const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
      var ms = new List<MethodInfo>();  // most-derived first, private methods of base classes included
      for (var t = GetType(); t != typeof(AndroidJavaProxy); t = t.BaseType) ms.AddRange(t.GetMethods(all).Where(x => x.Name == methodName));
      var (m, fitted) = AndroidFakes.pick(ms, args ?? new object[0]);
      if (m == null) throw new Exception($"No such proxy method: {GetType()}.{methodName} with {args?.Length ?? 0} args");
      return AndroidFakes.result<AndroidJavaObject>(AndroidFakes.invoke(m, this, fitted));
    }
  }
}
