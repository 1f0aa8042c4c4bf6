/*
 * Keeps the locally saved config file in a Config that is loaded on first use from the file under
 * GamePath.LOCAL_ROOT_PATH. Add changes it in memory only, and Serialize writes all of it back to
 * the file. The path is rebuilt on each use, but the loaded values stay cached until Destroy.
 */
using UnityEngine;
using System;
using LitJson;

public static class LocalConfig
{
    private static Config mConfig;

    private static string FilePath
    {
        get { return GamePath.LOCAL_ROOT_PATH + "/" + LoadConfig.CONFIG_FILE; }
    }

    public static Config config
    {
        get
        {
            if (mConfig == null)
            {
                mConfig = new Config();
                // A missing file, unreadable JSON or JSON that is not an object leaves the empty
                // config, and any error is only logged.
                if (System.IO.File.Exists(FilePath))
                {
                    try
                    {
                        JsonData jd = JsonMapper.ToObject(System.IO.File.ReadAllText(FilePath));
                        if (jd.IsObject)
                        {
                            mConfig = new Config(jd);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
            return mConfig;
        }
    }

    public static T Get<T>(string key, T defaultValue)
    {
        return config.Get<T>(key, defaultValue);
    }

    public static void Add(string key, object value)
    {
        config.Add(key, value);
    }

    /// <summary>
    /// Leaves an empty config rather than null, so the file is not read again.
    /// </summary>
    public static void Destroy()
    {
        mConfig = new Config();
    }

    public static bool Serialize()
    {
        try
        {
            // Replaces the file with the whole config, including values first loaded from it.
            System.IO.File.WriteAllText(FilePath, config.ToJson());
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError(string.Format("写入本地配置失败 {0}, {1}", FilePath, ex.Message));
            return false;
        }
    }
}
