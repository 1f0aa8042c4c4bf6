// Stand-in for Bugly crash reporting, a service that is not rebuilt: initBugly only logs.
using UnityEngine;

public static class BuglyManager
{
    public static void initBugly()
    {
        Debug.Log("Bugly 崩溃上报（替身）已启动");
    }
}
