/*
 * Wraps each ITreeNode in a WinForms TreeNode whose Tag holds it, and loads children lazily. A
 * node that can have children gets an untagged dummy child, OnBeforeExpand swaps that dummy for
 * real children from ITreeNode.Children, and OnAfterCollapse throws them away again. Because of
 * this, a node counts as expanded exactly when its first child has a Tag, and the checked-node and
 * expanded-path walks rely on that. Check state flows from a parent to its loaded children in
 * CreateTreeNode and OnAfterCheck, skipping directory and file nodes matched by the exclusion
 * filters. Nodes can be found by ITreeNode reference or by full path, and expanded paths can be
 * saved as a ';'-joined string and restored.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;

using DalteNex.Util;

namespace DalteNex.GuiUtil
{
    #region class GartatiaTreeView

    /// <summary>
    /// A TreeView that offers some specialized interface. Different I'd say. Note: It's not smart
    /// or anything, it just aint like other treeviews.
    /// </summary>
    public class GartatiaTreeView : TreeView
    {
        public GartatiaTreeView()
        {
            // The ImageList belongs to this control and is filled lazily by CreateTreeNode with
            // one image per ITreeNode type; Dispose releases it.
            ImageList = new ImageList();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && ImageList != null)
            {
                ImageList.Dispose();
                ImageList = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds a new object to the tree and assigns a root node representing it. The object should be an ITreeNode.
        /// </summary>
        /// <param name="node"></param>
        public void AddRoot(ITreeNode node)
        {
            // Only roots go straight into Nodes; deeper nodes are created when their parent
            // expands.
            Nodes.Add(CreateTreeNode(null, node));
        }

        /// <summary>
        /// Gets the selected ITreeNode
        /// </summary>
        public ITreeNode SelectedITreeNode
        {
            get
            {
                TreeNode n = this.SelectedNode;
                if (n != null)
                {
                    // The Tag is the ITreeNode the node was built from in CreateTreeNode.
                    return (ITreeNode)n.Tag;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the checked nodes of the tree.
        /// </summary>
        public ICollection CheckedNodes
        {
            get
            {
                ArrayList list = new ArrayList();
                // Only loaded nodes are visited; GetCheckedNodes decides how expanded parents are
                // treated.
                GetCheckedNodes(list, this.Nodes);
                return list;
            }
        }

        /// <summary>
        /// Sets the check state for the assigned node.
        /// </summary>
        /// <param name="node">The node to check, that has been added to the tree</param>
        /// <param name="state"></param>
        public void SetChecked(ITreeNode node, bool state)
        {
            // Searches only nodes that are currently loaded, so an ITreeNode under a collapsed
            // parent is not found and the call does nothing.
            TreeNode t = this.GetTreeNode(node);
            if (t != null)
            {
                t.Checked = state;
            }
        }

        public void SetCheckedAll(bool state)
        {
            SetCheckedAll(this.Nodes, state);
        }

        /// <summary>
        /// Gets and sets the full paths of the expanded nodes of this tree, separated by ';'.
        /// Setting it expands the respective nodes and makes them visible.
        /// </summary>
        public String ExpandedNodeString
        {
            get
            {
                // Paths are collected in pre-order, parents before their children, and the setter
                // depends on that order.
                StringCollection names = new StringCollection();
                GetExpandedNodes(names, this.Nodes);
                String[] array = new string[names.Count];
                names.CopyTo(array, 0);
                return String.Join(";", array);
            }
            set
            {
                // Each path is looked up after earlier ones were expanded, and Expand loads
                // children through OnBeforeExpand, so a nested path is found only if its ancestors
                // come earlier in the list, as the getter produces.
                foreach (String name in value.Split(';'))
                {
                    TreeNode t = this.GetTreeNode(name);
                    if (t != null)
                    {
                        t.Expand();
                        t.EnsureVisible();
                    }
                }
            }
        }

        /// <summary>
        /// Turns to the nodes corresponding to the given full paths and optionally checks them.
        /// </summary>
        /// <param name="fullPaths"></param>
        /// <param name="check"></param>
        public void GoToNodes(ICollection fullPaths, bool check)
        {
            ArrayList nodes = new ArrayList();

            // Redraw is suspended while many nodes are expanded.
            this.BeginUpdate();
            try
            {

            foreach (String fullPath in fullPaths)
            {
                Log.Trace("GoToNode({0},{1})", fullPath, check);
                // Every path is walked from the first root; the root's own text is never compared,
                // only that of its descendants.
                TreeNode node = this.Nodes[0];
                if (node != null)
                {
                    foreach (String pathPart in fullPath.Split(FileSystem.DirectorySeparators))
                    {
                        String toFind = pathPart;
                        // An empty part comes from a leading separator: "/usr/lib" splits into "",
                        // "usr", "lib", so the first step looks for a child titled "/".
                        if (toFind.Length == 0)
                        {
                            toFind = @"/";
                        }

                        Log.Trace("GoToNode: node={1}; part: {0}", toFind, node.FullPath);
                        // Goes through the private Expand so the children are loaded before they
                        // are compared.
                        this.Expand(node);

                        TreeNode n;
                        for (n = node.FirstNode; n != null; n = n.NextNode)
                        {
                            Log.Trace("\t\tComparing: {0}", n.Text);
                            if (n.Text == toFind)
                            {
                                break;
                            }
                        }

                        // A part with no matching child leaves node where it is, and the walk
                        // carries on with the next part from there.
                        if (n != null)
                        {
                            node = n;
                        }
                    }
                }

                // A path that matched nothing is still at the root and is not collected.
                if (node != null && node != this.Nodes[0])
                {
                    nodes.Add(node);
                }
            }

            }
            finally
            {
                this.EndUpdate();
            }

            // Checking happens after EndUpdate; each Checked assignment raises OnAfterCheck, which
            // also checks the node's loaded children.
            foreach (TreeNode node in nodes)
            {
                if (check && !IsExcluded(node))
                {
                    node.Checked = true;
                }
            }
        }
        #region internals

        /// <summary>
        /// Maps an ITreeNode runtime type name to its index in ImageList.
        /// </summary>
        private Hashtable _imageMap = new Hashtable();

        private void GetCheckedNodes(ArrayList list, TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                // A first child with a Tag means real children are loaded, so the walk descends
                // and doesn't add the parent. Any other node, leaf or collapsed, is added if
                // checked, so a checked collapsed folder yields one entry instead of its
                // descendants.
                if (n.Nodes.Count > 0 && n.Nodes[0].Tag != null)
                {
                    // Recursive
                    GetCheckedNodes(list, n.Nodes);
                }
                else
                {
                    if (n.Checked == true)
                    {
                        list.Add(n.Tag);
                    }
                }
            }
        }

        private void GetExpandedNodes(StringCollection list, TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                // Same expanded test as GetCheckedNodes; FullPath is built with the control's
                // PathSeparator.
                if (n.Nodes.Count > 0 && n.Nodes[0].Tag != null)
                {
                    list.Add(n.FullPath);
                    GetExpandedNodes(list, n.Nodes);
                }
            }
        }

        private TreeNode CreateTreeNode(TreeNode parent, ITreeNode node)
        {
            TreeNode n = new TreeNode(node.Title);
            n.Tag = node;

            // Initial checked state
            if (parent != null)
            {
                // A new child inherits the parent's check unless it is excluded: a file matching
                // ExcludeFiles under a checked folder is created unchecked.
                bool isParentChecked = parent.Checked;
                if (isParentChecked && IsExcluded(n))
                {
                    isParentChecked = false;
                }
                n.Checked = isParentChecked;
            }

            if ((node.Flags & ITreeNodeFlags.CanHaveChildren) != 0)
            {
                // An untagged dummy child gives the node an expand button; OnBeforeExpand replaces
                // it.
                n.Nodes.Add(new TreeNode("bogus"));
            }

            Image image = node.Icon;
            if (image != null)
            {
                // Images are cached per runtime type: the first node of a type with an icon adds
                // its image, say as index 0, and every later node of that type reuses index 0
                // whatever its own Icon is. White is passed as the transparent color.
                String key = node.GetType().ToString();
                if (!_imageMap.Contains(key))
                {
                    _imageMap.Add(key, ImageList.Images.Count);
                    ImageList.Images.Add(image, Color.White);
                }

                n.ImageIndex = n.SelectedImageIndex = (int)_imageMap[key];
            }
            else
            {
                // -1 means no image; SelectedImageIndex is left unchanged here.
                n.ImageIndex = -1;
            }

            if ((node.Flags & ITreeNodeFlags.DefaultExpanded) != 0)
            {
                n.Expand();
            }

            return n;
        }

        private TreeNode GetTreeNode(ITreeNode node)
        {
            return GetTreeNode(this.Nodes, node);
        }

        private TreeNode GetTreeNode(String fullPath)
        {
            return GetTreeNode(this.Nodes, fullPath);
        }

        /// <summary>
        /// Gets the tree node for the given node, searching through the given collection recursively.
        /// </summary>
        /// <param name="searchSpace"></param>
        /// <param name="node"></param>
        private static TreeNode GetTreeNode(TreeNodeCollection searchSpace, ITreeNode node)
        {
            foreach (TreeNode n in searchSpace)
            {
                // Matches by reference equality on the Tag, searching depth-first over loaded
                // nodes.
                if (n.Tag == node)
                {
                    return n;
                }
                else
                {
                    TreeNode rec = GetTreeNode(n.Nodes, node);
                    if (rec != null)
                    {
                        return rec;
                    }
                }
            }
            return null;
        }

        private static TreeNode GetTreeNode(TreeNodeCollection searchSpace, String fullPath)
        {
            foreach (TreeNode n in searchSpace)
            {
                String fp = n.FullPath;
                // Descends only into nodes whose full path is a text prefix of the target: for
                // "C:\a\b" it enters "C:", then "C:\a". For "C:\ab" it also enters "C:\a", finds
                // nothing there and moves on to the siblings.
                if (fullPath.Length >= fp.Length && fullPath.StartsWith(fp))
                {
                    if (fullPath == fp)
                    {
                        return n;
                    }
                    else
                    {
                        TreeNode rec = GetTreeNode(n.Nodes, fullPath);
                        if (rec != null)
                        {
                            return rec;
                        }
                    }
                }
            }
            return null;
        }

        private void SetCheckedAll(TreeNodeCollection searchSpace, bool state)
        {
            foreach (TreeNode n in searchSpace)
            {
                // Setting Checked runs OnBeforeCheck and OnAfterCheck, and Uncheckable nodes keep
                // their state. The recursion then assigns state to every child directly, replacing
                // what OnAfterCheck set.
                n.Checked = state;
                SetCheckedAll(n.Nodes, state);
            }
        }

        private void Expand(TreeNode treeNode)
        {
            // OnBeforeExpand is raised by hand so children are loaded, or the expand cancelled,
            // before Expand runs; an already expanded node skips this and keeps its children.
            if (!treeNode.IsExpanded)
            {
                TreeViewCancelEventArgs ev = new TreeViewCancelEventArgs(treeNode, false, TreeViewAction.Expand);
                OnBeforeExpand(ev);
                if (ev.Cancel)
                {
                    return;
                }
            }

            treeNode.Expand();
            treeNode.EnsureVisible();
        }

        #endregion internals

        #region File Exclusion

        private FileSystem.FilenameFilter filterExcludeDirs;

        public FileSystem.FilenameFilter ExcludeDirs
        {
            get
            {
                // A filter without patterns is reported as null, so callers need only a null test.
                if (filterExcludeDirs == null || !filterExcludeDirs.HasPatterns)
                {
                    return null;
                }
                return filterExcludeDirs;
            }
            set
            {
                filterExcludeDirs = value;
            }
        }

        private FileSystem.FilenameFilter filterExcludeFiles;

        public FileSystem.FilenameFilter ExcludeFiles
        {
            get
            {
                if (filterExcludeFiles == null || !filterExcludeFiles.HasPatterns)
                {
                    return null;
                }
                return filterExcludeFiles;
            }
            set
            {
                filterExcludeFiles = value;
            }
        }

        private bool IsExcluded(TreeNode node)
        {
            // excluded
            if (node.Tag != null)
            {
                // Only DirectoryTreeNode and FileTreeNode tags are tested, against their Title;
                // any other tag, or none, is never excluded.
                if (this.ExcludeDirs != null && node.Tag is DirectoryTreeNode)
                {
                    return this.ExcludeDirs.Matches(((DirectoryTreeNode)node.Tag).Title);
                }
                else if (this.ExcludeFiles != null && node.Tag is FileTreeNode)
                {
                    return this.ExcludeFiles.Matches(((FileTreeNode) node.Tag).Title);
                }
            }

            return false;
        }

        #endregion File Exclusion

        #region tree events

        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            base.OnAfterCollapse(e);
            // Dropping the loaded children makes the next expand reload them from
            // ITreeNode.Children and makes GetExpandedNodes treat the node as collapsed. Their
            // check states are lost, and reloaded children inherit from the parent again.
            e.Node.Nodes.Clear();
            e.Node.Nodes.Add(new TreeNode("bogus"));
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            ITreeNode node = (ITreeNode)e.Node.Tag;
            // All current children, the dummy included, are cleared; a node without
            // CanHaveChildren ends up with none.
            e.Node.Nodes.Clear();

            if ((node.Flags & ITreeNodeFlags.CanHaveChildren) != 0)
            {
                Cursor old = this.Cursor;
                try
                {
                    // A wait cursor shows while Children is fetched; finally restores the previous
                    // cursor.
                    this.Cursor = Cursors.WaitCursor;
                    ICollection children = node.Children;
                    if (children != null)
                    {
                        foreach (ITreeNode child in children)
                        {
                            e.Node.Nodes.Add(CreateTreeNode(e.Node, child));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogLevel.Normal, "Error expanding `" + e.Node.Text + "`:\n\n" + ex.ToString());
                    // On failure the expand is cancelled and the dummy put back so the node can be
                    // expanded again later, then the exception goes on to the caller.
                    e.Cancel = true;
                    e.Node.Nodes.Add(new TreeNode("bogus"));
                    throw ex;
                }
                finally
                {
                    this.Cursor = old;
                }
            }
            // The BeforeExpand event is raised only after the children are loaded.
            base.OnBeforeExpand(e);
        }

        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            // Handlers run first; after them, a node whose ITreeNode has Uncheckable can't change
            // its check. Dummy nodes with no Tag are allowed.
            base.OnBeforeCheck(e);
            if (e.Cancel)
            {
                return;
            }

            ITreeNode n = (ITreeNode)e.Node.Tag;

            if (n != null && (n.Flags & ITreeNodeFlags.Uncheckable) != 0)
            {
                e.Cancel = true;
            }
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);

            // Cascades only to loaded children. Each child's assignment fires this method again,
            // so the change spreads through all loaded descendants, and excluded children get
            // false when the parent is checked.
            foreach (TreeNode n in e.Node.Nodes)
            {
                bool isParentChecked = e.Node.Checked;
                if (isParentChecked && IsExcluded(n))
                {
                    isParentChecked = false;
                }
                n.Checked = isParentChecked;
            }
        }

        #endregion tree events
    }
    #endregion
}
