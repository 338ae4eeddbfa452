// Stand-in for the Unity engine (UnityEngine namespace): WWW downloads. http(s) goes through HttpWebRequest,
// local files through file://; the download runs off the main thread and isDone turns true on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        internal static readonly List<WWW> Pending = new List<WWW>();

        volatile bool workDone;
        byte[] data = new byte[0];
        string failure;

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public override bool keepWaiting { get { return !isDone; } }

        // Mono's HttpWebRequest waits on thread-pool work; the pool grows by one thread each half second.
        static WWW() { ThreadPool.SetMinThreads(16, 16); }

        public WWW(string url)
        {
            this.url = url;
            lock (Pending) Pending.Add(this);
            new Thread(Fetch) { IsBackground = true }.Start();
        }

        // Called by the frame loop: finished downloads become visible to the main thread.
        internal static void Poll()
        {
            lock (Pending)
                foreach (WWW w in Pending.ToArray())
                    if (w.workDone)
                    {
                        w.isDone = true;
                        Pending.Remove(w);
                    }
        }

        void Fetch()
        {
            try
            {
                string lower = url.ToLowerInvariant();
                if (lower.StartsWith("file://"))
                    data = File.ReadAllBytes(Uri.UnescapeDataString(url.Substring(7)));
                else
                    data = Download();
            }
            catch (WebException e)
            {
                HttpWebResponse r = e.Response as HttpWebResponse;
                failure = r != null ? (int)r.StatusCode + " " + r.StatusDescription : e.Message;
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            workDone = true;
        }

        byte[] Download()
        {
            Uri uri = new Uri(url);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Timeout = 30000;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream s = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                int status = (int)response.StatusCode;
                if (status < 200 || status > 299) failure = status + " " + response.StatusDescription;
                return ms.ToArray();
            }
        }

        public string error { get { return isDone ? failure : null; } }

        public byte[] bytes { get { return isDone ? data : new byte[0]; } }

        public string text
        {
            get
            {
                if (!isDone) return "";
                string s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        /// <summary>A new texture from the downloaded image; an 8x8 blank one when the data is no image.</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(8, 8);
                t.name = url.Substring(url.LastIndexOf('/') + 1);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }
    }
}
