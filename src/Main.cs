/*
 * Caps the frame rate at 25 and logs device details in Awake. After a two-second wait it runs
 * LoadConfig.Init to completion and, only on success, calls the static parameterless GameRoot.Init
 * found by reflection in the loaded assembly.
 */
using UnityEngine;
using System.Collections;
using System.Reflection;
using System;

public class Main : MonoBehaviour
{
    void Awake()
    {
        Application.targetFrameRate = 25;
        Debug.Log(string.Format("游戏质量 : {0}", QualitySettings.names[QualitySettings.GetQualityLevel()]));
        Debug.Log(string.Format("分辨率 : {0}x{1}", Screen.width, Screen.height));
        Debug.Log(string.Format("系统内存 : {0}", SystemInfo.systemMemorySize));
        Debug.Log(string.Format("显存 : {0}", SystemInfo.graphicsMemorySize));
        Debug.Log(string.Format("帧率 : {0}", Application.targetFrameRate));

        BuglyManager.initBugly();
        LoadFont.Init();
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(2f);

        yield return StartCoroutine(LoadConfig.Init());

        if (!LoadConfig.initSuccessed)
        {
            yield break;
        }

        try
        {
            // A missing type or method surfaces as an exception that is caught and logged here, as
            // are exceptions thrown from inside GameRoot.Init.
            Type gameRootType = LoadDll.Assembly.GetType("GameRoot");
            MethodInfo m = gameRootType.GetMethod("Init", new Type[] { });
            m.Invoke(null, new object[] { });
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
