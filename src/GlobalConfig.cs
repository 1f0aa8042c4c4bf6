/*
 * Keeps one process-wide Config that starts empty. Each Merge, whether from JSON text or from a
 * Config, overwrites the keys it brings and keeps the rest, and lookups read the merged result.
 */
using LitJson;

public static class GlobalConfig
{
    private static Config mConfig = new Config();

    public static string version
    {
        get { return mConfig.version; }
    }

    public static void Merge(string json)
    {
        Merge(new Config(JsonMapper.ToObject(json)));
    }

    public static void Merge(Config config)
    {
        mConfig.Merge(config);
    }

    public static T Get<T>(string key, T defaultValue)
    {
        return mConfig.Get<T>(key, defaultValue);
    }
}
