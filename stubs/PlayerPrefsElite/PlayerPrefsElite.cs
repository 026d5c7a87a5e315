// Stand-in for PlayerPrefs Elite (global namespace): values kept in UnityEngine.PlayerPrefs, each with a
// SHA-256 checksum under a companion key that Verify* checks, and strings encrypted with AES.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class PlayerPrefsElite
{
    const string Secret = "WispPlayerPrefsElite.StandIn.Secret";
    const string ChecksumSuffix = "__ppe_checksum";

    static string Checksum(string type, string key, string value)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(Secret + "\n" + type + "\n" + key + "\n" + value));
        return Convert.ToBase64String(bytes);
    }

    static void Sign(string type, string key, string value) => PlayerPrefs.SetString(key + ChecksumSuffix, Checksum(type, key, value));

    static bool Verify(string type, string key, string value) =>
        PlayerPrefs.HasKey(key) && PlayerPrefs.HasKey(key + ChecksumSuffix)
        && PlayerPrefs.GetString(key + ChecksumSuffix, null) == Checksum(type, key, value);

    static string Text(int value) => value.ToString(CultureInfo.InvariantCulture);
    static string Text(float value) => value.ToString("R", CultureInfo.InvariantCulture);

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        Sign("int", key, Text(value));
    }

    public static int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);
    public static bool VerifyInt(string key) => Verify("int", key, Text(PlayerPrefs.GetInt(key)));

    public static float GetFloat(string key, float defaultValue = 0f) => PlayerPrefs.GetFloat(key, defaultValue);
    public static bool VerifyFloat(string key) => Verify("float", key, Text(PlayerPrefs.GetFloat(key)));

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value ?? string.Empty);
        Sign("string", key, value ?? string.Empty);
    }

    public static string GetString(string key, string defaultValue = "") => PlayerPrefs.GetString(key, defaultValue);
    public static bool VerifyString(string key) => Verify("string", key, PlayerPrefs.GetString(key, null));

    /// <summary>Kept as a PlayerPrefs int, 1 or 0.</summary>
    public static void SetBoolean(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        Sign("bool", key, value ? "1" : "0");
    }

    public static bool GetBoolean(string key, bool defaultValue = false) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    public static bool VerifyBoolean(string key) => Verify("bool", key, Text(PlayerPrefs.GetInt(key)));

    /// <summary>Kept as a PlayerPrefs string, the numbers joined by '|'.</summary>
    public static void SetIntArray(string key, int[] values)
    {
        string joined = string.Join("|", (values ?? new int[0]).Select(Text));
        PlayerPrefs.SetString(key, joined);
        Sign("array", key, joined);
    }

    public static int[] GetIntArray(string key)
    {
        string joined = PlayerPrefs.GetString(key, string.Empty);
        return joined.Length == 0 ? new int[0] : joined.Split('|').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
    }

    public static bool VerifyArray(string key) => Verify("array", key, PlayerPrefs.GetString(key, null));

    /// <summary>AES-256-CBC under a key derived from the stand-in's secret; a random IV leads the base64 text.</summary>
    public static string EncryptString(string plainText)
    {
        if (plainText == null) throw new ArgumentNullException(nameof(plainText));
        using var aes = Aes.Create();
        aes.Key = DerivedKey();
        aes.GenerateIV();
        using var output = new MemoryStream();
        output.Write(aes.IV, 0, aes.IV.Length);
        using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
        {
            var bytes = Encoding.UTF8.GetBytes(plainText);
            crypto.Write(bytes, 0, bytes.Length);
        }
        return Convert.ToBase64String(output.ToArray());
    }

    /// <summary>Throws on text that is not base64 or was not made by EncryptString.</summary>
    public static string DecryptString(string cipherText)
    {
        if (cipherText == null) throw new ArgumentNullException(nameof(cipherText));
        var data = Convert.FromBase64String(cipherText);
        if (data.Length < 32 || data.Length % 16 != 0) throw new CryptographicException("The text is not an encrypted string.");
        using var aes = Aes.Create();
        aes.Key = DerivedKey();
        aes.IV = data.Take(16).ToArray();
        using var decryptor = aes.CreateDecryptor();
        var plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
        return Encoding.UTF8.GetString(plain);
    }

    static byte[] derivedKey;

    static byte[] DerivedKey() => derivedKey ??=
        Rfc2898DeriveBytes.Pbkdf2(Secret, Encoding.UTF8.GetBytes("PlayerPrefsElite"), 10000, HashAlgorithmName.SHA256, 32);
}
