/*
 * Drives client startup as a Unity coroutine. It merges the built-in config, resets the local
 * config when the installed client version changes, and fetches a server config by cycling through
 * the configured URLs until one passes every check. It then compares client versions to force,
 * offer or skip a client update, and makes sure the update DLL is on disk and loaded, downloading
 * it when versions differ or loading fails. Finally it saves the resource version locally and
 * merges local and server configs into GlobalConfig. Progress and alerts go through
 * StartUI.instance.
 */
using UnityEngine;
using System.Collections;
using System;
using LitJson;

public static class LoadConfig
{
    public static string CONFIG_FILE = "config.txt";

    /// <summary>
    /// Set true only at the end of a completed Init; every early exit leaves it false, and
    /// Main.Start checks it before invoking the loaded code.
    /// </summary>
    public static bool initSuccessed = false;

    public static IEnumerator Init()
    {
        StartUI.instance.SetTips(InternalLang.Start_1);

        // The for(;;) body never repeats: every path ends in break or yield break, so it works as
        // a block that any failure can leave with a plain break, skipping initSuccessed.
        for (; ; )
        {
            // load config
            { 
                // The built-in config is merged first so the reads of client_version and
                // config_urls just below see its values.
                TextAsset ta = Resources.Load<TextAsset>("config");
                GlobalConfig.Merge(ta.text);
                Debug.Log(string.Format("内部配置内容\n{0}", ta.text));
                Resources.UnloadAsset(ta);
            }

            // URL
            string clientVer = GlobalConfig.Get<string>("client_version", string.Empty);
            string url = GlobalConfig.Get<string>("config_urls", string.Empty);
            // Split drops empty entries, so a value such as "a,,b," yields two URLs and an empty
            // or comma-only value yields none.
            string[] urls = url.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (urls.Length == 0)
            {
                // The number formatted into each Start_2/Start_10 message identifies the failure
                // point: 101 here, 102 saving after reinstall, 103 and 104 releasing the built-in
                // DLL, 105 writing a downloaded DLL and 106 saving the version.
                StartUI.instance.ShowAlart(string.Format(InternalLang.Start_2, 101), (ob) => 
                {
                    Application.Quit();
                });
                Debug.LogError(string.Format("配置文件config_urls格式错误, {0}", url));
                break;
            }

            // 客户端安装后重启游戏
            if (LocalConfig.Get<string>("client_version", string.Empty) != clientVer)
            {
                // A stored client_version that differs from the built-in one, including none
                // stored, is treated as a new install: Destroy is called, then client_version and
                // GlobalConfig.version are written and saved before the local config is merged.
                LocalConfig.Destroy();
                LocalConfig.Add("client_version", clientVer);
                LocalConfig.Add("version", GlobalConfig.version);
                if (!LocalConfig.Serialize())
                {
                    StartUI.instance.ShowAlart(string.Format(InternalLang.Start_10, 102), (ob) =>
                    {
                        Application.Quit();
                    });
                    break;
                }
                Debug.Log("客户端已经重新安装，忽略本地配置");
            }
            // 合并配置文件
            GlobalConfig.Merge(LocalConfig.config);

            // Each StartProgress/EndProgress pair fills a slice of the main bar; this config phase
            // covers 0.05 of it, starting at the bar's current value.
            StartUI.instance.StartProgress(0.05f, InternalLang.Start_8);

            //// 获取服务器配置
            Config serverConfig = null;
            // The index wraps to zero past the end, so with urls [a, b] the attempts go a, b, a, b
            // and so on, each failure waiting one second; there is no attempt limit, and only the
            // break after every check passes leaves this loop.
            int configUrlIndex = 0;
            while (true)
            {
                if (configUrlIndex >= urls.Length)
                {
                    configUrlIndex = 0;
                }
                string configUrl = urls[configUrlIndex++];

                // The resource version, client version, platform and build target are appended to
                // the chosen base URL as query parameters.
                string url2 = string.Format("{0}?ver={1}&client_ver={2}&platform={3}&target={4}"
                                            , configUrl, GlobalConfig.version, clientVer
                                            , GlobalConfig.Get<string>("platform", string.Empty)
                                            , GlobalConfig.Get<string>("build_target", string.Empty));
                WWWEx www = new WWWEx(url2, 0, 5.0f);
                www.Start();
                while (!www.isDone)
                {
                    StartUI.instance.SetSubProgress(www.progress, InternalLang.Start_8);
                    yield return null;
                }
                // Either an error text or a missing inner request counts as failure and moves on
                // to the next URL.
                if (!string.IsNullOrEmpty(www.error) || www.www == null)
                {
                    Debug.LogError(string.Format("下载服务器配置失败 url={0}, error={1}", configUrl, www.error));
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                Debug.Log(string.Format("成功获取服务器配置 {0}\n{1}", www.url, www.www.text));
                bool reqSuccessed = true;
                try
                {
                    JsonData jd = JsonMapper.ToObject(www.www.text);
                    // Valid JSON that is not an object, such as an array or a plain number, also
                    // counts as failure, as does any parse exception.
                    reqSuccessed = jd.IsObject;
                    if (jd.IsObject)
                    {
                        serverConfig = new Config(jd);
                        www = null;
                    }
                }
                catch (Exception ex)
                {
                    reqSuccessed = false;
                    Debug.LogException(ex);
                }

                if (!reqSuccessed)
                {
                    Debug.LogError("配置文件格式错误");
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                // 检查version
                if (string.IsNullOrEmpty(serverConfig.version))
                {
                    // Each check from here on rejects the whole response and retries the next URL
                    // after one second: missing version, missing latest_client_version, empty
                    // dll_urls, empty ab_urls, null client_url or empty enter_urls.
                    Debug.LogError("配置文件version错误");
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                if (string.IsNullOrEmpty(serverConfig.Get<string>("latest_client_version", string.Empty)))
                {
                    Debug.LogError("配置文件latest_client_version错误");
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                // dll URL
                url = serverConfig.Get<string>("dll_urls", string.Empty);
                string[] dllUrls = url.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (dllUrls.Length == 0)
                {
                    Debug.LogError(string.Format("配置文件dll_urls格式错误, {0}", url));
                    yield return new WaitForSeconds(1f);
                    continue;
                }
                // The comma-separated string is replaced in the config by the parsed array, so
                // later readers fetch dll_urls as string[], as the download step below does.
                serverConfig.Add("dll_urls", dllUrls);
                // ab URL
                url = serverConfig.Get<string>("ab_urls", string.Empty);
                string[] abUrls = url.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (abUrls.Length == 0)
                {
                    Debug.LogError(string.Format("配置文件ab_urls格式错误, {0}", url));
                    yield return new WaitForSeconds(1f);
                    continue;
                }
                // The stored ab_urls array gets an empty string at index 0 ahead of the configured
                // URLs: "a,b" becomes ["", "a", "b"].
                string[] abUrls2 = new string[abUrls.Length + 1];
                abUrls2[0] = string.Empty;
                abUrls.CopyTo(abUrls2, 1);
                serverConfig.Add("ab_urls", abUrls2);

                // client URL
                if (serverConfig.Get<string>("client_url") == null)
                {
                    // Only a null client_url fails here; an empty one passes and is handled at the
                    // update prompt, where it leads to the quit-only alert or skips the optional
                    // update.
                    Debug.LogError("配置文件client_url错误");
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                // enter URL
                url = serverConfig.Get<string>("enter_urls", string.Empty);
                string[] enterUrls = url.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (enterUrls.Length == 0)
                {
                    Debug.LogError(string.Format("配置文件enter_urls格式错误, {0}", url));
                    yield return new WaitForSeconds(1f);
                    continue;
                }
                serverConfig.Add("enter_urls", enterUrls);
                break;
            }
            StartUI.instance.EndProgress(InternalLang.Start_8);

            // 检查是否需要更新客户端
            string serverClientVer = serverConfig.Get<string>("latest_client_version", string.Empty);
            string serverLowestClientVer = serverConfig.Get<string>("lowest_client_version", string.Empty);
            Debug.Log(string.Format("服务器最新版本 {0}，最低版本 {1}, 客户端版本 {2}", serverClientVer, serverLowestClientVer, clientVer));
            // When lowest_client_version is absent, lowestCompare defaults to 1, so that bound can
            // never trigger the forced update.
            int latestCompare = Config.CompareVersion(clientVer, serverClientVer);
            int lowestCompare = string.IsNullOrEmpty(serverLowestClientVer) ? 1 : Config.CompareVersion(clientVer, serverLowestClientVer);
            // Any delay_update_client value other than "false" skips both the forced and the
            // optional prompt.
            if (GlobalConfig.Get<string>("delay_update_client", "false") == "false")
            {
                string clientUrl = serverConfig.Get<string>("client_url", string.Empty);
                // Forced path, taken on a negative comparison against the lowest version or a
                // positive one against the latest. Init then breaks without success while the
                // alert stays up; with no client_url only quitting is offered, otherwise OK opens
                // the URL and quits after a 10-second sleep and cancel quits.
                if (lowestCompare < 0 || latestCompare > 0) // 更新客户端
                {
                    if (string.IsNullOrEmpty(clientUrl))
                    {
                        StartUI.instance.ShowAlart(InternalLang.Start_11, (ob) =>
                        {
                            Application.Quit();
                        });
                    }
                    else
                    {
                        StartUI.instance.ShowAlart(InternalLang.Start_5, (ob) =>
                        {
                            Debug.Log(string.Format("更新客户端, {0}", clientUrl));
                            Application.OpenURL(clientUrl);
                            // 睡眠10秒
                            System.Threading.Thread.Sleep(10000);
                            Application.Quit();
                        }, (ob) =>
                        {
                            Application.Quit();
                        });
                    }
                    break;
                }
                else if (lowestCompare >= 0 && latestCompare < 0 && !string.IsNullOrEmpty(clientUrl))
                {
                    // Optional path, when the client compares below the latest version and
                    // client_url is non-empty: the coroutine yields each frame until cancel clears
                    // wait, while OK opens the URL and quits.
                    bool wait = true;
                    StartUI.instance.ShowAlart(InternalLang.Start_12, (ob) =>
                    {
                        Debug.Log(string.Format("更新客户端, {0}", clientUrl));
                        Application.OpenURL(clientUrl);
                        // 睡眠10秒
                        System.Threading.Thread.Sleep(10000);
                        Application.Quit();
                    }, (ob) =>
                    {
                        wait = false;
                    });
                    while (wait)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                Debug.Log("延迟更新客户端");
            }

            // When the client version differs from the latest in either direction, including a
            // deferred or declined update, the server config's version entry is replaced with the
            // local resource version.
            if (latestCompare != 0)
            {
                serverConfig.Add("version", GlobalConfig.version);
                Debug.Log("不是最新客户端版本，修改服务器资源版本为本地资源版本");
            }

            // The code phase spans the next 0.1 of the main bar from wherever the config phase
            // left it, so after a full config phase it runs from 0.05 to 0.15.
            StartUI.instance.StartProgress(0.1f, InternalLang.Start_9);

            // 释放或更新代码
            string dllPath = GamePath.LOCAL_ROOT_PATH + "/" + LoadDll.DLL_NAME + ".dll";
            // The built-in DLL is written out when release_dll reads "false", its default when
            // unset, or the file is missing; any other stored value counts as released.
            if (LocalConfig.Get<string>("release_dll", "false") == "false" || !System.IO.File.Exists(dllPath))
            {
                Debug.Log(string.Format("释放内置代码:{0}", LoadDll.DLL_NAME));
                TextAsset ta = Resources.Load<TextAsset>(LoadDll.DLL_NAME);
                if(ta == null)
                {
                    Debug.LogError("内置代码不存在，请检查打包流程！");
                    break;
                }
                bool releaseDll = false;
                // Up to ten write attempts 0.1 seconds apart; an attempt succeeds only if the file
                // then exists with non-zero length, and exceptions are logged before the next try.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        System.IO.File.WriteAllBytes(dllPath, ta.bytes);
                        System.IO.FileInfo fi = new System.IO.FileInfo(dllPath);
                        if (fi.Exists && fi.Length > 0)
                        {
                            releaseDll = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                    yield return new WaitForSeconds(0.1f);
                }
                Resources.UnloadAsset(ta);

                if (!releaseDll)
                {
                    StartUI.instance.ShowAlart(string.Format(InternalLang.Start_10, 103), (ob) =>
                    {
                        Application.Quit();
                    });
                    break;
                }
                // Recording the release lets later launches skip the copy while the file still
                // exists.
                LocalConfig.Add("release_dll", "true");
                if (!LocalConfig.Serialize())
                {
                    StartUI.instance.ShowAlart(string.Format(InternalLang.Start_10, 104), (ob) =>
                    {
                        Application.Quit();
                    });
                    break;
                }
            }

            // 加载代码
            bool dllLoadErr = serverConfig.version != GlobalConfig.version;
            if (!dllLoadErr)
            {
                dllLoadErr = !LoadDll.Init();
            }
            if (dllLoadErr) // 下载代码
            {
                Debug.Log("需要更新代码!");
                // Reads the string[] stored during validation; URLs wrap and retry without limit
                // as in the config loop, and each base URL B is fetched as
                // B/UpdateScripts.dll.lzma.
                string[] tmpDllUrls = serverConfig.Get<string[]>("dll_urls", new string[0]);
                int dllUrlIndex = 0;
                while (true)
                {
                    if (dllUrlIndex >= tmpDllUrls.Length)
                    {
                        dllUrlIndex = 0;
                    }
                    string dllUrl = tmpDllUrls[dllUrlIndex++] + "/" + LoadDll.DLL_NAME + ".dll.lzma";

                    WWWEx www = new WWWEx(dllUrl, 0, 10f);
                    www.Start();
                    while (!www.isDone)
                    {
                        StartUI.instance.SetSubProgress(www.progress, InternalLang.Start_9);
                        yield return null;
                    }
                    if (!string.IsNullOrEmpty(www.error) || www.www == null)
                    {
                        Debug.LogError(string.Format("下载服务器代码失败 url={0}, error={1}", dllUrl, www.error));
                        yield return new WaitForSeconds(1f);
                        continue;
                    }

                    Debug.Log(string.Format("成功获取代码 {0}", www.url));
                    byte[] dll = null;

                    int err = -1;
                    try
                    {
                        err = lzma.decompressBuffer(www.www.bytes, ref dll, true, 0);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }

                    // A non-zero return from the decompressor or an empty result counts as failure
                    // and retries the next URL after one second.
                    if (err != 0 || dll.Length == 0)
                    {
                        yield return new WaitForSeconds(1f);
                        continue;
                    }
                    www = null;

                    bool writeFile = true;
                    try
                    {
                        System.IO.File.WriteAllBytes(dllPath, dll);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                        writeFile = false;
                    }
                    dll = null;
                    // A failed write ends the coroutine outright with alert 105, unlike download
                    // and load failures, which retry.
                    if (!writeFile)
                    {
                        StartUI.instance.ShowAlart(string.Format(InternalLang.Start_10, 105), (ob) =>
                        {
                            Application.Quit();
                        });
                        yield break;
                    }

                    // The freshly written DLL must load before the loop ends; a load failure
                    // retries from the next URL.
                    if (!LoadDll.Init())
                    {
                        yield return new WaitForSeconds(1f);
                        continue;
                    }

                    break;
                }
            }

            // 代码和资源都是最新的写入本地配置文件
            LocalConfig.Add("version", serverConfig.version);
            // The server version is saved only after the code step succeeded, so an earlier
            // failure leaves the previous version stored for the next launch's comparisons.
            if (!LocalConfig.Serialize())
            {
                StartUI.instance.ShowAlart(string.Format(InternalLang.Start_10, 106), (ob) =>
                {
                    Application.Quit();
                });
                break;
            }

            // 内外配置
            GlobalConfig.Merge(LocalConfig.config);
            // Merge order is built-in, then local, then server config, and initSuccessed is set
            // only after all of them.
            GlobalConfig.Merge(serverConfig);

            StartUI.instance.EndProgress(InternalLang.Start_4);
            Debug.Log(string.Format("资源版本 {0}", GlobalConfig.version));
            Debug.Log(string.Format("客户端版本 {0}", clientVer));
            initSuccessed = true;
            yield break;
        }
    }
}
