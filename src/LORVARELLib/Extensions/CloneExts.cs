/*
 * Copies a Unity object through Object.Instantiate, keeping its static type.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class CloneExts {
    public static A clone<A>(this A obj) where A : Object => Object.Instantiate(obj);
  }
}
