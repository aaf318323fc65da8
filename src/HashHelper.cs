/*
 * Produces random strings and hex digests of UTF-8 text. The three public hash methods share one
 * path. HashToHex gets the MD5, SHA-1 or SHA-256 digest from ComputeHash and turns it into hex
 * through BytesToHex. It returns null on any exception, so the caller falls back to its default
 * value.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using libmpv.Extensions;

public sealed partial class HashHelper
{
    private static readonly Random random = new Random();

    /// <summary>
    /// A zero length gives an empty string. An empty chars with a positive length throws,
    /// because chars[0] is out of range.
    /// </summary>
    public static string GenerateRandomString(int length, string chars)
    {
        var result = new char[length];

        for (var i = 0; i < result.Length; i++)
            result[i] = chars[random.Next(chars.Length)];

        return new string(result);
    }

    public static string Md5Hex(string str, int length, char charactersCase, string defaultValue)
    {
        // Null or empty input, or a failed hash, yields defaultValue. A positive length goes to
        // UnsafeSubstring from index 0, while zero or a negative length returns the whole hex
        // string, which is 32 characters for MD5.
        return !str.IsNullOrEmpty() && HashToHex(str, charactersCase, HashKind.MD5) is string hex
            ? length > 0 ? hex.UnsafeSubstring(0, length) : hex
            : defaultValue;
    }

    public static string Sha1Hex(string str, int length, char charactersCase, string defaultValue)
    {
        return !str.IsNullOrEmpty() && HashToHex(str, charactersCase, HashKind.SHA1) is string hex
            ? length > 0 ? hex.UnsafeSubstring(0, length) : hex
            : defaultValue;
    }

    public static string Sha256Hex(string str, int length, char charactersCase, string defaultValue)
    {
        return !str.IsNullOrEmpty() && HashToHex(str, charactersCase, HashKind.SHA256) is string hex
            ? length > 0 ? hex.UnsafeSubstring(0, length) : hex
            : defaultValue;
    }

    private static byte[] ComputeHash(string str, HashKind hashType)
    {
        var bytes = Encoding.UTF8.GetBytes(str);

        switch (hashType)
        {
            case HashKind.MD5:
                using (var md5 = MD5.Create())
                    return md5.ComputeHash(bytes);
            case HashKind.SHA1:
                using (var sha1 = SHA1.Create())
                    return sha1.ComputeHash(bytes);
            case HashKind.SHA256:
                using (var sha256 = SHA256.Create())
                    return sha256.ComputeHash(bytes);
            // Any other kind falls through to the raw UTF-8 bytes, unhashed.
            default:
                return bytes;
        }
    }

    private static string HashToHex(string str, char charactersCase, HashKind hashType)
    {
        try
        {
            var hash = ComputeHash(str, hashType);

            return BytesToHex(hash, 0, hash.Length, charactersCase);
        }
        catch
        {
            return null;
        }
    }

    public static string BytesToHex(byte[] bytes, int start, int length, char charactersCase)
    {
        // Each byte becomes two hex characters, read from start onward, so start plus length must
        // stay within the array.
        var charLength = length * 2;
        var chars = new char[charLength];

        int b, pos = start;
        for (b = 0; b < charLength; b += 2)
        {
            var d = bytes[pos++];
            // The high nibble comes first, so 0xAB gives 10 then 11, which become "ab" with 'a'.
            chars[b] = ToHexChar(d >> 4 & 15, charactersCase);
            chars[b + 1] = ToHexChar(d & 15, charactersCase);
        }

        return new string(chars, 0, b);
    }

    /// <summary>
    /// Values 0 to 9 map to '0' to '9' through code 48. Values 10 to 15 are offset from
    /// charactersCase, so 'A' gives uppercase letters and 'a' gives lowercase.
    /// </summary>
    private static char ToHexChar(int c, char charactersCase) =>
        c <= 9 ? (char)(c + 48) : (char)(c - 10 + charactersCase);
}
