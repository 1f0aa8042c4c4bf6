/*
 * xUnit tests for Config parsing and lookup, version comparison, the merge order of GlobalConfig,
 * writing LocalConfig to a redirected folder, and the timeout with retries of WWWEx against a
 * local listener. GlobalConfig, LocalConfig and GamePath are static, so these tests share their
 * state.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LitJson;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void CompareVersionComparesNumberByNumber()
    {
        Assert.True(Config.CompareVersion("1.0.10", "1.0.9") > 0);
        Assert.True(Config.CompareVersion("1.2", "1.10") < 0);
        Assert.Equal(0, Config.CompareVersion("1.0", "1.0.0"));
    }

    [Fact]
    public void GetGivesTheDefaultWhenMissingOrOfAnotherTypeAndAddReplaces()
    {
        Config config = new Config(JsonMapper.ToObject("{\"version\":\"1.0.0\",\"count\":3}"));
        Assert.Equal(3, config.Get<int>("count", 0));
        // "count" holds the int 3, so asking for a string gives the default "x" rather than a
        // conversion.
        Assert.Equal("x", config.Get<string>("count", "x"));
        // A missing key with the one-argument Get gives default(string), which is null.
        Assert.Null(config.Get<string>("client_url"));
        config.Add("dll_urls", new string[] { "a", "b" });
        config.Add("version", "2.0");
        Assert.Equal(new string[] { "a", "b" }, config.Get<string[]>("dll_urls", new string[0]));
        Assert.Equal("2.0", config.version);
    }

    [Fact]
    public void GlobalConfigTakesTheLaterValues()
    {
        GlobalConfig.Merge("{\"version\":\"1.0.0\",\"platform\":\"linux\"}");
        // The second merge overwrites version but keeps platform from the first.
        GlobalConfig.Merge(new Config(JsonMapper.ToObject("{\"version\":\"1.0.1\"}")));
        Assert.Equal("1.0.1", GlobalConfig.version);
        Assert.Equal("linux", GlobalConfig.Get<string>("platform", string.Empty));
    }

    [Fact]
    public void LocalConfigIsWrittenAndFailsWhereThereIsNoFolder()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        GamePath.LOCAL_ROOT_PATH = dir;
        // Empties the cached config so that no value from an earlier test is written.
        LocalConfig.Destroy();
        LocalConfig.Add("version", "1.0.1");
        Assert.True(LocalConfig.Serialize());
        Config written = new Config(JsonMapper.ToObject(File.ReadAllText(dir + "/" + LoadConfig.CONFIG_FILE)));
        Assert.Equal("1.0.1", written.version);
        // A path under a folder that does not exist makes WriteAllText throw, and Serialize turns
        // that into false.
        GamePath.LOCAL_ROOT_PATH = dir + "/missing";
        Assert.False(LocalConfig.Serialize());
    }

    [Fact]
    public void WWWExGivesUpWhenTheServerDoesNotAnswerInTimeAfterItsRetries()
    {
        // Port 0 picks a free port. The listener never accepts or answers, so each request waits
        // out the timeout.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        WWWEx www = new WWWEx(string.Format("http://127.0.0.1:{0}/config", ((IPEndPoint)silent.LocalEndpoint).Port), 1, 0.3f);
        Stopwatch clock = Stopwatch.StartNew();
        www.Start();
        while (!www.isDone)
        {
            Thread.Sleep(10);
        }
        Assert.NotNull(www.error);
        Assert.Null(www.www);
        // A retry of 1 and a timeout of 0.3 give two attempts of more than 0.3 seconds each.
        Assert.True(clock.Elapsed.TotalSeconds >= 0.6);
        silent.Stop();
    }
}
