/*
 * Black-box tests drive the example through Launcher, type answers to its prompts, and check the
 * screen text, the stderr log and the local config.txt. Each case edits a config or seeds the
 * local folder before Run to force one path: first download and reuse, progress display, empty
 * config URLs, an unreachable URL, forced and optional client updates, a failed code write, and a
 * reinstalled client. StartLoadsTheFont instead calls the example's types in-process.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class LauncherTests
{
    [Fact]
    public void StartLoadsTheFont()
    {
        LoadFont.Init();
        Assert.NotNull(UILabel.refreshFont);
    }

    [Fact]
    public void FirstStartDownloadsTheCodeAndEntersTheGameAndASecondStartLoadsTheSavedCode()
    {
        using (Launcher launcher = new Launcher())
        {
            string screen = launcher.Run("ok\nok\n");
            Assert.Contains("分辨率", launcher.Log);
            Assert.Contains("释放内置代码", launcher.Log);
            Assert.Contains("成功获取代码", launcher.Log);
            Assert.Contains("GameRoot.Init", launcher.Log);
            Assert.Contains("78%  75%  正在加载游戏资源", screen);
            Assert.Contains("【提示】是否进入游戏？\n[ok] 确定  [cancel] 取消\n【提示】已进入游戏\n[ok] 确定", screen);
            Assert.Contains("\"version\":\"1.0.1\"", File.ReadAllText(launcher.LocalFolder + "/config.txt"));

            // The same launcher keeps the local folder, so this second run with no input must
            // reuse the saved code, and the absent log line shows no new download.
            launcher.Run(string.Empty);
            Assert.DoesNotContain("需要更新代码", launcher.Log);
            Assert.Contains("GameRoot.Init", launcher.Log);
        }
    }

    [Fact]
    public void StartScreenShowsTheMainPercentRisingAndTheReadyTip()
    {
        using (Launcher launcher = new Launcher())
        {
            string screen = launcher.Run(string.Empty);
            List<int> main = new List<int>();
            // Each progress line holds two percentages and a text. Group 1 is the main percent, so
            // " 78%  75%  ..." yields 78.
            foreach (Match m in Regex.Matches(screen, @"^ *(\d+)% +(\d+)%  (.*)$", RegexOptions.Multiline))
            {
                main.Add(int.Parse(m.Groups[1].Value));
                // Each main value must be at least the one before it. For example, 15, 78, 100
                // passes, while 78 then 15 fails.
                Assert.True(main.Count == 1 || main[main.Count - 1] >= main[main.Count - 2], screen);
            }
            // Requires more than five progress lines, with the last one at 100.
            Assert.True(main.Count > 5 && main[main.Count - 1] == 100, screen);
            Assert.Contains(" 15% 100%  " + InternalLang.Start_4, screen);
        }
    }

    [Fact]
    public void AnEmptyConfigUrlsShowsAlert101AndOkQuits()
    {
        using (Launcher launcher = new Launcher())
        {
            // Blanks the config_urls value, whatever it held.
            launcher.InternalConfig = Regex.Replace(launcher.InternalConfig, "\"config_urls\": \"[^\"]*\"", "\"config_urls\": \"\"");
            Assert.Contains(string.Format(InternalLang.Start_2, 101), launcher.Run("ok\n"));
            Assert.DoesNotContain("GameRoot.Init", launcher.Log);
        }
    }

    [Fact]
    public void AConfigUrlThatDoesNotAnswerIsPassedForTheNext()
    {
        using (Launcher launcher = new Launcher())
        {
            string own = "http://127.0.0.1:" + launcher.Port + "/config.json";
            // Puts a URL on a second free port, where nothing listens, before the real one in the
            // comma-separated list. The program must log the failure and still reach the game
            // through the second URL.
            launcher.InternalConfig = launcher.InternalConfig.Replace(own, "http://127.0.0.1:" + Launcher.FreePort() + "/config.json," + own);
            launcher.Run("ok\nok\n");
            Assert.Contains("下载服务器配置失败", launcher.Log);
            Assert.Contains("GameRoot.Init", launcher.Log);
        }
    }

    [Fact]
    public void ForcedClientUpdateCancelQuits()
    {
        using (Launcher launcher = new Launcher())
        {
            // Setting the program's own client_version to 0.9.0 makes the update forced, so cancel
            // must end the run without entering the game.
            launcher.InternalConfig = launcher.InternalConfig.Replace("\"client_version\": \"1.0.0\"", "\"client_version\": \"0.9.0\"");
            Assert.Contains(InternalLang.Start_5, launcher.Run("cancel\n"));
            Assert.DoesNotContain("GameRoot.Init", launcher.Log);
        }
    }

    [Fact]
    public void OptionalClientUpdateCancelGoesOnIntoTheGame()
    {
        using (Launcher launcher = new Launcher())
        {
            // A newer latest_client_version makes the update optional. Cancel is followed by two
            // ok answers, and no OpenURL may appear in the log.
            launcher.ServerConfig = launcher.ServerConfig.Replace("\"latest_client_version\": \"1.0.0\"", "\"latest_client_version\": \"1.0.1\"");
            Assert.Contains(InternalLang.Start_12, launcher.Run("cancel\nok\nok\n"));
            Assert.Contains("GameRoot.Init", launcher.Log);
            Assert.DoesNotContain("OpenURL", launcher.Log);
        }
    }

    [Fact]
    public void AFailedWriteOfTheDownloadedCodeShowsAlert105AndKeepsTheOldVersion()
    {
        using (Launcher launcher = new Launcher())
        {
            // Seeds the local config at version 1.0.0, so the program downloads the server's code.
            File.WriteAllText(launcher.LocalFolder + "/config.txt", "{\"client_version\":\"1.0.0\",\"version\":\"1.0.0\",\"release_dll\":\"true\"}");
            // The linked file refuses writes for lack of space, so saving the code fails. The test
            // expects alert 105 and a config still at 1.0.0.
            File.CreateSymbolicLink(launcher.LocalFolder + "/UpdateScripts.dll", "/dev/full");
            Assert.Contains(string.Format(InternalLang.Start_10, 105), launcher.Run("ok\n"));
            Assert.Contains("\"version\":\"1.0.0\"", File.ReadAllText(launcher.LocalFolder + "/config.txt"));
            Assert.DoesNotContain("资源版本", launcher.Log);
        }
    }

    [Fact]
    public void AChangedClientVersionResetsTheLocalConfig()
    {
        using (Launcher launcher = new Launcher())
        {
            // A local client_version of 0.1.0 differs from the program's 1.0.0, so the program
            // re-extracts its built-in code and rewrites the config.
            File.WriteAllText(launcher.LocalFolder + "/config.txt", "{\"client_version\":\"0.1.0\",\"version\":\"1.0.1\",\"release_dll\":\"true\"}");
            File.WriteAllText(launcher.LocalFolder + "/UpdateScripts.dll", "old");
            launcher.Run(string.Empty);
            Assert.Contains("客户端已经重新安装", launcher.Log);
            Assert.Contains("释放内置代码", launcher.Log);
            Assert.Contains("\"client_version\":\"1.0.0\"", File.ReadAllText(launcher.LocalFolder + "/config.txt"));
        }
    }
}
