/*
 * Turns secret strings into Base64 text over their UTF-8 bytes and back, so Decode(Encode(s))
 * gives back s for any non-null string.
 */
using System.Text;

namespace VelbeTec.Platform.Application.Functions;

public static class SecretValueCipher
{
    public static string Encode(string plaintext)
    {
        return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(plaintext));
    }

    public static string Decode(string cipher)
    {
        try
        {
            var bytes = System.Convert.FromBase64String(cipher);
            return Encoding.UTF8.GetString(bytes);
        }
        catch (System.FormatException formatException)
        {
            // Malformed Base64 comes out as InvalidOperationException, with the FormatException
            // kept as its inner exception.
            throw new System.InvalidOperationException(
                "secret value cipher cannot be materialized",
                formatException);
        }
    }
}
