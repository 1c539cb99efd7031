/*
 * Wraps a digest as immutable bytes. calculate hashes UTF-8 text or raw bytes with MD5, SHA-1,
 * SHA-256 or HMAC-MD5, and the HMAC kind is keyed with crunchyKey. asString and ToString both
 * render the digest as lowercase hex. The extension methods let callers write
 * data.calculate(kind).
 */
using System;
using System.Linq;
using System.Collections.Immutable;
using System.Security.Cryptography;
using System.Text;
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.Cryptography {
  public struct CryptoHash : IStr {
    public enum Kind { MD5, SHA1, SHA256, HmacMd5 }

    // Shared secret between the SDK and the Crunchy collector, used by Kind.HmacMd5.
    public static readonly ImmutableArray<byte> crunchyKey = ImmutableArray.Create<byte>(
      0x4c, 0x9e, 0x21, 0xd7, 0x3a, 0xf0, 0x85, 0x6b, 0x12, 0xc4, 0x5e, 0xa9, 0x07, 0xbd, 0x63, 0x38
    );

    public readonly ImmutableArray<byte> bytes;

    public CryptoHash(ImmutableArray<byte> bytes) { this.bytes = bytes; }

    public static CryptoHash calculate(string data, Kind kind) =>
      calculate(Encoding.UTF8.GetBytes(data), kind);

    /// <summary>
    /// Any value outside the four kinds, for example one cast from an int, throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static CryptoHash calculate(byte[] data, Kind kind) {
      switch (kind) {
        case Kind.MD5: return calculate(data, MD5.Create());
        case Kind.SHA1: return calculate(data, SHA1.Create());
        case Kind.SHA256: return calculate(data, SHA256.Create());
        case Kind.HmacMd5: return calculate(data, new HMACMD5(crunchyKey.ToArray()));
        default: throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
      }
    }

    /// <summary>
    /// Each call gets a new algorithm instance and disposes it after one hash, so no hashing state
    /// carries over between calls.
    /// </summary>
    static CryptoHash calculate(byte[] data, HashAlgorithm algorithm) {
      using (algorithm) return new CryptoHash(ImmutableArray.Create(algorithm.ComputeHash(data)));
    }

    // Lowercase hex.
    public string asString() => BitConverter.ToString(bytes.ToArray()).Replace("-", "").ToLowerInvariant();
    /// <summary>
    /// Makes string interpolation and logs print the hex form.
    /// </summary>
    public override string ToString() => asString();
  }

  public static class CryptoHashExts {
    public static CryptoHash calculate(this string data, CryptoHash.Kind kind) => CryptoHash.calculate(data, kind);
    public static CryptoHash calculate(this byte[] data, CryptoHash.Kind kind) => CryptoHash.calculate(data, kind);
  }
}
