// Stand-in for DevExpress.XtraEditors (not served here): the editors that the connector's
// dialogs use, over plain WinForms controls.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Assumed
    /// </summary>
    public class XtraForm : Form
    {
    }

    public class SimpleButton : Button
    {
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
        }
    }

    public class ListBoxControl : ListBox
    {
    }

    public class TextEdit : TextBox
    {
        public TextEdit()
        {
            Properties = new RepositoryItemTextEdit(this);
        }

        public RepositoryItemTextEdit Properties { get; }
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemComboBox(this);
        }

        public RepositoryItemComboBox Properties { get; }
    }

    public class RepositoryItemTextEdit : ISupportInitialize
    {
        private readonly TextBox m_Owner;

        internal RepositoryItemTextEdit(TextBox owner)
        {
            m_Owner = owner;
        }

        public bool ReadOnly
        {
            get { return m_Owner.ReadOnly; }
            set { m_Owner.ReadOnly = value; }
        }

        public void BeginInit()
        {
            m_Owner.SuspendLayout();
        }

        public void EndInit()
        {
            m_Owner.ResumeLayout();
        }
    }

    public class RepositoryItemComboBox
    {
        private readonly ComboBox m_Owner;

        internal RepositoryItemComboBox(ComboBox owner)
        {
            m_Owner = owner;
        }

        public ComboBox.ObjectCollection Items
        {
            get { return m_Owner.Items; }
        }
    }

    public static class XtraMessageBox
    {
        /// <summary>
        /// Shows the plain WinForms message box, without the skin that the DevExpress
        /// XtraMessageBox draws.
        /// </summary>
        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public static readonly UserLookAndFeel Default = new UserLookAndFeel();

        /// <summary>
        /// This stub only stores the name. In DevExpress, setting it changes the skin of the forms
        /// that use the default look and feel.
        /// </summary>
        public string SkinName { get; set; }
    }
}
