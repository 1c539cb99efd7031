using System.Security.Cryptography;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.Cryptography {
  public static class CryptUtil {
    /// <summary>
    /// Copies 256 bytes from offset 33 as the modulus and 3 bytes from offset 291 as the exponent.
    /// publicKey needs at least 294 bytes, or indexing throws IndexOutOfRangeException.
    /// </summary>
    public static RSAParameters GetRsaParameters_2048_Bit_PKCS1_v1_5 (byte[] publicKey) {
      var rsaParameters = new RSAParameters();
      const int startPosition_modulus = 33;
      const int startPosition_exponent = 291;
      const int bytes_modulus = 256;
      const int bytes_exponent = 3;

      var modulus = new byte[bytes_modulus];
      for (var i = 0; i < bytes_modulus; i++) {
        modulus[i] = publicKey[startPosition_modulus + i];
      }

      var exponent = new byte[bytes_exponent];
      for (var i = 0; i < bytes_exponent; i++) {
        exponent[i] = publicKey[startPosition_exponent + i];
      }

      rsaParameters.Modulus = modulus;
      rsaParameters.Exponent = exponent;

      return rsaParameters;
    }

    public static bool VerifySignature_2048_Bit_PKCS1_v1_5 (
      byte[] data, byte[] signature, byte[] publicKey
    ) {
      // Hashed here from data with SHA-1, which must match the algorithm set on the deformatter
      // below. It holds raw hash bytes.
      var base64Hash = CryptoHash.calculate(data, CryptoHash.Kind.SHA1).bytes;

      // create RSA CSP (Cryptographic Service Provider)
      // by calling the constructor of,.Net RSACryptoServiceProvider class.
      // The parameter which you pass to constructor is ,key size in bits
      var rsa = new RSACryptoServiceProvider(2048);

      // Get modulus and exponent from X509 public key certificate and import RSA parameters.
      var rsaParams = GetRsaParameters_2048_Bit_PKCS1_v1_5(publicKey);
      rsa.ImportParameters(rsaParams);

      // Create the deformater object using the RSA object we just created.
      var f = new RSAPKCS1SignatureDeformatter(rsa);

      // We pass hash object to the signature formatter class so that
      // it can extract ASN.1  structure from the hash and able to verify signature.
      f.SetHashAlgorithm("SHA1");

      // Verify the hash and the signature.
      // If they verify to true then we have a winner.
      // It will  employ a SHA-1 algorithm and the RSA algorithm for public-key encryption.
      // For security, this hash must be independently generated on the
      // client side (i.e., we can't have our caller pass a 20-byte hash for us to check).
      var verified = f.VerifySignature(base64Hash.internalArray(), signature);
      // Disposed before returning, since the provider holds key resources.
      rsa.Dispose();
      return verified;
    }
  }
}
