// Stand-in for iTween: ValueTo interpolates linearly from "from" to "to" over "time" seconds of frames,
// sending "onupdate" each frame and "oncomplete" with "oncompleteparams" at the end; CallBackLater only
// sends "oncomplete" after "time". Keys are read in any case. The messages go to the target's components.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear
    }

    private Hashtable mArgs;

    private float mElapsed;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        target.AddComponent<iTween>().mArgs = args;
    }

    public static void CallBackLater(GameObject target, Hashtable args)
    {
        target.AddComponent<iTween>().mArgs = args;
    }

    void Update()
    {
        if (mArgs == null)
        {
            return;
        }
        mElapsed += Time.deltaTime;
        float time = Convert.ToSingle(mArgs["time"]);
        float t = time > 0f ? Math.Min(1f, mElapsed / time) : 1f;
        if (mArgs.ContainsKey("from"))
        {
            float from = Convert.ToSingle(mArgs["from"]);
            Send("onupdate", from + (Convert.ToSingle(mArgs["to"]) - from) * t);
        }
        if (t >= 1f)
        {
            Send("oncomplete", mArgs["oncompleteparams"]);
            mArgs = null;
        }
    }

    void Send(string key, object value)
    {
        string method = mArgs[key] as string;
        if (method != null)
        {
            gameObject.SendMessage(method, value);
        }
    }
}
