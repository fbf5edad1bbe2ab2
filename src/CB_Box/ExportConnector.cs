/*
 * Carries one job between the host and Box. Setup checks activation, signs in and lets the user
 * pick a folder and template; Export repeats the activation and sign-in checks, then uploads
 * through a new BoxConnector over the same connection settings. The folder, template and
 * connection settings live in fields that SerializeSettings writes and DeserializeSettings
 * replaces, so the host must load a job's saved blob before Export for the choices made in Setup
 * to apply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using Kofax.Eclipse.Base;
using CB_Box.Box;
using CB_Box.Dialog;
using GALRANIA.Common;

namespace CB_Box
{
    /// <summary>
    /// What the host program loads and calls: a job's setup, its settings blob and its exports.
    /// </summary>
    public class ExportConnector
    {
        /// <summary>
        /// Names the connector's data directory.
        /// </summary>
        public const string StringId = "CB_Box";

        private readonly IApplication m_Application;
        /// <summary>
        /// Replaced whole by DeserializeSettings; SignIn loads this job's tokens into it on each
        /// call.
        /// </summary>
        private ConnectionSettings m_ConnectionSettings = new ConnectionSettings();
        /// <summary>
        /// An empty folder makes Export upload into Box's root.
        /// </summary>
        private string m_Folder = string.Empty;
        /// <summary>
        /// The parameterless Template, the same entry the setup dialog lists first for no metadata.
        /// </summary>
        private Template m_Template = new Template();

        public ExportConnector(IApplication application)
        {
            m_Application = application;
        }

        #region Public Methods

        /// <summary>
        /// False when the connector is still not activated, the job not signed in, or the setup
        /// dialog cancelled.
        /// </summary>
        public bool Setup(string jobName)
        {
            UserLookAndFeel.Default.SkinName = AppProfileSettings.Instance.ThemeName;

            if (!Activated())
            {
                // The dialog is prefilled with the saved code; its result is ignored, and only the
                // second check decides.
                using (var activationDialog = new ActivationDialog(m_Application))
                {
                    activationDialog.ActivationCode = ExportConnectorSettings.Instance.Code;
                    activationDialog.ShowDialog();
                }

                if (!Activated())
                    return false;
            }

            if (!SignIn(jobName))
                return false;

            // The dialog gets its own BoxConnector to browse folders and list templates, plus the
            // current choices to preselect; cancelling keeps the old choices.
            using (var setupDialog = new SetupDialog(new BoxConnector(jobName, m_ConnectionSettings), m_Folder, m_Template))
            {
                if (DialogResult.OK != setupDialog.ShowDialog())
                    return false;

                m_Folder = setupDialog.Folder;
                m_Template = setupDialog.Template;
            }

            return true;
        }

        public void Export(string jobName, string filePath, IDictionary<string, string> indexValues)
        {
            if (!Activated())
                throw new Exception("The export connector is not activated.");

            if (!SignIn(jobName))
                throw new Exception("The job is not signed in to Box.");

            // A new BoxConnector for each export, over the connection settings just signed in.
            new BoxConnector(jobName, m_ConnectionSettings).Export(m_Folder, m_Template, filePath, indexValues);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks the saved activation code again.
        /// </summary>
        private bool Activated()
        {
            try
            {
                // Verifies the code read from the activation file against this host's serial
                // number and licence level; any exception, an empty code included, gives false,
                // and its message is lost.
                ExportConnectorSettings.Instance.Load(ExportConnectorSettings.Instance.Code,
                    m_Application.SerialNumber, m_Application.LicenseLevel);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool SignIn(string jobName)
        {
            m_ConnectionSettings.LoadTokens(jobName);
            m_ConnectionSettings.Login(jobName);

            return m_ConnectionSettings.Connected;
        }

        #endregion

        #region Serialization

        public void SerializeSettings(Stream stream)
        {
            var writer = new Serializer(stream);

            // The field order is the format: version, connection settings, folder, template id,
            // template name; DeserializeSettings reads them in the same order.
            writer.Write(0); // version
            m_ConnectionSettings.Serialize(writer);
            writer.Write(m_Folder);
            writer.Write(m_Template.Id);
            writer.Write(m_Template.Name);
        }

        public void DeserializeSettings(Stream stream)
        {
            var reader = new Deserializer(stream);

            // A version other than 0 throws before any field is replaced; a blob cut short later
            // throws midway, after the fields read so far have been replaced.
            if (0 != reader.ReadInt32())
                throw new Exception("Deserialization: Unexpected version.");

            m_ConnectionSettings = ConnectionSettings.Deserialize(reader);
            m_Folder = reader.ReadString();

            var id = reader.ReadString();

            // The id is written before the name, but the Template constructor takes the name
            // first, hence the local.
            m_Template = new Template(reader.ReadString(), id);
        }

        #endregion
    }
}
