using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class TypeExts {
    // Instance fields of the type and of all its base types, private ones included.
    public static IEnumerable<FieldInfo> getAllFields(this Type type) {
      const BindingFlags flags =
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
      for (var t = type; t != null; t = t.BaseType)
        foreach (var field in t.GetFields(flags)) yield return field;
    }

    // Whether Unity would serialize the field.
    public static bool isSerializable(this FieldInfo field) =>
      (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
      && !field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly && !field.IsLiteral;

    // Whether GetComponent can return a value of this type.
    public static bool canBeUnityComponent(this Type type) =>
      type.IsInterface || typeof(Component).IsAssignableFrom(type);
  }
}
