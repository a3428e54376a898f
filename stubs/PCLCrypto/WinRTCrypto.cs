// Stand-in for the PCLCrypto package (2.x API): AuthenticationService builds the PKCE code verifier
// from WinRTCrypto.CryptographicBuffer.GenerateRandom(64) and its S256 challenge with
// WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Sha256).HashData(...). The random
// bytes and the SHA-256 are real (System.Security.Cryptography); buffers are plain byte arrays.
using System;

namespace PCLCrypto
{
    public static class WinRTCrypto
    {
        public static ICryptographicBuffer CryptographicBuffer { get; } = new CryptographicBuffer();

        public static IHashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashAlgorithmProviderFactory();
    }

    /// <summary>
    /// Only Sha256 is defined in this stub. PCLCrypto's HashAlgorithm also has members such as Sha1
    /// and Sha512. OpenAlgorithm here throws NotSupportedException for any other value.
    /// </summary>
    public enum HashAlgorithm
    {
        Sha256,
    }

    public interface ICryptographicBuffer
    {
        byte[] GenerateRandom(int length);

        byte[] CreateFromByteArray(byte[] value);

        void CopyToByteArray(byte[] buffer, out byte[] value);
    }

    public interface IHashAlgorithmProviderFactory
    {
        IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm);
    }

    public interface IHashAlgorithmProvider
    {
        byte[] HashData(byte[] data);
    }

    internal class CryptographicBuffer : ICryptographicBuffer
    {
        public byte[] GenerateRandom(int length)
        {
            var bytes = new byte[length];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }

        public byte[] CreateFromByteArray(byte[] value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            return (byte[])value.Clone();
        }

        public void CopyToByteArray(byte[] buffer, out byte[] value)
        {
            value = buffer == null ? null : (byte[])buffer.Clone();
        }
    }

    internal class HashAlgorithmProviderFactory : IHashAlgorithmProviderFactory
    {
        public IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm)
        {
            if (algorithm != HashAlgorithm.Sha256)
                throw new NotSupportedException(algorithm.ToString());
            return new Sha256Provider();
        }
    }

    internal class Sha256Provider : IHashAlgorithmProvider
    {
        public byte[] HashData(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }
    }
}
