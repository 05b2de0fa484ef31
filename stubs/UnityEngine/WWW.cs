// Stand-in for Unity's WWW: a real HTTP GET, done in the background; a coroutine waits on it.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task _task;
        byte[] _bytes = new byte[0];
        string _error;

        public WWW(string url)
        {
            this.url = url;
            _task = Fetch(url);
        }

        public string url { get; private set; }
        public bool isDone { get { return _task.IsCompleted; } }
        public string error { get { return isDone ? _error : null; } }
        public byte[] bytes { get { return _bytes; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }
        /// <summary>
        /// Unity reports partial download progress; this stub gives 0 until the request ends, then
        /// 1.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public override bool keepWaiting { get { return !isDone; } }

        async Task Fetch(string address)
        {
            try
            {
                using (HttpResponseMessage response = await _client.GetAsync(address))
                {
                    _bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                _error = ex is TaskCanceledException ? "Request timeout" : ex.GetBaseException().Message;
            }
        }

        public void Dispose() { }
    }
}
