using System;
using System.IO;
using System.Net;
using System.Text;

namespace xEngine.Framework
{
    /// <summary>
    /// Talks to web servers over HTTP. Requests use the default proxy, which under Mono is the
    /// one named by the http_proxy environment variable.
    /// </summary>
    public class WebHelper
    {
        /// <summary>
        /// Posts a form body (name1=value1&amp;name2=value2) to a URL.
        /// </summary>
        /// <returns>the trimmed response body, or null when the request fails</returns>
        public string HttpPost(string url_, string formBody_)
        {
            try
            {
                WebRequest webRequest = WebRequest.Create(url_);
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.Method = "POST";

                byte[] bytes = Encoding.ASCII.GetBytes(formBody_);
                webRequest.ContentLength = bytes.Length;

                using (Stream os = webRequest.GetRequestStream())
                {
                    os.Write(bytes, 0, bytes.Length);
                }

                using (WebResponse webResponse = webRequest.GetResponse())
                using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
                {
                    return sr.ReadToEnd().Trim();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
