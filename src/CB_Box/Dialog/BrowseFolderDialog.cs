/*
 * Shows a modal folder picker over a BoxConnector's folder tree and loads subfolders only when a
 * node is expanded. Load starts a timer whose single tick builds the root node and walks the
 * preset path. Each expansion raises BeforeExpand, which fetches that node's children. The Folder
 * getter then reports the path of the focused node.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Data;
using DevExpress.XtraTreeList.Nodes;
using CB_Box.Box;
using GALRANIA.Common;


namespace CB_Box.Dialog
{
	internal class BrowseFolderDialog : DevExpress.XtraEditors.XtraForm
	{
		private readonly BoxConnector m_Connector;
		private string m_Folder;

		private IContainer components;
		private TreeListColumn colFolder;
		private SimpleButton btnOK;
		private TreeList lstFolders;
		private SimpleButton btnCancel;
		private Timer timerLoad;


		/// <summary><c>Folder</c> property</summary>
		internal string Folder
		{
			get
			{
				// Setting Folder only seeds the starting path; reading it returns the focused
				// node's path, or an empty string when nothing is focused.
				if (lstFolders.FocusedNode != null)
					return ((Folder)lstFolders.FocusedNode.Tag).Path;
				else
					return string.Empty;
			}
			set { m_Folder = value; }
		}


		internal BrowseFolderDialog(BoxConnector connector)
		{
			m_Connector = connector;

			InitializeComponent();
		}


		private void BrowseFolderDialog_Load(object sender, EventArgs e)
		{
			timerLoad.Enabled = true;
		}


		private void timerLoad_Tick(object sender, EventArgs e)
		{
			TreeListNode node;
			TreeListNode root_node;
			bool found;

			// Turned off first so that the tree is built by one tick only.
			timerLoad.Enabled = false;

			using (new WaitCursor(this))
			{
				MinimumSize = Size;
				lstFolders.Nodes.Clear();
				node = lstFolders.AppendNode(new object[] { m_Connector.MainFolder.Name },
					(int)lstFolders.RootValue, m_Connector.MainFolder);
				if (0 < m_Connector.GetFolders((Folder)node.Tag).Length)
				{
					node.HasChildren = true;
					node.Expanded = true;
				}

				root_node = null;
				// Walks the slash-separated segments: for "Main/A/B" the first segment must equal
				// the root's name, then A and B must match children in turn; the walk stops at the
				// first mismatch, leaving the deepest match focused.
				foreach (string folder in m_Folder.Split('/'))
				{
					if (root_node == null)
					{
						if (((Folder)node.Tag).Name != folder)
							break;

						root_node = node;
					}
					else
					{
						found = false;

						foreach (TreeListNode child_node in root_node.Nodes)
						{
							if (((Folder)child_node.Tag).Name == folder)
							{
								root_node = child_node;
								found = true;

								break;
							}
						}

						if (!found)
							break;
					}

					lstFolders.FocusedNode = root_node;
					lstFolders.Update();
					// Expanding here loads the node's children, which the next segment searches.
					root_node.Expanded = true;
				}
			}
		}


		private void lstFolders_BeforeExpand(object sender, BeforeExpandEventArgs e)
		{
			TreeListNode node;

			using (new WaitCursor(this))
			{
				// Cleared so that a repeated expansion doesn't duplicate children; each child is
				// marked expandable without checking for subfolders.
				e.Node.Nodes.Clear();

				foreach (Folder folder in m_Connector.GetFolders((Folder)e.Node.Tag))
				{
					node = lstFolders.AppendNode(new object[] { folder.Name }, e.Node, folder);
					node.HasChildren = true;
				}
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			components = new Container();
			colFolder = new TreeListColumn();
			btnOK = new SimpleButton();
			lstFolders = new TreeList();
			btnCancel = new SimpleButton();
			timerLoad = new Timer(components);
			((ISupportInitialize)lstFolders).BeginInit();
			SuspendLayout();

			// colFolder
			colFolder.Caption = "Folder";
			colFolder.FieldName = "Folder";
			colFolder.Name = "colFolder";
			colFolder.OptionsColumn.AllowEdit = false;
			colFolder.OptionsColumn.AllowFocus = false;
			colFolder.OptionsColumn.AllowMove = false;
			colFolder.OptionsColumn.AllowMoveToCustomizationForm = false;
			colFolder.OptionsColumn.ReadOnly = true;
			colFolder.UnboundType = UnboundColumnType.String;
			colFolder.Visible = true;
			colFolder.VisibleIndex = 0;

			// btnOK
			btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(148, 385);
			btnOK.Name = "btnOK";
			btnOK.Size = new Size(75, 23);
			btnOK.TabIndex = 1;
			btnOK.Text = "OK";

			// lstFolders
			lstFolders.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lstFolders.Columns.AddRange(new TreeListColumn[] { colFolder });
			lstFolders.Location = new Point(12, 12);
			lstFolders.Name = "lstFolders";
			lstFolders.OptionsView.ShowIndicator = false;
			lstFolders.Size = new Size(292, 361);
			lstFolders.TabIndex = 0;
			lstFolders.BeforeExpand += new BeforeExpandEventHandler(lstFolders_BeforeExpand);

			// btnCancel
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(229, 385);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new Size(75, 23);
			btnCancel.TabIndex = 2;
			btnCancel.Text = "Cancel";

			// timerLoad
			timerLoad.Tick += new EventHandler(timerLoad_Tick);

			// BrowseFolderDialog
			AcceptButton = btnOK;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			ClientSize = new Size(316, 420);
			Controls.Add(btnOK);
			Controls.Add(lstFolders);
			Controls.Add(btnCancel);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "BrowseFolderDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Select the Destination Folder";
			Load += new EventHandler(BrowseFolderDialog_Load);
			((ISupportInitialize)lstFolders).EndInit();
			ResumeLayout(false);
		}
	}
}
