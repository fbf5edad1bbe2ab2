/*
 * Talks to Box's API 2.0 for one job, turning folder paths, templates and index values into REST
 * calls. Sign-in starts at LoginUrl, then NewTokens trades the code from the redirect for tokens
 * saved in ConnectionSettings, and AccessToken later renews them with the refresh token. Export
 * walks the folder path by listing children from the root, uploads the file or a new version of
 * it, then creates or patches the file's metadata for the chosen template. Every request goes
 * through Send, which turns HTTP errors into exceptions carrying Box's reply and lets the upload
 * and the metadata creation receive a 409 as data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;

using CB_Box.Box.Json;

namespace CB_Box.Box
{
    /// <summary>
    /// Box's API 2.0 for one job. CB_BOX_URL, when set, replaces Box's account, api and upload
    /// addresses; CB_BOX_CLIENT_ID and CB_BOX_CLIENT_SECRET are the Box application's credentials.
    /// </summary>
    internal class BoxConnector
    {
        internal const string RedirectUri = "https://www.vendor.example/box-login/";

        private readonly string m_JobName;
        private readonly ConnectionSettings m_ConnectionSettings;

        internal BoxConnector(string jobName, ConnectionSettings connectionSettings)
        {
            m_JobName = jobName;
            m_ConnectionSettings = connectionSettings;
        }

        #region Settings

        /// <summary>
        /// Reads the environment variable on every call, so a change takes effect on the next
        /// request; a missing or empty variable gives unset.
        /// </summary>
        private static string Setting(string name, string unset)
        {
            var value = Environment.GetEnvironmentVariable(name);

            return string.IsNullOrEmpty(value) ? unset : value;
        }

        private static string Url(string boxUrl)
        {
            return Setting("CB_BOX_URL", boxUrl).TrimEnd('/');
        }

        private static string AccountUrl
        {
            get { return Url("https://account.box.com/api"); }
        }

        private static string ApiUrl
        {
            get { return Url("https://api.box.com"); }
        }

        private static string UploadUrl
        {
            get { return Url("https://upload.box.com/api"); }
        }

        private static string ClientId
        {
            // Escaped because it is pasted into query strings and form bodies; an unset variable
            // gives an empty id.
            get { return Uri.EscapeDataString(Setting("CB_BOX_CLIENT_ID", string.Empty)); }
        }

        private static string Credentials
        {
            get
            {
                // Starts with '&' so it can follow a grant directly, e.g.
                // "grant_type=refresh_token&refresh_token=X&client_id=...&client_secret=...".
                return "&client_id=" + ClientId
                    + "&client_secret=" + Uri.EscapeDataString(Setting("CB_BOX_CLIENT_SECRET", string.Empty));
            }
        }

        #endregion

        #region Sign-in

        internal static string LoginUrl
        {
            get
            {
                // The address to open for the user's sign-in; Box sends the browser back to
                // RedirectUri with a code or an error in the query.
                return AccountUrl + "/oauth2/authorize?response_type=code&client_id=" + ClientId
                    + "&redirect_uri=" + Uri.EscapeDataString(RedirectUri);
            }
        }

        /// <summary>
        /// The query of the redirect that ends the sign-in; false when it holds no code or Box
        /// refuses the code.
        /// </summary>
        internal static bool NewTokens(string jobName, ConnectionSettings connectionSettings, string query)
        {
            // A query with an error key fails even when it also holds a code.
            var values = HttpUtility.ParseQueryString(query);
            var code = values["code"];

            if (null != values["error"] || string.IsNullOrEmpty(code))
                return false;

            // Any failure of the token request, a refused code included, is turned into false, so
            // the caller never learns the reason.
            try
            {
                Tokens(jobName, connectionSettings, "grant_type=authorization_code&code=" + Uri.EscapeDataString(code));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void Tokens(string jobName, ConnectionSettings connectionSettings, string grant)
        {
            // Called without conflictReply, so any error status throws from Send with Box's reply;
            // the form body is the grant followed by the client credentials.
            var tokens = Send("Signing in to Box", false,
                () => HttpWrapper.PostUrl(ApiUrl + "/oauth2/token", grant + Credentials));

            // A reply missing either key passes null on for that token.
            connectionSettings.SaveTokens(jobName, (string)tokens["access_token"], (string)tokens["refresh_token"]);
        }

        /// <summary>
        /// Renews the access token with the refresh token once it is an hour old.
        /// </summary>
        private string AccessToken
        {
            get
            {
                // Checked on every read, so any request may first refresh; a failed refresh throws
                // with "Signing in to Box" as what failed, not the request that needed the token.
                if (TimeSpan.FromHours(1) <= DateTime.Now - m_ConnectionSettings.AccessTime)
                    Tokens(m_JobName, m_ConnectionSettings,
                        "grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(m_ConnectionSettings.RefreshToken));

                return m_ConnectionSettings.AccessToken;
            }
        }

        #endregion

        #region Folders and templates

        internal Folder MainFolder
        {
            // Id "0" is Box's root folder; it is given no parent path, so every path built below
            // it starts with "All Files".
            get { return new Folder("All Files", "0", null); }
        }

        internal Folder[] GetFolders(Folder folder)
        {
            // One request with limit=1000, so only the first 1000 entries of a folder, files
            // included, are looked at.
            var items = Get("Listing the folder " + folder.Path, "/2.0/folders/" + folder.Id + "/items?fields=type,id,name&limit=1000");

            // Files are dropped; each child's path is built from this folder's path, which
            // Export's name walk relies on.
            return items["entries"].ToObject<List<JsonFolder>>()
                .Where(item => "folder" == item.Type)
                .Select(item => new Folder(item.Name, item.Id, folder.Path))
                .ToArray();
        }

        /// <summary>
        /// The enterprise templates, hidden ones left out.
        /// </summary>
        internal Template[] GetTemplates()
        {
            var templates = Get("Listing the metadata templates", "/2.0/metadata_templates/enterprise");

            return templates["entries"].ToObject<List<JsonTemplate>>()
                .Where(template => !template.Hidden)
                .Select(template => new Template(template.DisplayName, template.TemplateKey))
                .ToArray();
        }

        internal IndexField[] GetFields(Template template)
        {
            var schema = Get("Reading the template " + template.Name, "/2.0/metadata_templates/enterprise/" + template.Id + "/schema");

            // Box's display name becomes the field's Name, the one matched against index value
            // names in Export, and its key becomes the Id used in the metadata body.
            return schema["fields"].ToObject<List<JsonField>>()
                .Select(field => new IndexField(field.DisplayName, field.Key, field.Type, field.OptionLabels))
                .ToArray();
        }

        #endregion

        #region Export

        /// <summary>
        /// Uploads the file into the folder path ("All Files/A/B"), as a new version when the name
        /// is in use, then writes the template's fields whose names match the index values.
        /// </summary>
        internal void Export(string folderPath, Template template, string filePath, IDictionary<string, string> indexValues)
        {
            // Walks from the root one name at a time: "All Files/A/B" skips "All Files", looks for
            // A in the root, then B in A; an empty path stays at the root. Names match exactly,
            // case included, and the first folder with the name wins.
            var folder = MainFolder;

            foreach (var name in folderPath.Split('/').Skip(1))
            {
                folder = GetFolders(folder).FirstOrDefault(child => child.Name == name);

                if (folder == null)
                    throw new Exception("The Box folder \"" + name + "\" does not exist.");
            }

            var fileName = Path.GetFileName(filePath);
            // The whole file is read into memory once, and the same bytes go to the new-version
            // retry.
            var content = File.ReadAllBytes(filePath);
            var attributes = new JObject { { "name", fileName }, { "parent", new JObject { { "id", folder.Id } } } };
            // conflictReply is true, so a 409 for a name in use comes back as Box's error object
            // instead of throwing; any other error throws.
            var file = Send("Uploading " + fileName, true,
                () => HttpWrapper.PostFile(UploadUrl + "/2.0/files/content", AccessToken, attributes.ToString(), fileName, content));

            if ("error" == (string)file["type"])
            {
                // Box answers a name in use with the file that holds it, alone or in an array.
                var conflicts = file["context_info"]["conflicts"];
                var id = (string)(conflicts is JArray ? conflicts[0] : conflicts)["id"];

                // A new version goes to the existing file's content address with no attributes
                // part; this call throws on any error, a 409 included.
                file = Send("Uploading a new version of " + fileName, false,
                    () => HttpWrapper.PostFile(UploadUrl + "/2.0/files/" + id + "/content", AccessToken, null, fileName, content));
            }

            // A template with a null or empty id means no metadata, so the upload alone is the
            // export.
            if (string.IsNullOrEmpty(template.Id))
                return;

            var metadata = new JObject();

            // Only template fields whose display name is a key of indexValues are written, keyed
            // by the field key; other index values are ignored. A value that fails to convert
            // throws after the file is already uploaded.
            foreach (var field in GetFields(template))
                if (indexValues.ContainsKey(field.Name))
                    metadata[field.Id] = Value(field, indexValues[field.Name]);

            // Both upload answers carry the file in entries[0], so the id is read the same way for
            // a new file and for a new version.
            var url = ApiUrl + "/2.0/files/" + (string)file["entries"][0]["id"] + "/metadata/enterprise/" + template.Id;
            // Tries to create the metadata first; a 409 answer means the file already has an
            // instance for this template.
            var created = Send("Writing the metadata of " + fileName, true,
                () => HttpWrapper.PostJson(url, AccessToken, metadata.ToString()));

            // Only a 409 can arrive here as an error object, since Send throws on every other
            // error status.
            if ("error" == (string)created["type"])
            {
                // Each written field becomes one JSON Patch add, e.g.
                // {"op":"add","path":"/amount","value":12.5}; fields left out of the patch keep
                // their stored values.
                var patch = new JArray(metadata.Properties().Select(
                    value => new JObject { { "op", "add" }, { "path", "/" + value.Name }, { "value", value.Value } }));

                Send("Updating the metadata of " + fileName, false,
                    () => HttpWrapper.PutJson(url, AccessToken, patch.ToString()));
            }
        }

        /// <summary>
        /// Numbers and dates are read in the invariant culture; a date is sent as RFC 3339 in UTC.
        /// </summary>
        private static JToken Value(IndexField field, string value)
        {
            // Each case gives the JSON type Box expects for that field type; unlisted types,
            // string included, pass the text unchanged.
            switch (field.Type)
            {
                case "float":
                    // E.g. "1234.5" gives 1234.5, but "1234,5" gives 12345, since the invariant
                    // culture reads the comma as a thousands separator.
                    return double.Parse(value, CultureInfo.InvariantCulture);

                case "date":
                    // A value with no offset is taken as UTC and kept; one with an offset is
                    // converted to UTC; fractions of a second are dropped by the format.
                    return DateTime.Parse(value, CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)
                        .ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

                case "enum":
                    return Option(field, value);

                case "multiSelect":
                    // Options are split at ';' and trimmed, e.g. "Red; Blue" gives ["Red","Blue"],
                    // each checked by Option; an empty value gives [""], which fails unless "" is
                    // an option.
                    return new JArray(value.Split(';').Select(option => Option(field, option.Trim())));

                default:
                    return value;
            }
        }

        private static string Option(IndexField field, string value)
        {
            if (!field.Options.Contains(value))
                throw new Exception("\"" + value + "\" is not an option of the field " + field.Name + ".");

            return value;
        }

        #endregion

        #region Requests

        private JToken Get(string what, string path)
        {
            // AccessToken is read inside the lambda, when Send runs the request, so any refresh
            // happens just before the call.
            return Send(what, false, () => HttpWrapper.Get(ApiUrl + path, AccessToken));
        }

        /// <summary>
        /// An error answer throws with what failed and Box's reply; with conflictReply a 409 is
        /// returned as Box's error object instead.
        /// </summary>
        private static JToken Send(string what, bool conflictReply, Func<string> request)
        {
            try
            {
                // A success reply that is not JSON throws a parse error, which is not caught here.
                return JToken.Parse(request());
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;

                // With no HTTP response, as when the connection fails, the exception carries only
                // the transport message.
                if (response == null)
                    throw new Exception(what + " failed: " + ex.Message, ex);

                string reply;

                // Box's error body is read in full so it can go into the message or be parsed as
                // the conflict answer.
                using (var reader = new StreamReader(response.GetResponseStream()))
                    reply = reader.ReadToEnd();

                if (conflictReply && HttpStatusCode.Conflict == response.StatusCode)
                    return JToken.Parse(reply);

                throw new Exception(what + " failed (" + (int)response.StatusCode + "): " + reply, ex);
            }
        }

        #endregion
    }
}
