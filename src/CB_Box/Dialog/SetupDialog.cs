/*
 * Dialog for a job's Box folder and metadata template. On load it lists the enterprise templates
 * after a blank first entry, preselecting the one whose Id matches the saved template. Choosing a
 * template reads and shows its fields from Box, and Browse opens a folder picker at the current
 * folder. The caller reads Folder and Template after the dialog returns OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using CB_Box.Box;
using GALRANIA.Common;


namespace CB_Box.Dialog
{
	/// <summary>
	/// The job's Box folder and metadata template; the first template entry means no metadata.
	/// </summary>
	internal class SetupDialog : DevExpress.XtraEditors.XtraForm
	{
		private readonly BoxConnector m_Connector;
		private readonly Template m_Template;

		private LabelControl lblFolder;
		private TextEdit txtFolder;
		private SimpleButton btnBrowse;
		private LabelControl lblTemplate;
		private ComboBoxEdit cboTemplate;
		private ListBoxControl lstFields;
		private SimpleButton btnOK;
		private SimpleButton btnCancel;


		internal string Folder
		{
			get { return txtFolder.Text; }
		}


		internal Template Template
		{
			get { return (Template)cboTemplate.SelectedItem; }
		}


		internal SetupDialog(BoxConnector connector, string folder, Template template)
		{
			m_Connector = connector;
			m_Template = template;

			InitializeComponent();

			txtFolder.Text = folder;
		}


		private void SetupDialog_Load(object sender, EventArgs e)
		{
			using (new WaitCursor(this))
			{
				// Added and selected before the Box call, so when no listed template has the saved
				// Id, the blank entry stays chosen.
				cboTemplate.Properties.Items.Add(new Template());
				cboTemplate.SelectedIndex = 0;

				foreach (Template template in m_Connector.GetTemplates())
				{
					cboTemplate.Properties.Items.Add(template);

					if (template.Id == m_Template.Id)
						cboTemplate.SelectedItem = template;
				}
			}
		}


		private void cboTemplate_SelectedIndexChanged(object sender, EventArgs e)
		{
			using (new WaitCursor(this))
			{
				lstFields.Items.Clear();

				// The blank entry has an empty Id and shows no fields; any other choice asks Box
				// for the schema each time it is selected.
				if (0 < Template.Id.Length)
					lstFields.Items.AddRange(m_Connector.GetFields(Template));
			}
		}


		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (var dialog = new BrowseFolderDialog(m_Connector))
			{
				dialog.Folder = txtFolder.Text;

				if (DialogResult.OK == dialog.ShowDialog(this))
					txtFolder.Text = dialog.Folder;
			}
		}


		private void InitializeComponent()
		{
			lblFolder = new LabelControl();
			txtFolder = new TextEdit();
			btnBrowse = new SimpleButton();
			lblTemplate = new LabelControl();
			cboTemplate = new ComboBoxEdit();
			lstFields = new ListBoxControl();
			btnOK = new SimpleButton();
			btnCancel = new SimpleButton();
			((ISupportInitialize)txtFolder.Properties).BeginInit();
			SuspendLayout();

			// lblFolder
			lblFolder.Location = new Point(12, 15);
			lblFolder.Name = "lblFolder";
			lblFolder.TabIndex = 0;
			lblFolder.Text = "Folder:";

			// txtFolder
			txtFolder.Location = new Point(80, 12);
			txtFolder.Name = "txtFolder";
			txtFolder.Properties.ReadOnly = true;
			txtFolder.Size = new Size(224, 20);
			txtFolder.TabIndex = 1;

			// btnBrowse
			btnBrowse.Location = new Point(310, 10);
			btnBrowse.Name = "btnBrowse";
			btnBrowse.Size = new Size(75, 23);
			btnBrowse.TabIndex = 2;
			btnBrowse.Text = "Browse...";
			btnBrowse.Click += new EventHandler(btnBrowse_Click);

			// lblTemplate
			lblTemplate.Location = new Point(12, 45);
			lblTemplate.Name = "lblTemplate";
			lblTemplate.TabIndex = 3;
			lblTemplate.Text = "Template:";

			// cboTemplate
			cboTemplate.Location = new Point(80, 42);
			cboTemplate.Name = "cboTemplate";
			cboTemplate.Size = new Size(305, 20);
			cboTemplate.TabIndex = 4;
			cboTemplate.SelectedIndexChanged += new EventHandler(cboTemplate_SelectedIndexChanged);

			// lstFields
			lstFields.Location = new Point(80, 72);
			lstFields.Name = "lstFields";
			lstFields.Size = new Size(305, 150);
			lstFields.TabIndex = 5;

			// btnOK
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(229, 235);
			btnOK.Name = "btnOK";
			btnOK.Size = new Size(75, 23);
			btnOK.TabIndex = 6;
			btnOK.Text = "OK";

			// btnCancel
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(310, 235);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(75, 23);
			btnCancel.TabIndex = 7;
			btnCancel.Text = "Cancel";

			// SetupDialog
			AcceptButton = btnOK;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			ClientSize = new Size(397, 270);
			Controls.Add(lblFolder);
			Controls.Add(txtFolder);
			Controls.Add(btnBrowse);
			Controls.Add(lblTemplate);
			Controls.Add(cboTemplate);
			Controls.Add(lstFields);
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "SetupDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Box Export Settings";
			Load += new EventHandler(SetupDialog_Load);
			((ISupportInitialize)txtFolder.Properties).EndInit();
			ResumeLayout(false);
		}
	}
}
