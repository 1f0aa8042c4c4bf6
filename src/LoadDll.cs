/*
 * Loads the update-code assembly from UpdateScripts.dll under GamePath.LOCAL_ROOT_PATH and exposes
 * it; the getter logs an error and returns null until a load succeeds.
 */
using UnityEngine;
using System.Reflection;
using System;

public static class LoadDll
{
    public static string DLL_NAME = "UpdateScripts";

    private static Assembly mAssembly;

    public static Assembly Assembly
    {
        get
        {
            if (mAssembly != null)
            {
                return mAssembly;
            }
            Debug.LogError("没有代码文件!");
            return null;
        }
    }

    public static bool Init()
    {
        string dllPath = GamePath.LOCAL_ROOT_PATH + "/" + LoadDll.DLL_NAME + ".dll";
        if (System.IO.File.Exists(dllPath))
        {
            try
            {
                // The file is read into memory before Assembly.Load; each successful call replaces
                // the stored assembly, and any load exception makes Init return false.
                mAssembly = Assembly.Load(System.IO.File.ReadAllBytes(dllPath));
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        else
        {
            Debug.LogError(string.Format("无法找到 {0}", dllPath));
        }
        return false;
    }
}
