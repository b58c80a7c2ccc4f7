// Stand-in for Unity's UnityEngine.WWW and WWWForm (engine not available here): real HTTP through
// one shared HttpClient. The request starts in the constructor; reading its result waits for it,
// and a coroutine yielding it holds the frame until it is done, so runs are repeatable.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task task;
        byte[] _bytes = Array.Empty<byte>();
        string _error;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = Task.Run(() => Send(postData, headers));
        }

        public string url { get; }
        public byte[] bytes { get { Wait(); return _bytes; } }
        public string text => Encoding.UTF8.GetString(bytes);
        public string error { get { Wait(); return _error; } }

        internal void Wait() => task.Wait();

        async Task Send(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                foreach (var h in headers ?? new Dictionary<string, string>())
                {
                    if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    else if (request.Content != null) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using HttpResponseMessage response = await client.SendAsync(request);
                _bytes = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
        }

        // No decoding here: the texture stays blank, at its own size, and takes the URL as its name.
        public void LoadImageIntoTexture(Texture2D texture)
        {
            Wait();
            texture.name = url;
        }

        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<string> fields = new List<string>();

        public void AddField(string fieldName, string value) => fields.Add(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
    }
}
