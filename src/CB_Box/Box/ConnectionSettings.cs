/*
 * Stores one job's access token, refresh token and the time they were saved, plus a timeout and an
 * instance id written through the caller's Serializer. The id and timeout go into the caller's
 * stream. The tokens go into a separate UTF-8 text file named after the id, in a Tokens folder for
 * each job name. Serialize picks an id when none exists and then writes both. After Deserialize
 * restores the id and timeout, LoadTokens must be called with the job name so the token file path
 * can be rebuilt. Login opens a dialog only while a token is missing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

using GALRANIA.Common;

namespace CB_Box.Box
{
    internal class ConnectionSettings
    {
        #region Data

        /// <summary>
        /// Defaults to 100 and falls back to 100 whenever reading the settings stream throws.
        /// </summary>
        internal int Timeout = 100;

        /// <summary>
        /// Names the token file; it stays Guid.Empty until Serialize or SerializeTokens takes one
        /// from NewGuid, and is kept from then on.
        /// </summary>
        private Guid m_InstanceId;
        private string m_JobName = string.Empty;
        private string m_AccessToken = string.Empty;
        private DateTime m_AccessTime = default(DateTime);
        private string m_RefreshToken = string.Empty;

        #endregion

        #region Accessors

        internal string AccessToken
        {
            get { return m_AccessToken; }
        }

        internal DateTime AccessTime
        {
            get { return m_AccessTime; }
        }

        internal string RefreshToken
        {
            get { return m_RefreshToken; }
        }

        /// <summary>
        /// True only when both tokens are non-empty; a failed token load clears both, so it then
        /// reads false.
        /// </summary>
        internal bool Connected
        {
            get
            {
                return !string.IsNullOrEmpty(m_AccessToken)
                    && !string.IsNullOrEmpty(m_RefreshToken);
            }
        }

        #endregion

        #region Public Methods

        internal ConnectionSettings()
        {
        }

        /// <summary>
        /// The job name must be set before reading, because TokensFile builds the folder from it;
        /// if no file exists the tokens keep their current values.
        /// </summary>
        internal void LoadTokens(string jobName)
        {
            m_JobName = jobName;
            DeserializeTokens();
        }

        /// <summary>
        /// Stamps the access time with local time now and rewrites the token file at once.
        /// </summary>
        internal void SaveTokens(string jobName, string accessToken, string refreshToken)
        {
            m_JobName = jobName;
            m_AccessToken = accessToken;
            m_AccessTime = DateTime.Now;
            m_RefreshToken = refreshToken;

            SerializeTokens();
        }

        internal void Login(string jobName)
        {
            if (!Connected)
                LoginDialog(jobName);
        }

        #endregion

        #region Private Methods

        private void LoginDialog(string jobName)
        {
            using (var loginDialog = new LoginDialog(jobName, this))
                loginDialog.ShowDialog();
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reads the version, then the id and the timeout. Another version or a read failure is
        /// caught and leaves Timeout at 100 with empty tokens, though an id read before the failure
        /// stays set.
        /// </summary>
        private ConnectionSettings(Deserializer reader)
        {
            m_AccessToken = string.Empty;
            m_AccessTime = default(DateTime);
            m_RefreshToken = string.Empty;

            try
            {
                var version = reader.ReadInt32();

                if (0 == version)
                {
                    m_InstanceId = reader.ReadGuid();
                    Timeout = reader.ReadInt32();
                }
                else
                    throw new Exception("Deserialization: Unexpected version.");
            }
            catch (Exception)
            {
                Timeout = 100;
            }
        }

        internal static ConnectionSettings Deserialize(Deserializer reader)
        {
            return new ConnectionSettings(reader);
        }

        private void DeserializeTokens()
        {
            var filePath = TokensFile(m_InstanceId);

            if (File.Exists(filePath))
            {
                var lines = File.ReadAllLines(filePath, Encoding.UTF8);

                try
                {
                    switch (lines[0])
                    {
                        case "0":
                            m_AccessToken = lines[1];
                            m_AccessTime = Convert.ToDateTime(lines[2], CultureInfo.InvariantCulture);
                            m_RefreshToken = lines[3];
                            break;

                        default:
                            throw new Exception("Deserialization: Unexpected version.");
                    }
                }
                catch (Exception)
                {
                    m_AccessToken = string.Empty;
                    m_AccessTime = default(DateTime);
                    m_RefreshToken = string.Empty;
                }
            }
        }

        internal void Serialize(Serializer writer)
        {
            // An id is set before writing so the stream and the token file name agree.
            if (m_InstanceId.Equals(Guid.Empty))
                m_InstanceId = NewGuid();

            writer.Write(0); // version
            writer.Write(m_InstanceId);
            writer.Write(Timeout);

            SerializeTokens();
        }

        private void SerializeTokens()
        {
            if (m_InstanceId.Equals(Guid.Empty))
                m_InstanceId = NewGuid();

            // Rewrites the whole file in the four-line layout DeserializeTokens expects; the
            // invariant culture lets the time parse back on any locale.
            File.WriteAllLines(TokensFile(m_InstanceId),
                new string[] {
                "0",
                m_AccessToken,
                m_AccessTime.ToString(CultureInfo.InvariantCulture),
                m_RefreshToken },
                Encoding.UTF8
                );
        }

        /// <summary>
        /// Draws again while the candidate already has a token file in the current job's folder, so
        /// a new id never reuses an existing file there.
        /// </summary>
        private Guid NewGuid()
        {
            Guid guid;

            do
            {
                guid = Guid.NewGuid();
            }
            while (File.Exists(TokensFile(guid)));

            return guid;
        }

        private string TokensFile(Guid id)
        {
            // Gives <connector data dir>/Tokens/<job name>/<id>.CBTokens; with an empty job name,
            // Path.Combine drops that part and the file sits directly under Tokens. The folder is
            // created on every call, reads included.
            var dir = Path.Combine(Path.Combine(Utilities.GetSpecialName(Utilities.SpecialName.ConnectorDataDirectory,
                ExportConnector.StringId), "Tokens"), m_JobName);

            Utilities.CreateDirectory(dir);

            return Path.Combine(dir, id + ".CBTokens");
        }

        #endregion
    }
}
