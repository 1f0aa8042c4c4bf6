/*
 * Holds a flat key-value configuration read from a JSON object, with typed lookups that fall back
 * to a default, merges that overwrite, serialization back to JSON and a part-by-part version
 * comparison. JSON strings, booleans and numbers are stored as plain CLR values, while other
 * values stay as JsonData.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class Config
{
    private Dictionary<string, object> mValues = new Dictionary<string, object>();

    public Config()
    {
    }

    /// <summary>
    /// Strings, booleans and numbers become string, bool, int, long or double, tested in that
    /// order. Any other value, such as a nested object or an array, is kept as its JsonData, and a
    /// null entry is stored as null.
    /// </summary>
    public Config(JsonData jd)
    {
        foreach (string key in jd.Keys)
        {
            JsonData v = jd[key];
            object value = v;
            if (v == null || v.IsString)
            {
                value = v == null ? null : (string)v;
            }
            else if (v.IsBoolean)
            {
                value = (bool)v;
            }
            else if (v.IsInt)
            {
                value = (int)v;
            }
            else if (v.IsLong)
            {
                value = (long)v;
            }
            else if (v.IsDouble)
            {
                value = (double)v;
            }
            mValues[key] = value;
        }
    }

    public string version
    {
        // Gives an empty string when the key is missing or does not hold a string.
        get { return Get<string>("version", string.Empty); }
    }

    public T Get<T>(string key)
    {
        return Get<T>(key, default(T));
    }

    public T Get<T>(string key, T defaultValue)
    {
        object value;
        // The is-check does not convert: a number stored as int is not returned by Get<long>, and
        // a stored null always gives the default.
        if (mValues.TryGetValue(key, out value) && value is T)
        {
            return (T)value;
        }
        return defaultValue;
    }

    public void Add(string key, object value)
    {
        mValues[key] = value;
    }

    /// <summary>
    /// Keys in other overwrite keys of the same name here, and keys found only in this config stay.
    /// </summary>
    public void Merge(Config other)
    {
        foreach (KeyValuePair<string, object> kv in other.mValues)
        {
            mValues[kv.Key] = kv.Value;
        }
    }

    public string ToJson()
    {
        return JsonMapper.ToJson(mValues);
    }

    // 逐段比较版本号: 1.0.10 高于 1.0.9
    public static int CompareVersion(string a, string b)
    {
        // Missing parts count as 0, and so do parts that do not parse, so "1.0" equals "1.0.0".
        // Comparing "1.2" with "1.10" tests 2 against 10 in the second part and gives -1.
        string[] pa = a.Split('.');
        string[] pb = b.Split('.');
        for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
        {
            int va = 0;
            int vb = 0;
            if (i < pa.Length)
            {
                int.TryParse(pa[i], out va);
            }
            if (i < pb.Length)
            {
                int.TryParse(pb[i], out vb);
            }
            if (va != vb)
            {
                return va < vb ? -1 : 1;
            }
        }
        return 0;
    }
}
