// Stand-in for DevExpress.XtraTreeList (not served here): a one-column tree over the WinForms
// TreeView, with the members that BrowseFolderDialog uses.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Data;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs e);

    public class BeforeExpandEventArgs : System.EventArgs
    {
        public BeforeExpandEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }
    }

    public class TreeListOptionsView
    {
        /// <summary>
        /// This stub only stores the value. In DevExpress it shows or hides the indicator column.
        /// </summary>
        public bool ShowIndicator { get; set; }
    }

    public class TreeList : TreeView, ISupportInitialize
    {
        // Node ids are handed out in order and never reused; RootValue is the parent id of the
        // top-level nodes.
        private readonly List<TreeListNode> m_AllNodes = new List<TreeListNode>();

        /// <summary>
        /// The columns are only kept in this stub. Each node shows nodeData[0] alone as its text,
        /// where a DevExpress TreeList draws a cell for each column.
        /// </summary>
        public List<TreeListColumn> Columns { get; } = new List<TreeListColumn>();

        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();

        public object RootValue
        {
            get { return -1; }
        }

        public TreeListNode FocusedNode
        {
            get { return (TreeListNode)SelectedNode; }
            set { SelectedNode = value; }
        }

        public new event BeforeExpandEventHandler BeforeExpand;

        public TreeListNode AppendNode(object[] nodeData, int parentNodeId, object tag)
        {
            return AppendNode(nodeData, parentNodeId == (int)RootValue ? null : m_AllNodes[parentNodeId], tag);
        }

        public TreeListNode AppendNode(object[] nodeData, TreeListNode parentNode, object tag)
        {
            var node = new TreeListNode { Text = nodeData[0].ToString(), Tag = tag };

            m_AllNodes.Add(node);
            (parentNode == null ? Nodes : parentNode.Nodes).Add(node);

            return node;
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            BeforeExpand?.Invoke(this, new BeforeExpandEventArgs((TreeListNode)e.Node));
            base.OnBeforeExpand(e);
        }

        public void BeginInit()
        {
            BeginUpdate();
        }

        public void EndInit()
        {
            EndUpdate();
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode : TreeNode
    {
        /// <summary>
        /// Setting it on a node without children adds an empty child, so the expander shows
        /// before BeforeExpand loads the real ones.
        /// </summary>
        public bool HasChildren
        {
            get { return 0 < Nodes.Count; }
            set
            {
                if (value && 0 == Nodes.Count)
                    Nodes.Add(new TreeNode());
                else if (!value)
                    Nodes.Clear();
            }
        }

        public bool Expanded
        {
            get { return IsExpanded; }
            set
            {
                if (value)
                    Expand();
                else
                    Collapse();
            }
        }
    }
}

namespace DevExpress.XtraTreeList.Data
{
    public enum UnboundColumnType
    {
        Bound,
        String
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; }
        public bool AllowFocus { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowMoveToCustomizationForm { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class TreeListColumn
    {
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public string Name { get; set; }
        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
        public UnboundColumnType UnboundType { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
    }
}
