using System;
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

    public static CryptoHash calculate(byte[] data, Kind kind) {
      switch (kind) {
        case Kind.MD5: return new CryptoHash(ImmutableArray.Create(MD5.HashData(data)));
        case Kind.SHA1: return new CryptoHash(ImmutableArray.Create(SHA1.HashData(data)));
        case Kind.SHA256: return new CryptoHash(ImmutableArray.Create(SHA256.HashData(data)));
        case Kind.HmacMd5:
          return new CryptoHash(ImmutableArray.Create(HMACMD5.HashData(crunchyKey.AsSpan(), data)));
        default: throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
      }
    }

    // Lowercase hex.
    public string asString() => Convert.ToHexStringLower(bytes.AsSpan());
    public override string ToString() => asString();
  }

  public static class CryptoHashExts {
    public static CryptoHash calculate(this string data, CryptoHash.Kind kind) => CryptoHash.calculate(data, kind);
    public static CryptoHash calculate(this byte[] data, CryptoHash.Kind kind) => CryptoHash.calculate(data, kind);
  }
}
