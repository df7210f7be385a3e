// Stands in for Unity's UnityEngine.Networking.UnityWebRequest: real HTTP(S) through .NET's HttpClient (so the
// http_proxy, https_proxy and SSL_CERT_FILE environment variables apply). The call runs off the frame loop; Send()
// gives an AsyncOperation that a coroutine can yield on, done when the call ends. Errors carry Unity's texts.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = true, AllowAutoRedirect = true })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation _operation;
        byte[] _body;
        string _contentType;
        volatile bool _isDone;

        /// <summary>
        /// Unity's SetRequestHeader, GetResponseHeader, timeout, uploadHandler and downloadProgress
        /// have no counterpart in this stub.
        /// </summary>
        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }
        public bool isError { get { return isNetworkError; } }
        public bool isDone { get { return _isDone; } }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerTexture() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST) { downloadHandler = new DownloadHandlerBuffer() };
            request._body = formData.data;
            // The content type is fixed here, while Unity takes it from the form's headers, which
            // can be multipart/form-data when the form holds binary fields.
            request._contentType = "application/x-www-form-urlencoded";
            return request;
        }

        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            _operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(Run);
            return _operation;
        }

        async Task Run()
        {
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (_body != null)
                    {
                        message.Content = new ByteArrayContent(_body);
                        message.Content.Headers.ContentType = new MediaTypeHeaderValue(_contentType);
                    }
                    using (HttpResponseMessage response = await s_client.SendAsync(message, _cancel.Token).ConfigureAwait(false))
                    {
                        byte[] data = await response.Content.ReadAsByteArrayAsync(_cancel.Token).ConfigureAwait(false);
                        responseCode = (long)response.StatusCode;
                        if (downloadHandler != null) downloadHandler.m_data = data;
                        if (responseCode >= 400)
                            error = string.Format("HTTP/{0}.{1} {2} {3}", response.Version.Major, response.Version.Minor, responseCode, response.ReasonPhrase);
                    }
                }
            }
            catch (HttpRequestException e)
            {
                Fail(ErrorText(e));
            }
            catch (OperationCanceledException)
            {
                Fail("Request aborted");
            }
            catch (Exception e) when (e is System.IO.IOException || e is System.Net.Sockets.SocketException)
            {
                Fail("Failed to receive data");
            }
            catch (Exception)
            {
                Fail("Unknown Error");
            }
            finally
            {
                _isDone = true;
            }
        }

        void Fail(string text)
        {
            responseCode = 0;
            isNetworkError = true;
            error = text;
        }

        static string ErrorText(HttpRequestException e)
        {
            switch (e.HttpRequestError)
            {
                case HttpRequestError.NameResolutionError: return "Cannot resolve destination host";
                case HttpRequestError.ConnectionError: return "Cannot connect to destination host";
                case HttpRequestError.SecureConnectionError: return "Unable to complete SSL connection";
                case HttpRequestError.ResponseEnded:
                case HttpRequestError.InvalidResponse: return "Failed to receive data";
                case HttpRequestError.ProxyTunnelError: return "Cannot connect to destination host";
                default: return "Unknown Error";
            }
        }

        /// <summary>
        /// This only cancels a call still in flight; the stub has no public Abort as Unity does,
        /// and the download handler is not disposed.
        /// </summary>
        public void Dispose()
        {
            if (!_isDone && _operation != null) _cancel.Cancel();
        }
    }

    // What Send()/SendWebRequest() return: done when the HTTP call has ended.
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public override bool isDone { get { return webRequest.isDone; } }
    }
}
