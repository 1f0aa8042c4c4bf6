/*
 * Wraps one WWW download that is polled through isDone, and the polling also does the retrying. On
 * an error, or once timeout seconds of real time have passed, it drops the request and starts a
 * new one while retries remain, so up to retry + 1 attempts run. Afterwards www holds the finished
 * request on success, or error holds the message of the last failure.
 */
using UnityEngine;

// 带超时和重试的下载: 超时未完成则放弃, 最多重新开始 retry 次
public class WWWEx
{
    public string url;

    public string error;

    public WWW www;

    private int mRetry;

    private float mTimeout;

    private float mStartTime;

    private WWW mWWW;

    public WWWEx(string url, int retry, float timeout)
    {
        this.url = url;
        mRetry = retry;
        mTimeout = timeout;
    }

    public void Start()
    {
        error = null;
        www = null;
        mWWW = new WWW(url);
        mStartTime = Time.realtimeSinceStartup;
    }

    public bool isDone
    {
        get
        {
            if (mWWW == null)
            {
                return true;
            }
            bool timeout = Time.realtimeSinceStartup - mStartTime > mTimeout;
            if (!mWWW.isDone && !timeout)
            {
                return false;
            }
            if (mWWW.isDone && string.IsNullOrEmpty(mWWW.error))
            {
                www = mWWW;
                mWWW = null;
                return true;
            }
            string err = mWWW.isDone ? mWWW.error : string.Format("超时 {0}秒", mTimeout);
            mWWW.Dispose();
            mWWW = null;
            // With retry 1 and timeout 0.3, a server that never answers gets two attempts, and the
            // error comes after at least 0.6 seconds.
            if (mRetry-- > 0)
            {
                Start();
                return false;
            }
            error = err;
            return true;
        }
    }

    public float progress
    {
        get { return mWWW == null ? 1f : mWWW.progress; }
    }
}
