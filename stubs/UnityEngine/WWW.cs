// Stand-in for the engine's WWW: a real HTTP GET, started when it is made, read while it runs.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static HttpClient sClient = new HttpClient();

        private CancellationTokenSource mCancel = new CancellationTokenSource();

        private long mLength = -1;

        private long mReceived;

        private volatile bool mDone;

        public string error { get; private set; }

        public byte[] bytes { get; private set; }

        public WWW(string url)
        {
            Task.Run(() => Download(url));
        }

        private async Task Download(string url)
        {
            try
            {
                using (HttpResponseMessage response = await sClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, mCancel.Token))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException(string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase));
                    }
                    mLength = response.Content.Headers.ContentLength ?? -1;
                    Stream stream = await response.Content.ReadAsStreamAsync(mCancel.Token);
                    MemoryStream data = new MemoryStream();
                    byte[] buffer = new byte[8192];
                    int n;
                    while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, mCancel.Token)) > 0)
                    {
                        data.Write(buffer, 0, n);
                        mReceived += n;
                    }
                    bytes = data.ToArray();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            mDone = true;
        }

        public bool isDone
        {
            get { return mDone; }
        }

        public float progress
        {
            get { return mDone ? 1f : (mLength > 0 ? (float)mReceived / mLength : 0f); }
        }

        public string text
        {
            get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); }
        }

        public void Dispose()
        {
            mCancel.Cancel();
        }
    }
}
