// Stand-in: MWControlSuite's multi-selection tree view, with the members that MyPollsForm uses.
// A click selects a node; with Ctrl held it adds the node to the selection or takes it out.
using System.Collections;
using System.Windows.Forms;

namespace MWControlSuite
{
    public class MWTreeView : TreeView
    {
        private Hashtable selNodes = new Hashtable();
        private Hashtable checkedNodes = new Hashtable();

        /// <summary>The selected nodes, each as an MWTreeNodeWrapper keyed by its node's hash code.</summary>
        public Hashtable SelNodes
        {
            get { return selNodes; }
            set { selNodes = value ?? new Hashtable(); }
        }

        public Hashtable CheckedNodes
        {
            get { return checkedNodes; }
            set { checkedNodes = value ?? new Hashtable(); }
        }

        public MWCacheBrushes MWCB { get; set; }

        public MWCachePens MWCP { get; set; }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (e.Node == null)
            {
                return;
            }
            int key = e.Node.GetHashCode();
            if ((ModifierKeys & Keys.Control) == 0)
            {
                selNodes.Clear();
                selNodes.Add(key, new MWTreeNodeWrapper(e.Node));
            }
            else if (selNodes.ContainsKey(key))
            {
                selNodes.Remove(key);
            }
            else
            {
                selNodes.Add(key, new MWTreeNodeWrapper(e.Node));
            }
        }
    }

    public class MWTreeNodeWrapper
    {
        public MWTreeNodeWrapper(TreeNode node)
        {
            Node = node;
        }

        public TreeNode Node { get; }
    }

    /// <summary>The brushes that the tree view draws with; the stand-in draws as TreeView does.</summary>
    public class MWCacheBrushes
    {
    }

    /// <summary>The pens that the tree view draws with; the stand-in draws as TreeView does.</summary>
    public class MWCachePens
    {
    }
}
