// Stand-in for WWWForm and UnityEngine.Networking: real HTTP through .NET's HttpClient, so that the standard
// proxy setting (http_proxy, or HttpClient.DefaultProxy) applies.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Task task;
        public bool isDone => task.IsCompleted;

        internal void Wait()
        {
            task.Wait();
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
        public string text { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly string url;
        private readonly HttpContent content;

        private UnityWebRequest(string url, HttpContent content)
        {
            this.url = url;
            this.content = content;
        }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, new FormUrlEncodedContent(formData.fields));
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            return new UnityWebRequest(uri, new StringContent(postData, Encoding.UTF8, contentType));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = Receive() };
        }

        public AsyncOperation Send()
        {
            return SendWebRequest();
        }

        private async Task Receive()
        {
            try
            {
                // Every request goes out as a POST. An HTTP error status only sets responseCode
                // and leaves error null, whereas Unity also fills error for such a status.
                using (HttpResponseMessage response = await client.PostAsync(url, content).ConfigureAwait(false))
                {
                    responseCode = (long)response.StatusCode;
                    downloadHandler.text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }

        public void Dispose()
        {
            content.Dispose();
        }
    }
}
