/*
 * Ties PlayerPrefs keys to observable values. PrefValStorage reads a key's value once, when the
 * PrefVal is made, and gives the PrefVal a write action for that key. Every later assignment goes
 * through that action and, if asked, PlayerPrefs.Save, before the in-memory RxRef that subscribers
 * watch takes the value. Booleans and ints use PlayerPrefs' int slots. Other types are serialized
 * with an ISerializedRW and stored as base64 strings.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  // A value kept in PlayerPrefs, observable as it changes.
  public class PrefVal<A> : IRxRef<A>, Ref<A> {
    readonly RxRef<A> rx;
    readonly Act<A> write;
    readonly bool saveOnEveryWrite;

    public PrefVal(A current, Act<A> write, bool saveOnEveryWrite) {
      rx = new RxRef<A>(current);
      this.write = write;
      this.saveOnEveryWrite = saveOnEveryWrite;
    }

    public A value {
      get { return rx.value; }
      // Storage is written first, so the stored value is already set when rx takes the new value.
      // Without saveOnEveryWrite, the change stays unsaved until PlayerPrefs is saved elsewhere.
      set {
        write(value);
        if (saveOnEveryWrite) PlayerPrefs.Save();
        rx.value = value;
      }
    }

    public Subscription subscribe(Act<A> onEvent) => rx.subscribe(onEvent);

    public override string ToString() => $"PrefVal({value})";
  }

  public static class PrefVal {
    public static readonly PrefValStorage player = new PrefValStorage();
  }

  public class PrefValStorage {
    // A value kept in step with a server (a purchase) is saved on every write.
    public PrefVal<bool> boolean(string key, bool defaultVal = false, bool syncedWithServer = true) =>
      new PrefVal<bool>(
        PlayerPrefs.GetInt(key, defaultVal ? 1 : 0) != 0, v => PlayerPrefs.SetInt(key, v ? 1 : 0), syncedWithServer
      );

    public PrefVal<int> integer(string key, int defaultVal = 0, bool saveOnEveryWrite = true) =>
      new PrefVal<int>(PlayerPrefs.GetInt(key, defaultVal), v => PlayerPrefs.SetInt(key, v), saveOnEveryWrite);

    // Kept as the base64 of its serialized bytes; a value that can't be read gives the default.
    public PrefVal<A> custom<A>(string key, A defaultVal, ISerializedRW<A> rw, bool saveOnEveryWrite = true) {
      // The default is kept when the key is absent, when the stored text isn't valid base64
      // (FromBase64String throws FormatException) or when deserialize gives None.
      var current = defaultVal;
      if (PlayerPrefs.HasKey(key)) {
        try {
          // deserialize returns an Option, and the loop body runs only for Some.
          foreach (var info in rw.deserialize(Convert.FromBase64String(PlayerPrefs.GetString(key)), 0)) current = info.value;
        }
        catch (FormatException) {}
      }
      // Each write serializes the whole value again and replaces the stored string.
      return new PrefVal<A>(current, v => PlayerPrefs.SetString(key, Convert.ToBase64String(rw.serialize(v))), saveOnEveryWrite);
    }

    public PrefVal<A> create<A>(string key, A defaultVal, PrefValRW<A> rw, bool saveOnEveryWrite = true) =>
      custom(key, defaultVal, rw.rw, saveOnEveryWrite);

    /// <summary>
    /// Starts from the empty set. Stored items follow the set's enumeration order.
    /// </summary>
    public PrefVal<ImmutableHashSet<A>> hashSet<A>(string key, ISerializedRW<A> rw, bool saveOnEveryWrite = true) =>
      custom(key, ImmutableHashSet<A>.Empty, SerializedRW.hashSet(rw), saveOnEveryWrite);
  }

  // How a PrefVal keeps its value.
  public class PrefValRW<A> {
    public readonly ISerializedRW<A> rw;
    public PrefValRW(ISerializedRW<A> rw) { this.rw = rw; }
  }

  public static class PrefValRW {
    public static PrefValRW<Option<A>> opt<A>(ISerializedRW<A> rw) => new PrefValRW<Option<A>>(SerializedRW.opt(rw));
  }
}
