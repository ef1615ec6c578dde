/*
 * Lets the user pick polls from a tree of poll groups loaded from a web API and collects the
 * chosen polls into SelectedPolls before closing with OK. Each showing resets the state, puts a
 * loading node in the tree and calls FetchGroups, whose ApiTask hands the response to ParseGroups;
 * that builds one node per group on the UI thread. A group's polls are fetched only when it is
 * expanded or selected, through getPollsForGroup, which fills the node and marks its tag loaded.
 * selectPolls adds chosen polls and the polls of chosen groups, counting unfinished group fetches
 * so the dialog finishes only when the last one returns. Rejected or failed group loads close the
 * form and set Forbidden or ServerError for the caller to read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;
using System.Net;
using JalvoRio.ErrorHandling;
using JalvoRio.PowerPointAdaptee.Properties;

namespace JalvoRio.PowerPointAdaptee
{
    public class MyPollsForm : Form
    {
        private class Shortcut
        {
            public string combo;
            public Action action;
        }

        /// <summary>
        /// Ordered by ByGroupAndSequence; a poll that compares equal to one already in the set is
        /// not added again, so choosing a poll and its group adds it once.
        /// </summary>
        public SortedSet<NodeTag> SelectedPolls { get; private set; }
        /// <summary>
        /// Set when the groups request is rejected, before the form closes, so a caller can tell
        /// this apart from a cancel.
        /// </summary>
        public bool Forbidden { get; private set; }
        public bool ServerError { get; private set; }

        public Adaptee adapter { get; set; }

        /// <summary>
        /// Count of group poll fetches that selectPolls started and whose callbacks have not run
        /// yet; the dialog finishes only when it falls back to zero.
        /// </summary>
        int groupFetchesInFlight = 0;
        /// <summary>
        /// Title set by InitializeComponent, kept so each showing can rebuild the title instead of
        /// adding the user name again.
        /// </summary>
        string oldTitle;

        private Button refresh;
        private Button select;
        private Button cancel;
        private Panel bottomPanel;
        private MWControlSuite.MWTreeView mwTreeView;
        private IContainer components = null;

        /// <summary>
        /// Key names typed so far, matched against the shortcuts' combos in ProcessCmdKey.
        /// </summary>
        string shortcutCombo = "";
        readonly Shortcut[] shortcuts = new Shortcut[]
        {
            new Shortcut
            {
                combo = "AWESOMETEST",
                action = () => {
                    Settings s = Settings.Default;
                }
            }

        };

        public MyPollsForm()
        {
            InitializeComponent();
            SelectedPolls = new SortedSet<NodeTag>(new ByGroupAndSequence());
            // Read after InitializeComponent so it holds the designer title.
            oldTitle = Text;

            mwTreeView.ImageList = new ImageList();
            // Poll types with no known icon get this image, so every node type has a key in the
            // list.
            mwTreeView.ImageList.Images.Add(NodeTag.Type.SomeOtherPoll.ImageKey(), Properties.Resources.transparent);
            mwTreeView.ImageList.Images.Add(NodeTag.Type.Group.ImageKey(), Properties.Resources.Folder);
            mwTreeView.ImageList.Images.Add(NodeTag.Type.FreeTextPoll.ImageKey(), Properties.Resources.ftp);
            mwTreeView.ImageList.Images.Add(NodeTag.Type.MultipleChoicePoll.ImageKey(), Properties.Resources.mcp);
            mwTreeView.ImageList.Images.Add(NodeTag.Type.Discourse.ImageKey(), Properties.Resources.discourse);
            mwTreeView.ImageList.Images.Add(NodeTag.Type.ClickableImage.ImageKey(), Properties.Resources.pin);

            // Registered in code, while BeforeExpand is wired in InitializeComponent.
            mwTreeView.NodeMouseDoubleClick += TreeNodeDoubleClick;
        }

        void ShowLoadingNode()
        {
            mwTreeView.Nodes.Clear();
            mwTreeView.Nodes.Add(createLoadingNode());
        }

        TreeNode createLoadingNode()
        {
            return new TreeNode("Loading Polls...");
        }

        void ParseGroups(dynamic response)
        {
            List<TreeNode> groups = new List<TreeNode>();
            // Each entry holds a group object with name, id and polls_count; e.g. name "A" with 3
            // polls shows as "A (3)".
            foreach (dynamic p in response)
            {
                TreeNode n = new TreeNode();
                n.Text = p.group.name + " (" + p.group.polls_count + ")";
                n.Tag = new NodeTag
                {
                    id = p.group.id,
                    type = NodeTag.Type.Group,
                    pollCount = p.group.polls_count,
                    json = p
                };
                n.ImageIndex = n.SelectedImageIndex = mwTreeView.ImageList.Images.IndexOfKey(NodeTag.Type.Group.ImageKey());
                // The placeholder child lets a group with polls show an expander before its polls
                // exist; expanding it starts getPollsForGroup, which replaces the placeholder.
                if (p.group.polls_count > 0) n.Nodes.Add(createLoadingNode());

                // The group named Ungrouped goes to the top of the list, ahead of all others, in
                // response order.
                if (p.group.name == "Ungrouped")
                {
                    groups.Insert(0, n);
                    n.Expand();
                }
                else
                {
                    groups.Add(n);
                }
            }

            // Invoke runs the tree change on the form's UI thread, so the API callback never
            // touches the control directly.
            this.Invoke(new Action(() =>
            {
                mwTreeView.Nodes.Clear();
                mwTreeView.Nodes.AddRange(groups.ToArray());
            }));
        }

        void FetchGroups()
        {
            Settings s = Settings.Default;
            NameValueCollection query = new NameValueCollection();
            // Asks for polls outside any group as well, which ParseGroups lists under Ungrouped.
            query.Add("include_ungrouped", "1");
            new ApiTask(s.api_url + s.groups_path)
            {
                parameters = query,
                success = ParseGroups,
                forbidden = (WebException ex) =>
                {
                    this.Invoke(new Action(() =>
                    {
                        Forbidden = true;
                        Close();
                    }));

                },
                fail = (Exception ex, Action<Exception> defaultFail) =>
                {
                    // The flag is set before the form closes, then the shared failure handling
                    // runs.
                    ServerError = true;
                    this.Invoke(new Action(Close));
                    defaultFail(ex);
                }
            }.Perform();
        }

        private void MyPollsForm_Shown(object sender, EventArgs e)
        {
            // Restoring the title first keeps repeated showings from stacking user-name suffixes.
            Text = oldTitle;
            // A new showing starts a new selection: group loads that an earlier one left pending
            // or failed are forgotten, and the insert button is ready again.
            groupFetchesInFlight = 0;
            select.Text = "Insert Selected Polls";
            select.Enabled = true;
            ShowLoadingNode();
            FetchGroups();
            Settings s = Settings.Default;
            // The user name is shown only when both a cookie and a name are stored.
            if (!string.IsNullOrEmpty(s.cookie_value) && !string.IsNullOrEmpty(s.user_name))
            {
                Text = oldTitle + " (" + s.user_name + ")";
            }
        }

        void TreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Called on every expansion; a group already loaded only skips the fetch.
            getPollsForGroup(e.Node);
        }

        void TreeNodeDoubleClick(Object sender, TreeNodeMouseClickEventArgs e)
        {
            // Double-clicking a group only toggles it; only a poll inserts, and the loading
            // placeholder, which has no tag, does nothing.
            if (e.Node.Tag is NodeTag tag && tag.type != NodeTag.Type.Group)
            {
                selectPolls();
            }
        }

        void select_Click(object sender, EventArgs e)
        {
            selectPolls();
        }

        void cancel_Click(object sender, EventArgs e)
        {
        }

        void refresh_Click(object sender, EventArgs e)
        {
            // ParseGroups replaces the whole tree with new group nodes, so every group is fetched
            // again when next opened.
            FetchGroups();
        }

        /// <summary>
        /// cb runs once the group's polls are in the tree: at once if they already are, or inside
        /// the UI-thread update after the fetch; any exception it throws goes to ErrorHandler
        /// instead of the caller.
        /// </summary>
        void getPollsForGroup(TreeNode parentNode, Action cb = null)
        {
            NodeTag tag = parentNode.Tag as NodeTag;
            if (tag.loaded)
            {
                if (cb != null)
                {
                    try
                    {
                        cb();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.Instance.HandleException(ex);
                    }
                }
            }
            else
            {

                Settings s = Settings.Default;
                NameValueCollection query = new NameValueCollection();
                query.Add("group_id", tag.id.ToString());
                query.Add("user_id", s.user_id);
                new ApiTask(s.api_url + s.polls_path)
                {
                    parameters = query,
                    success = (dynamic response) =>
                    {
                        List<TreeNode> polls = new List<TreeNode>();
                        foreach (dynamic p in response)
                        {
                            // dirty json parsing, icky
                            JObject o = (JObject)p;
                            // Each poll object has one property named after its poll type, whose
                            // value holds the poll fields; that name picks the icon and forms the
                            // url.
                            String typeString = o.Properties().ToArray()[0].Name;

                            NodeTag.Type type = NodeTag.typeLookup.ContainsKey(typeString) ? NodeTag.typeLookup[typeString] : NodeTag.Type.SomeOtherPoll;

                            TreeNode n = new TreeNode();
                            n.Text = o[typeString]["title"].ToString();
                            n.Tag = new NodeTag
                            {
                                id = int.Parse(o[typeString]["id"].ToString()),
                                type = type,
                                typeString = typeString,
                                description = o[typeString]["title"].ToString(),
                                sequence = float.Parse(o[typeString]["sequence"].ToString()),
                                url = String.Format("{0}/{1}s/{2}", s.htmlpolls_url, typeString, o[typeString]["permalink"].ToString()),
                                json = o,
                                groupId = tag.id
                            };
                            n.ImageIndex = n.SelectedImageIndex = mwTreeView.ImageList.Images.IndexOfKey(type.ImageKey());
                            polls.Add(n);
                        }
                        // Polls are shown by ascending sequence, e.g. 2.0, 0.5, 1.5 becomes 0.5,
                        // 1.5, 2.0.
                        polls = polls.OrderBy(p => (p.Tag as NodeTag).sequence).ToList();

                        this.Invoke(new Action(() =>
                        {
                            parentNode.Nodes.Clear();
                            parentNode.Nodes.AddRange(polls.ToArray());
                            // Set only after the nodes are in place, so a second expansion or
                            // selection uses them without refetching.
                            tag.loaded = true;
                            if (cb != null)
                            {
                                try
                                {
                                    cb();
                                }
                                catch (Exception ex)
                                {
                                    ErrorHandler.Instance.HandleException(ex);
                                }
                            }
                        }));
                    },
                    fail = (Exception ex, Action<Exception> defaultFail) =>
                    {
                        defaultFail(ex);
                        // On failure the whole form is hidden after the default handling, not just
                        // this group's load.
                        this.Invoke(new Action(Hide));
                    }
                }.Perform();
            }
        }

        void selectPolls()
        {
            Settings s = Settings.Default;
            String oldSelectText = select.Text;
            foreach (MWControlSuite.MWTreeNodeWrapper w in mwTreeView.SelNodes.Values)
            {
                TreeNode n = w.Node;
                NodeTag tag = n.Tag as NodeTag;
                // The loading placeholder has no tag and adds nothing.
                if (tag == null) continue;

                // Groups with no polls are skipped, as the warning text says.
                if (tag.type == NodeTag.Type.Group && tag.pollCount > 0)
                {
                    if (select.Enabled)
                    {
                        select.Text = "Inserting polls...";
                        select.Enabled = false;
                    }
                    // A loaded group's polls are added at once; others are fetched and added in
                    // the callback.
                    if (tag.loaded)
                        foreach (TreeNode n2 in n.Nodes)
                            selectPoll(n2.Tag as NodeTag);

                    else
                    {
                        // Incremented before the request starts, so the check after the loop
                        // cannot finish the dialog while this fetch is pending. E.g. two unloaded
                        // groups: the count goes to 2, the loop's check is skipped, and only the
                        // second callback to run sees 0 and finishes.
                        groupFetchesInFlight++;
                        getPollsForGroup(n, new Action(() =>
                        {
                            groupFetchesInFlight--;
                            foreach (TreeNode n2 in n.Nodes)
                                selectPoll(n2.Tag as NodeTag);

                            if (groupFetchesInFlight == 0)
                            {
                                if (SelectedPolls.Count > 0)
                                {
                                    Hide();
                                    DialogResult = DialogResult.OK;
                                }
                                else
                                {
                                    // Only this path puts the button back, as it was disabled when
                                    // the group fetch started.
                                    select.Text = oldSelectText;
                                    select.Enabled = true;
                                    showNoPollsMessagebox();
                                }
                            }
                        }));
                    }
                }
                else if (tag.type != NodeTag.Type.Group)
                    selectPoll(tag);
            }
            // Reached with zero when every chosen group was already loaded or only polls were
            // chosen, so the result is decided here.
            if (groupFetchesInFlight == 0)
            {
                if (SelectedPolls.Count > 0)
                {
                    Hide();
                    DialogResult = DialogResult.OK;
                }
                else
                    showNoPollsMessagebox();
            }
        }

        void showNoPollsMessagebox()
        {
            MessageBox.Show("You have not selected any polls. Select a poll or a group with polls, or click Cancel.", "No Polls Selected", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        void selectPoll(NodeTag tag)
        {
            SelectedPolls.Add(tag);
        }

        /// <summary>
        /// The base handler always runs first and its result is always returned, so the shortcut
        /// tracking never blocks normal key handling such as Enter and Escape.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Key names are appended as typed, e.g. A then B gives "AB".
            shortcutCombo += keyData.ToString();
            bool retVal = base.ProcessCmdKey(ref msg, keyData);

            // Backspace or Delete clears the typed sequence.
            if (keyData == Keys.Back || keyData == Keys.Delete)
            {
                shortcutCombo = "";
                return retVal;
            }
            else
            {
                // The first shortcut whose combo equals the sequence runs, and one that only
                // starts with it keeps the sequence; if none matches, the sequence is cleared so
                // the next key starts fresh.
                foreach (Shortcut s in shortcuts)
                {
                    if (s.combo == shortcutCombo)
                    {
                        s.action();
                        return retVal;
                    }
                    else if (s.combo.StartsWith(shortcutCombo))
                        // keep draggin' that shortcut, partner
                        return retVal;
                }

                shortcutCombo = "";
                return retVal;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter triggers the insert button through AcceptButton, and Escape or Cancel close the
        /// dialog with Cancel through the cancel button's DialogResult.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MyPollsForm));
            MWControlSuite.MWCacheBrushes cacheBrushes = new MWControlSuite.MWCacheBrushes();
            MWControlSuite.MWCachePens cachePens = new MWControlSuite.MWCachePens();
            select = new Button();
            cancel = new Button();
            bottomPanel = new Panel();
            refresh = new Button();
            mwTreeView = new MWControlSuite.MWTreeView();
            bottomPanel.SuspendLayout();
            SuspendLayout();

            select.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            select.Location = new Point(403, 12);
            select.Name = "select";
            select.Size = new Size(130, 23);
            select.TabIndex = 2;
            select.Text = "Insert Selected Polls";
            select.UseVisualStyleBackColor = true;
            select.Click += select_Click;

            cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(539, 12);
            cancel.Name = "cancel";
            cancel.Size = new Size(75, 23);
            cancel.TabIndex = 3;
            cancel.Text = "Cancel";
            cancel.UseVisualStyleBackColor = true;
            cancel.Click += cancel_Click;

            bottomPanel.Controls.Add(refresh);
            bottomPanel.Controls.Add(select);
            bottomPanel.Controls.Add(cancel);
            bottomPanel.Dock = DockStyle.Bottom;
            bottomPanel.Location = new Point(0, 266);
            bottomPanel.Name = "bottomPanel";
            bottomPanel.Size = new Size(624, 45);
            bottomPanel.TabIndex = 4;

            refresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            refresh.Image = Properties.Resources.RefreshDocViewHS;
            refresh.ImageAlign = ContentAlignment.MiddleLeft;
            refresh.Location = new Point(12, 12);
            refresh.Name = "refresh";
            refresh.Size = new Size(119, 23);
            refresh.TabIndex = 1;
            refresh.Text = "Refresh Polls";
            refresh.UseVisualStyleBackColor = true;
            refresh.Click += refresh_Click;

            mwTreeView.CheckedNodes = (System.Collections.Hashtable)resources.GetObject("mwTreeView.CheckedNodes");
            mwTreeView.Dock = DockStyle.Fill;
            mwTreeView.Location = new Point(0, 0);
            mwTreeView.MWCB = cacheBrushes;
            mwTreeView.MWCP = cachePens;
            mwTreeView.Name = "mwTreeView";
            mwTreeView.SelNodes = (System.Collections.Hashtable)resources.GetObject("mwTreeView.SelNodes");
            mwTreeView.Size = new Size(624, 266);
            mwTreeView.TabIndex = 5;
            mwTreeView.BeforeExpand += TreeView_BeforeExpand;

            AcceptButton = select;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancel;
            ClientSize = new Size(624, 311);
            Controls.Add(mwTreeView);
            Controls.Add(bottomPanel);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "MyPollsForm";
            Text = "My Polls";
            Shown += MyPollsForm_Shown;
            bottomPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
