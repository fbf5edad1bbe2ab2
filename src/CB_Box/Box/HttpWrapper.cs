/*
 * Static helpers that each send one HTTP request through HttpWebRequest and return the response
 * body as a string. Get, PostJson, PutJson and PostFile send the given access token as a Bearer
 * authorization header, while PostUrl sends a form body without one. Every method ends in Reply,
 * which reads the whole response.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace CB_Box.Box
{
    class HttpWrapper
    {
        public static string Get(string url, string accessToken)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.KeepAlive = false;
            request.Method = "GET";
            request.Headers["Authorization"] = "Bearer " + accessToken;

            return Reply(request);
        }

        /// <summary>
        /// The parameters are written as-is, so they must already be in encoded
        /// name=value&amp;name=value form. The TLS 1.2 setting is static on ServicePointManager, so
        /// it also holds for connections the other methods open later.
        /// </summary>
        internal static string PostUrl(string url, string parameters)
        {
            // For some reason, the requests will fail without following below lines
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            byte[] formData = UTF8Encoding.UTF8.GetBytes(parameters);

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // The length comes from the UTF-8 byte count, not the string length, so non-ASCII
            // characters are counted correctly.
            request.ContentLength = formData.Length;

            using (Stream post = request.GetRequestStream())
            {
                post.Write(formData, 0, formData.Length);
            }

            return Reply(request);
        }

        internal static string PostJson(string url, string accessToken, string parameters)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Headers["Authorization"] = "Bearer " + accessToken;
            request.ContentType = "application/json";

            // StreamWriter encodes UTF-8 by default. Disposing it closes the request stream, which
            // has to happen before Reply calls GetResponse.
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                streamWriter.Write(parameters);
            }

            return Reply(request);
        }

        internal static string PutJson(string url, string accessToken, string parameters)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "PUT";
            request.Headers["Authorization"] = "Bearer " + accessToken;
            // The body is handled the same way as in PostJson, but the request is a PUT with the
            // JSON Patch media type.
            request.ContentType = "application/json-patch+json";

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                streamWriter.Write(parameters);
            }

            return Reply(request);
        }

        /// <summary>
        /// A multipart/form-data POST: the "attributes" part when given, then the "file" part.
        /// </summary>
        internal static string PostFile(string url, string accessToken, string attributes, string fileName, byte[] content)
        {
            // The "N" format gives 32 hex digits with no hyphens.
            var boundary = Guid.NewGuid().ToString("N");
            var head = new StringBuilder();

            if (attributes != null)
                head.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"attributes\"\r\n\r\n" + attributes + "\r\n");

            // The blank line ends this part's headers, and the raw file bytes follow unencoded.
            head.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName
                + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");

            byte[] headData = UTF8Encoding.UTF8.GetBytes(head.ToString());
            // The leading CRLF ends the file content, and the trailing "--" marks this boundary as
            // the last one.
            byte[] tailData = UTF8Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Headers["Authorization"] = "Bearer " + accessToken;
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            using (Stream post = request.GetRequestStream())
            {
                post.Write(headData, 0, headData.Length);
                post.Write(content, 0, content.Length);
                post.Write(tailData, 0, tailData.Length);
            }

            return Reply(request);
        }

        /// <summary>
        /// GetResponse throws WebException for error statuses, so only success bodies come back.
        /// The reader decodes UTF-8 unless the body starts with a byte order mark.
        /// </summary>
        internal static string Reply(HttpWebRequest request)
        {
            using (var response = request.GetResponse())
            {
                using (var stream = response.GetResponseStream())
                {
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
    }
}
