using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace Common
{
    /// <summary>
    /// WebClient that applies a timeout, optional decompression, no keep-alive and a shared cookie
    /// container to every HTTP request.
    /// </summary>
    public class AdvancedWebClient : WebClient
    {
        //Set to true to decompress the stream. WebClient will automatically decompress the stream
        public bool Compress;

        //Set to specify custom time out. Default is 60 seconds
        public int Timeout;
        /// <summary>
        /// Cookies from every response are added here, and this container is attached to each
        /// outgoing request.
        /// </summary>
        public readonly CookieContainer m_container = new CookieContainer();
        /// <summary>
        /// Receives the same response cookies as m_container but is never attached to a request.
        /// </summary>
        public readonly CookieContainer r_container = new CookieContainer();
        private readonly IWebProxy defaultWebProxy = WebRequest.DefaultWebProxy;
        private HttpWebResponse webResponse;

        /// <summary>
        /// Uses the process-wide default proxy with the current Windows credentials, so
        /// authenticating proxies work without prompting.
        /// </summary>
        public AdvancedWebClient()
        {
            Encoding = Encoding.UTF8;
            // This assigns credentials on the shared WebRequest.DefaultWebProxy object, which
            // other clients in the process also use.
            defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
            Proxy = defaultWebProxy;
        }

        /// <summary>
        ///     Get webrequest to specify the properties of the Http WebRequest that is about to occur
        /// </summary>
        /// <param name="address">Url address that could cause WebException due to time out.</param>
        /// <returns>Return the current web request</returns>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            var webRequest = request as HttpWebRequest;
            //Explicitly auto decompress for time being. malformed response could cause exception.

            if (Compress && webRequest != null)
                webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            // Non-HTTP requests, such as file URIs, are returned without timeout or cookie
            // settings.
            if (webRequest != null)
            {
                // A zero timeout is read as "not set" and becomes 60 seconds; the value is stored
                // back, so the field reads 60 afterwards.
                if (Timeout == 0)
                    Timeout = 60;
                // Timeout is in seconds and HttpWebRequest wants milliseconds, so 60 becomes
                // 60000.
                webRequest.Timeout = 1000 * Timeout;
                // Each request opens a fresh connection instead of reusing a pooled one.
                webRequest.KeepAlive = false;
                webRequest.CookieContainer = m_container;
            }
            return request;
        }

        /// <summary>
        ///     Get response given a WebRequest. If null response is returned, an exception will be thrown
        /// </summary>
        /// <param name="request"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
        {
            var response = base.GetWebResponse(request, result);
            ReadCookies(response);
            // The last HTTP response is kept so Mydispose can close it; a non-HTTP response is
            // stored as null and returned as it is.
            webResponse = response as HttpWebResponse;
            return response;
        }

        /// <summary>
        ///     Get Http Response given a valid Http Web Request
        /// </summary>
        /// <param name="request">Request that has been prepared for interogation</param>
        /// <returns>Response for given web request.</returns>
        protected override WebResponse GetWebResponse(WebRequest request)
        {
            var response = base.GetWebResponse(request);
            webResponse = response as HttpWebResponse;
            ReadCookies(response);
            return response;
        }

        //Save the cookies after receiving the reply from the request response  
        private void ReadCookies(WebResponse r)
        {
            var response = r as HttpWebResponse;
            if (response != null)
            {
                var cookies = response.Cookies;
                r_container.Add(cookies);
                m_container.Add(cookies);
            }
        }

        /// <summary>
        ///     Dispose the web request.
        /// </summary>
        /// <param name="disposing">Set to True to dispose of the parent resources.</param>
        /// <param name="stream">Stream from which the content is downloaded.</param>
        public void Mydispose(bool disposing, Stream stream)
        {
            try
            {
                stream.Close();
            }
            catch (Exception)
            {
                //ignore
            }
            try
            {
                webResponse.Close();
            }
            catch (Exception)
            {
                //ignore
            }

            Dispose(disposing);
        }

        //Dispose the parent resources
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
