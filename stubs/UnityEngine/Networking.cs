// Stand-in for Unity's web requests (the engine is not rebuilt): real HTTP to the URL, read by the
// scripts on the main thread once the player loop sees the request done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string __name, string __value)
        {
            m_fields.Add(new KeyValuePair<string, string>(__name, __value));
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        internal byte[] m_data = new byte[0];
        internal string m_url;

        public byte[] data { get { return m_data; } }
        public string text { get { return Encoding.UTF8.GetString(m_data); } }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_texture;

        /// <summary>
        /// The readable flag is ignored here, and the decoded texture always keeps its pixels in
        /// memory; in Unity, a download made with false gives a texture whose pixels the script
        /// cannot read back.
        /// </summary>
        public DownloadHandlerTexture(bool __readable)
        {
        }

        /// <summary>
        /// The downloaded bytes decoded, named by the URL.
        /// </summary>
        public Texture2D texture
        {
            get { return m_texture ?? (m_texture = Texture2D.Decode(m_data, m_url)); }
        }
    }

    public class UnityWebRequest
    {
        static HttpClient m_client = new HttpClient();

        public string url;
        public string method = "GET";
        public DownloadHandler downloadHandler;
        public bool isNetworkError;
        public bool isHttpError;
        WWWForm m_form;

        public UnityWebRequest(string __url)
        {
            url = __url;
        }

        /// <summary>
        /// Frees the request, and its download handler with it.
        /// </summary>
        public void Dispose()
        {
            // Dispose here only drops the handler reference; Unity's also releases the request's
            // native resources.
            downloadHandler = null;
        }

        public static UnityWebRequest Get(string __url)
        {
            return new UnityWebRequest(__url) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest Post(string __url, WWWForm __form)
        {
            return new UnityWebRequest(__url) { method = "POST", m_form = __form, downloadHandler = new DownloadHandlerBuffer() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { m_task = Send() };
        }

        async Task Send()
        {
            try
            {
                HttpResponseMessage _response = method == "POST"
                    ? await m_client.PostAsync(url, new FormUrlEncodedContent(m_form.m_fields))
                    : await m_client.GetAsync(url);
                isHttpError = (int)_response.StatusCode >= 400;
                if (downloadHandler != null)
                {
                    downloadHandler.m_url = url;
                    downloadHandler.m_data = await _response.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
        }
    }
}
