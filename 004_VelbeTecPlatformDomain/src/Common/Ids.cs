/*
 * Builds ids like prefix_XXXXXXX from cryptographic random bytes, one alphabet character per byte.
 */
using System.Security.Cryptography;

namespace VelbeTec.Platform.Domain.Common;

/// <summary>Crockford-base32-style alphanumeric ids with a prefix.</summary>
public static class Ids
{
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

    public static string New(string prefix, int length = 7)
    {
        Span<byte> bytes = stackalloc byte[length];
        RandomNumberGenerator.Fill(bytes);
        Span<char> chars = stackalloc char[length];
        for (var i = 0; i < length; i++)
        {
            // Since 256 divides evenly by 32, every character is equally likely; byte 200 maps to
            // index 8.
            chars[i] = Alphabet[bytes[i] % Alphabet.Length];
        }
        return prefix + "_" + new string(chars);
    }
}
