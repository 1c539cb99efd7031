/*
 * Builds binary readers and writers from small parts. Lambda wraps a pair of functions and rejects
 * a start index outside 0 to bytes.Length. Fixed-size primitives, length-prefixed strings and tag
 * bytes are combined by map, mapTry, and, opt, oneOf and the collection readers. Each read returns
 * the value with the number of bytes it used, and the combinators add these up so that the next
 * part is read right after the previous one. A part that can't be read makes the whole read None.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Data {
  /// <summary>
  /// bytesRead counts the bytes this value took from startIndex, so a caller continues at
  /// startIndex + bytesRead.
  /// </summary>
  public struct DeserializeInfo<A> {
    public readonly A value;
    public readonly int bytesRead;

    public DeserializeInfo(A value, int bytesRead) {
      this.value = value;
      this.bytesRead = bytesRead;
    }
  }

  // Turns values into bytes and back.
  public interface ISerializedRW<A> {
    byte[] serialize(A a);
    Option<DeserializeInfo<A>> deserialize(byte[] bytes, int startIndex);
  }

  public static class SerializedRW {
    class Lambda<A> : ISerializedRW<A> {
      readonly Fn<A, byte[]> ser;
      readonly Fn<byte[], int, Option<DeserializeInfo<A>>> deser;

      public Lambda(Fn<A, byte[]> ser, Fn<byte[], int, Option<DeserializeInfo<A>>> deser) {
        this.ser = ser;
        this.deser = deser;
      }

      public byte[] serialize(A a) => ser(a);
      public Option<DeserializeInfo<A>> deserialize(byte[] bytes, int startIndex) =>
        startIndex < 0 || startIndex > bytes.Length ? Option<DeserializeInfo<A>>.None : deser(bytes, startIndex);
    }

    /// <summary>
    /// Four bytes in BitConverter's machine byte order. A read that needs bytes past the end gives
    /// None.
    /// </summary>
    public static readonly ISerializedRW<int> integer = new Lambda<int>(
      BitConverter.GetBytes,
      (bytes, i) => i + 4 <= bytes.Length
        ? new DeserializeInfo<int>(BitConverter.ToInt32(bytes, i), 4).some() : Option<DeserializeInfo<int>>.None
    );

    public static readonly ISerializedRW<byte> byte_ = new Lambda<byte>(
      b => new[] { b },
      (bytes, i) => i < bytes.Length ? new DeserializeInfo<byte>(bytes[i], 1).some() : Option<DeserializeInfo<byte>>.None
    );

    public static readonly ISerializedRW<ushort> uShort = new Lambda<ushort>(
      BitConverter.GetBytes,
      (bytes, i) => i + 2 <= bytes.Length
        ? new DeserializeInfo<ushort>(BitConverter.ToUInt16(bytes, i), 2).some() : Option<DeserializeInfo<ushort>>.None
    );

    // A value that the mapper gives None for can't be read.
    public static ISerializedRW<B> map<A, B>(this ISerializedRW<A> rw, Fn<A, Option<B>> mapper, Fn<B, A> comapper) => new Lambda<B>(
      b => rw.serialize(comapper(b)),
      (bytes, i) => rw.deserialize(bytes, i).flatMap(info => mapper(info.value).map(b => new DeserializeInfo<B>(b, info.bytesRead)))
    );

    // A value read by the mapper; one it throws on can't be read.
    public static ISerializedRW<B> mapTry<A, B>(ISerializedRW<A> rw, Fn<A, B> mapper, Fn<B, A> comapper) => new Lambda<B>(
      b => rw.serialize(comapper(b)),
      (bytes, i) => rw.deserialize(bytes, i).flatMap(info => {
        // Any exception from the mapper, e.g. new Uri on a malformed string, becomes None.
        // bytesRead is that of the inner value.
        try { return new DeserializeInfo<B>(mapper(info.value), info.bytesRead).some(); }
        catch (Exception) { return Option<DeserializeInfo<B>>.None; }
      })
    );

    // Length-prefixed UTF-8; null has the length -1.
    public static readonly ISerializedRW<string> str = new Lambda<string>(
      s => {
        // Writes only the four length bytes, so null and "" differ: "" writes length 0.
        if (s == null) return integer.serialize(-1);
        var utf8 = Encoding.UTF8.GetBytes(s);
        // "hi" becomes length 2 followed by its two UTF-8 bytes, six bytes in all.
        return integer.serialize(utf8.Length).Concat(utf8).ToArray();
      },
      (bytes, i) => integer.deserialize(bytes, i).flatMap(len =>
        len.value == -1 ? new DeserializeInfo<string>(null, 4).some()
        : len.value >= 0 && i + 4 + len.value <= bytes.Length
          ? new DeserializeInfo<string>(Encoding.UTF8.GetString(bytes, i + 4, len.value), 4 + len.value).some()
          : Option<DeserializeInfo<string>>.None
      )
    );

    /// <summary>
    /// Eight bytes from DateTime.ToBinary, which keeps the Kind along with the ticks.
    /// </summary>
    public static readonly ISerializedRW<DateTime> dateTime = new Lambda<DateTime>(
      d => BitConverter.GetBytes(d.ToBinary()),
      (bytes, i) => i + 8 <= bytes.Length
        ? new DeserializeInfo<DateTime>(DateTime.FromBinary(BitConverter.ToInt64(bytes, i)), 8).some()
        : Option<DeserializeInfo<DateTime>>.None
    );

    // One byte telling whether a value follows.
    public static ISerializedRW<Option<A>> opt<A>(ISerializedRW<A> rw) => new Lambda<Option<A>>(
      o => o.fold(() => new byte[] { 0 }, a => new byte[] { 1 }.Concat(rw.serialize(a)).ToArray()),
      (bytes, i) => {
        // The tag byte must exist. 0 means None, and any other byte value is read as Some.
        if (i >= bytes.Length) return Option<DeserializeInfo<Option<A>>>.None;
        if (bytes[i] == 0) return new DeserializeInfo<Option<A>>(Option<A>.None, 1).some();
        // One is added for the tag byte, so Some of an int reads 5 bytes.
        return rw.deserialize(bytes, i + 1).map(info => new DeserializeInfo<Option<A>>(info.value.some(), info.bytesRead + 1));
      }
    );

    /// <summary>
    /// Writes a then b back to back. b is read at i plus the bytes a used, and a failure in either
    /// gives None.
    /// </summary>
    public static ISerializedRW<C> and<A, B, C>(
      ISerializedRW<A> aRW, ISerializedRW<B> bRW, Fn<A, B, C> mapper, Fn<C, A> getA, Fn<C, B> getB
    ) => new Lambda<C>(
      c => aRW.serialize(getA(c)).Concat(bRW.serialize(getB(c))).ToArray(),
      (bytes, i) => aRW.deserialize(bytes, i).flatMap(a =>
        bRW.deserialize(bytes, i + a.bytesRead).map(b =>
          new DeserializeInfo<C>(mapper(a.value, b.value), a.bytesRead + b.bytesRead)
        )
      )
    );

    /// <summary>
    /// Nests as ((a, b), c), which writes the same bytes as a, b and c in sequence.
    /// </summary>
    public static ISerializedRW<D> and<A, B, C, D>(
      ISerializedRW<A> aRW, ISerializedRW<B> bRW, ISerializedRW<C> cRW, Fn<A, B, C, D> mapper,
      Fn<D, A> getA, Fn<D, B> getB, Fn<D, C> getC
    ) => and(
      and(aRW, bRW, (a, b) => new Tpl<A, B>(a, b), t => t._1, t => t._2), cRW,
      (ab, c) => mapper(ab._1, ab._2, c), d => new Tpl<A, B>(getA(d), getB(d)), getC
    );

    public static ISerializedRW<Tpl<A, B>> tpl<A, B>(ISerializedRW<A> aRW, ISerializedRW<B> bRW) =>
      and(aRW, bRW, (a, b) => new Tpl<A, B>(a, b), t => t._1, t => t._2);

    // A type with a single value: no bytes.
    public static ISerializedRW<A> unitType<A>() where A : struct => new Lambda<A>(
      a => new byte[0], (bytes, i) => new DeserializeInfo<A>(default(A), 0).some()
    );

    // One byte telling which, then the value.
    public static ISerializedRW<OneOf<A, B, C>> oneOf<A, B, C>(ISerializedRW<A> aRW, ISerializedRW<B> bRW, ISerializedRW<C> cRW) =>
      new Lambda<OneOf<A, B, C>>(
        o => o.fold(a => new byte[] { 0 }.Concat(aRW.serialize(a)), b => new byte[] { 1 }.Concat(bRW.serialize(b)), c => new byte[] { 2 }.Concat(cRW.serialize(c))).ToArray(),
        (bytes, i) => {
          // The tag byte must exist. 0, 1 and 2 select A, B and C, and any other tag gives None.
          if (i >= bytes.Length) return Option<DeserializeInfo<OneOf<A, B, C>>>.None;
          // Adds one to bytesRead for the tag byte.
          DeserializeInfo<OneOf<A, B, C>> tagged<X>(DeserializeInfo<X> info, Fn<X, OneOf<A, B, C>> f) =>
            new DeserializeInfo<OneOf<A, B, C>>(f(info.value), info.bytesRead + 1);
          switch (bytes[i]) {
            case 0: return aRW.deserialize(bytes, i + 1).map(info => tagged(info, a => new OneOf<A, B, C>(a)));
            case 1: return bRW.deserialize(bytes, i + 1).map(info => tagged(info, b => new OneOf<A, B, C>(b)));
            case 2: return cRW.deserialize(bytes, i + 1).map(info => tagged(info, c => new OneOf<A, B, C>(c)));
            default: return Option<DeserializeInfo<OneOf<A, B, C>>>.None;
          }
        }
      );

    /// <summary>
    /// A four-byte count, then each item's bytes in array order.
    /// </summary>
    public static ISerializedRW<ImmutableArray<A>> immutableArray<A>(ISerializedRW<A> rw) => new Lambda<ImmutableArray<A>>(
      arr => integer.serialize(arr.Length).Concat(arr.SelectMany(rw.serialize)).ToArray(),
      (bytes, i) => hashSetOrArray(rw, bytes, i, items => items.ToImmutableArray())
    );

    // A count, then the items.
    public static ISerializedRW<ImmutableHashSet<A>> hashSet<A>(ISerializedRW<A> rw) => new Lambda<ImmutableHashSet<A>>(
      set => integer.serialize(set.Count).Concat(set.SelectMany(rw.serialize)).ToArray(),
      (bytes, i) => hashSetOrArray(rw, bytes, i, items => items.ToImmutableHashSet())
    );

    /// <summary>
    /// Reads the count, then each item right after the one before; bytesRead includes the four
    /// count bytes. A zero or negative count gives an empty collection, and any unreadable item
    /// makes the whole read None. Duplicates collapse when collect builds a hash set.
    /// </summary>
    static Option<DeserializeInfo<C>> hashSetOrArray<A, C>(ISerializedRW<A> rw, byte[] bytes, int i, Fn<List<A>, C> collect) =>
      integer.deserialize(bytes, i).flatMap(count => {
        var items = new List<A>();
        var read = count.bytesRead;
        for (var n = 0; n < count.value; n++) {
          var item = rw.deserialize(bytes, i + read);
          if (item.isNone) return Option<DeserializeInfo<C>>.None;
          items.Add(item.get.value);
          read += item.get.bytesRead;
        }
        return new DeserializeInfo<C>(collect(items), read).some();
      });
  }
}
