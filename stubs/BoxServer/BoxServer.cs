// Stand-in for Box (the server, not reachable here): serves the Box API calls that the connector
// makes, on 127.0.0.1, over a directory that is the Box account. Subdirectories are folders,
// uploads are written into them, a file's metadata per template is kept as JSON beside it in
// "<file>.<templateKey>.metadata", and templates.json holds the enterprise templates.
// Sign-in is a plain stand-in: authorize hands back a code at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BoxServer
{
    public class BoxServer
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_Root;
        // An item's id is its index here; the root folder is "0".
        private readonly List<string> m_Items = new List<string>();
        private readonly HashSet<string> m_Codes = new HashSet<string>();
        private readonly HashSet<string> m_AccessTokens = new HashSet<string>();
        private readonly HashSet<string> m_RefreshTokens = new HashSet<string>();

        public BoxServer(int port, string root)
        {
            m_Root = Path.GetFullPath(root);
            m_Items.Add(m_Root);
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            new BoxServer(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine("Box stand-in on http://127.0.0.1:" + args[0] + "/ over " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                var context = m_Listener.GetContext();

                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Reply(context.Response, 500, new { type = "error", status = 500, message = ex.Message });
                }
            }
        }

        /// <summary>
        /// Unlike Box, routes match on the path alone, so a request of any method reaches the
        /// handler for its path; only the metadata handler looks at the method.
        /// </summary>
        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            var body = new StreamReader(request.InputStream, Latin1).ReadToEnd();
            Match match;

            if ("/oauth2/authorize" == path)
            {
                var code = NewToken(m_Codes);
                response.Redirect(request.QueryString["redirect_uri"] + "?code=" + code);
                response.Close();
            }
            else if ("/oauth2/token" == path)
            {
                // client_id and client_secret in the form are not checked here, unlike Box, which
                // refuses a grant without the application's credentials.
                var form = HttpUtility.ParseQueryString(body);
                var granted = "authorization_code" == form["grant_type"]
                    ? m_Codes.Remove(form["code"] ?? string.Empty)
                    : m_RefreshTokens.Remove(form["refresh_token"] ?? string.Empty);

                // Access tokens given here stay valid for the whole run, though expires_in says
                // 3600; Box refuses them after that hour.
                if (granted)
                    Reply(response, 200, new
                    {
                        access_token = NewToken(m_AccessTokens),
                        expires_in = 3600,
                        refresh_token = NewToken(m_RefreshTokens),
                        token_type = "bearer"
                    });
                else
                    Reply(response, 400, new { error = "invalid_grant", error_description = "Invalid grant." });
            }
            else if (!m_AccessTokens.Contains((request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty)))
                Reply(response, 401, null);
            else if ((match = Regex.Match(path, "^/2.0/folders/(\\d+)/items$")).Success)
            {
                // The fields and limit parameters are ignored and every child comes back in one
                // reply; Box returns at most limit entries per request.
                var dir = m_Items[int.Parse(match.Groups[1].Value)];
                var entries = Directory.GetDirectories(dir).OrderBy(item => item).Select(item => Entry("folder", item))
                    .Concat(Directory.GetFiles(dir).OrderBy(item => item)
                        .Where(item => !item.EndsWith(".metadata") && item != Templates)
                        .Select(item => Entry("file", item)))
                    .ToArray();
                Reply(response, 200, new { total_count = entries.Length, entries });
            }
            else if ("/2.0/metadata_templates/enterprise" == path)
                Reply(response, 200, JObject.Parse(File.ReadAllText(Templates)));
            else if ((match = Regex.Match(path, "^/2.0/metadata_templates/enterprise/([^/]+)/schema$")).Success)
            {
                var template = JObject.Parse(File.ReadAllText(Templates))["entries"]
                    .FirstOrDefault(entry => match.Groups[1].Value == (string)entry["templateKey"]);
                Reply(response, null == template ? 404 : 200, template);
            }
            else if ((match = Regex.Match(path, "^/2.0/files(/(\\d+))?/content$")).Success)
                Upload(request, response, body, match.Groups[2].Value);
            else if ((match = Regex.Match(path, "^/2.0/files/(\\d+)/metadata/enterprise/([^/]+)$")).Success)
                Metadata(request.HttpMethod, response, Encoding.UTF8.GetString(Latin1.GetBytes(body)),
                    m_Items[int.Parse(match.Groups[1].Value)] + "." + match.Groups[2].Value + ".metadata");
            else
                Reply(response, 404, new { type = "error", status = 404, code = "not_found" });
        }

        /// <summary>
        /// A new file from the "attributes" part, or with fileId a new version of that file.
        /// </summary>
        private void Upload(HttpListenerRequest request, HttpListenerResponse response, string body, string fileId)
        {
            var parts = new Dictionary<string, string>();
            var boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1];

            foreach (var part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                var head = part.IndexOf("\r\n\r\n");

                if (0 <= head)
                    parts[Regex.Match(part.Substring(0, head), "name=\"([^\"]*)\"").Groups[1].Value] =
                        part.Substring(head + 4, part.Length - head - 6);
            }

            string file;

            if (0 < fileId.Length)
                file = m_Items[int.Parse(fileId)];
            else
            {
                var attributes = JObject.Parse(Encoding.UTF8.GetString(Latin1.GetBytes(parts["attributes"])));
                file = Path.Combine(m_Items[int.Parse((string)attributes["parent"]["id"])], (string)attributes["name"]);

                if (File.Exists(file))
                {
                    Reply(response, 409, new
                    {
                        type = "error",
                        status = 409,
                        code = "item_name_in_use",
                        message = "Item with the same name already exists",
                        context_info = new { conflicts = Entry("file", file) }
                    });
                    return;
                }
            }

            File.WriteAllBytes(file, Latin1.GetBytes(parts["file"]));
            Reply(response, 201, new { total_count = 1, entries = new[] { Entry("file", file) } });
        }

        /// <summary>
        /// POST creates the file's metadata for a template; PUT applies a JSON Patch of "add"
        /// operations to it.
        /// </summary>
        private static void Metadata(string method, HttpListenerResponse response, string body, string metadataFile)
        {
            var exists = File.Exists(metadataFile);

            if ("POST" == method && exists)
                Reply(response, 409, new { type = "error", status = 409, code = "tuple_already_exists", message = "Metadata already exists." });
            else if ("PUT" == method && !exists)
                Reply(response, 404, new { type = "error", status = 404, code = "instance_not_found" });
            else
            {
                var metadata = exists ? JObject.Parse(File.ReadAllText(metadataFile)) : JObject.Parse(body);

                if ("PUT" == method)
                    foreach (var operation in JArray.Parse(body))
                        metadata[((string)operation["path"]).Substring(1)] = operation["value"];

                File.WriteAllText(metadataFile, metadata.ToString());
                Reply(response, exists ? 200 : 201, metadata);
            }
        }

        private string Templates
        {
            get { return Path.Combine(m_Root, "templates.json"); }
        }

        private object Entry(string type, string path)
        {
            if (!m_Items.Contains(path))
                m_Items.Add(path);

            return new { type, id = m_Items.IndexOf(path).ToString(), name = Path.GetFileName(path) };
        }

        private static string NewToken(HashSet<string> tokens)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return token;
        }

        private static void Reply(HttpListenerResponse response, int status, object body)
        {
            var data = Encoding.UTF8.GetBytes(null == body ? string.Empty : JsonConvert.SerializeObject(body));

            response.StatusCode = status;
            response.ContentType = "application/json";
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }
}
