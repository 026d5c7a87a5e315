/*
 * Reads values from PlayerPrefsElite, returning the stored value only when the matching Verify
 * call accepts the key, and otherwise the caller's default.
 */
using System;
using System.Collections.Generic;

public static class PPEHelper
{
    public static int ReadInt(string key, int defaultValue = 0)
    {
        if (PlayerPrefsElite.VerifyInt(key))
        {
            return PlayerPrefsElite.GetInt(key);
        }
        else
        {
            return defaultValue;
        }
    }
    public static string ReadString(string key, string defaultValue = "")
    {
        if (PlayerPrefsElite.VerifyString(key))
        {
            return PlayerPrefsElite.GetString(key);
        }
        else
        {
            return defaultValue;
        }
    }

    public static float ReadFloat(string key, float defaultValue = 0)
    {
        if (PlayerPrefsElite.VerifyFloat(key))
        {
            return PlayerPrefsElite.GetFloat(key);
        }
        else
        {
            return defaultValue;
        }
    }

    public static bool ReadBool(string key, bool defaultValue = false)
    {
        if (PlayerPrefsElite.VerifyBoolean(key))
        {
            return PlayerPrefsElite.GetBoolean(key);
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Expects the string form of a DateTime.ToBinary value; Convert.ToInt64 throws a
    /// FormatException if the stored text is not a whole number.
    /// </summary>
    public static DateTime ReadDate(string key, DateTime defaultValue)
    {
        if (PlayerPrefsElite.VerifyString(key))
        {
            string dayString = PlayerPrefsElite.GetString(key);
            return DateTime.FromBinary(Convert.ToInt64(dayString));
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// A found array is copied into a new list; the default is returned as given, which is null
    /// unless one is passed.
    /// </summary>
    public static List<int> ReadIntList(string key, List<int> defaultValue = null)
    {
        if (PlayerPrefsElite.VerifyArray(key))
        {
            return new List<int>(PlayerPrefsElite.GetIntArray(key));
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Returns the library's array directly, without copying, after the same VerifyArray check used
    /// by ReadIntList.
    /// </summary>
    public static int[] ReadIntArray(string key, int[] defaultValue = null)
    {
        if (PlayerPrefsElite.VerifyArray(key))
        {
            return PlayerPrefsElite.GetIntArray(key);
        }
        else
        {
            return defaultValue;
        }
    }


}
