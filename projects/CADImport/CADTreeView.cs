/*
 * Shows a drawing's blocks and entities as a tree with checkboxes, and lets the user switch entity
 * visibility by checking nodes. When the form is shown, a background thread walks the converter's
 * blocks and top-level entities. Each node creation and each progress step is passed to the UI
 * thread through Invoke. Inserts, ACIS entities and proxies get child nodes for what they contain.
 * Checking a node maps it back to blocks or entities by node name or handle tag, sets Visibility
 * on them and their children, then clears the painter buffer and invalidates the draw target. The
 * disble flag is shared by filling and toggling, so check events raised while the tree is built or
 * updated are ignored.
 */
namespace CADImport
{
    using CADImport.RasterImage;
    using CADImport.FaceModule;

    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Threading;
    using System.Drawing;

    public class CADTreeView : Form
    {
        /// <summary>
        /// Matches AddToTree's signature, so the worker thread can hand node creation to
        /// Control.Invoke and get the new node back.
        /// </summary>
        private delegate TreeNode AddNodeDelegate(object tag, string name, string text, bool visible, TreeNode parent);

        private delegate void ProgressDelegate(int count);

        private CADImage image;

        private Control drawTarget;

        /// <summary>
        /// True while the tree is filled or a check change is applied. OutTreeView(TreeNode,
        /// CADImage) returns at once while it is set, so the AfterCheck events raised by setting
        /// child nodes' Checked do no work.
        /// </summary>
        private bool disble;

        /// <summary>
        /// Sum of entity counts over all blocks, used as the progress bar maximum. Each Image set
        /// adds to it rather than replacing it, and only FormClosing resets it.
        /// </summary>
        private int numEntity;

        private Thread thread;

        private AddNodeDelegate fillInTreeView;

        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripProgressBar progressBar1;
        private SplitContainer splitContainer1;
        private TreeView entityTree;

        public CADImage Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                if (image != null)
                {
                    for (int i = 0; i < image.Converter.Blocks.Count; i++)
                    {
                        numEntity += image.Converter.Blocks[i].Entities.Count;
                    }
                }
            }
        }

        public Control DrawTarget
        {
            get
            {
                return drawTarget;
            }
            set
            {
                drawTarget = value;
            }
        }

        public CADTreeView()
        {
            this.InitializeComponent();

            fillInTreeView = new AddNodeDelegate(this.AddToTree);
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. The tag holds an entity or block handle, or null
        /// for the group nodes. The node Name is how OutTreeView tells group, block and entity
        /// nodes apart. The new node always starts checked.
        /// </summary>
        private TreeNode AddToTree(object ord, string keyName, string label, bool visible, TreeNode tp)
        {
            TreeNode ti = new TreeNode();
            ti.Tag = ord;
            ti.Name = keyName;
            ti.Checked = true;
            ti.Text = label;

            tp.Nodes.Add(ti);
            return ti;
        }

        private void OutTreeView(CADImage image)
        {
            TreeNodeCollection blks = entityTree.Nodes[0].Nodes;
            blks.Clear();
            // Raster images have no block or entity lists, so the tree keeps only the root node.
            if (image == null || image is CADRasterImage)
                return;
            disble = true;

            AddNodeDelegate f1 = fillInTreeView;
            // Blocks must be added before Entities: blks[0] and blks[1] below, and the
            // Drawing-root case in OutTreeView, take Nodes[0] as Blocks and Nodes[1] as Entities.
            this.Invoke(f1, null, "Blocks", "Blocks", true, entityTree.Nodes[0]);
            AddNodeDelegate f2 = fillInTreeView;
            this.Invoke(f2, null, "Entities", "Entities", true, entityTree.Nodes[0]);
            OutFillBlocks(image.Converter.Blocks, blks[0]);
            OutFillTreeView(image.Converter.Entities, blks[1]);
            disble = false;
        }

        /// <summary>
        /// Plain entities get a null node Name. Containers are renamed INSERT, ACIS or PROXY.
        /// OutTreeView treats any tagged node not named Block as an entity and looks it up by
        /// handle.
        /// </summary>
        private void OutFillTreeView(CADEntity ent, TreeNode tp)
        {
            if (ent != null)
            {
                AddNodeDelegate f1 = fillInTreeView;
                // The handle is boxed as ulong because OutTreeView unboxes Tag with a (ulong)
                // cast. Any other boxed type would throw InvalidCastException there.
                var tpParent = this.Invoke(f1, (ulong)(ent.Handle), null, CADImport.FaceModule.CADImportFace.SetName(ent), ent.Visibility, tp) as TreeNode;
                if (ent is CADInsert)
                {
                    tpParent.Name = "INSERT";
                    OutFillTreeView((CADInsert)ent, tpParent);
                }

                if (ent is CADACISEntity)
                {
                    tpParent.Name = "ACIS";
                    CADACISEntity ge = (CADACISEntity)ent;
                    OutFillTreeView(ge.EntityList, tpParent);
                }

                if (ent is CADProxy)
                {
                    tpParent.Name = "PROXY";
                    CADProxy pr = (CADProxy)ent;
                    OutFillTreeView(pr.Entities, tpParent);
                }
            }
        }

        private void IncProgress(int i)
        {
            // Steps that would pass Maximum are dropped whole. With Maximum 100, Value 95 and i
            // 10, the bar stays at 95.
            if (progressBar1.Value + i <= progressBar1.Maximum)
                progressBar1.Increment(i);
        }

        // Draw entity collection
        private void OutFillTreeView(CADEntityCollection bcl, TreeNode tp)
        {
            
            // A collection of more than 50000 entities gets no child nodes and no progress step.
            // TurnTreeView then finds no child nodes for it and only sets the parent's check.
            if (bcl.Count > 50000)
                return;
            for (int i = 0; i < bcl.Count; i++)
            {
                CADEntity ent = bcl[i];
                OutFillTreeView(ent, tp);
            }

            // Progress moves by the collection's count after its whole subtree is added. Nested
            // collections report too, so the total can exceed numEntity; IncProgress clamps that.
            ProgressDelegate d1 = new ProgressDelegate(IncProgress);
            this.Invoke(d1, bcl.Count);
        }

        // Draw entity in insert
        private void OutFillTreeView(CADInsert ins, TreeNode tp)
        {
            if (ins != null)
            {
                // Attributes come first, then block entities, all under the same node.
                // TurnTreeView(CADInsert) depends on this order.
                if (ins.Attribs != null && ins.Attribs.Count > 0)
                {
                    OutFillTreeView(ins.Attribs, tp);
                }


                if (ins.Block != null)
                {
                    OutFillTreeView(ins.Block.Entities, tp);
                }
            }
        }

        // Draw all blocks
        private void OutFillBlocks(CADEntityCollection bcl, TreeNode tp)
        {
            TreeNode tpparent = null;
            for (int i = 0; i < bcl.Count; i++)
            {
                CADBlock bl = (CADBlock)bcl[i];
                AddNodeDelegate d1 = new AddNodeDelegate(this.AddToTree);
                object[] args;
                args = new object[5];
                args[0] = bl.Handle;
                args[1] = "Block";
                args[2] = bl.Name;
                args[3] = bl.Visibility;
                args[4] = tp;
                // Invoke runs AddToTree on the UI thread with the five arguments in signature
                // order.
                tpparent = this.Invoke(d1, args) as TreeNode;
                // The name is upper-cased before it is compared with the model and paper space
                // constants. Matching block nodes are coloured red, on the UI thread.
                if (bl.Name.ToUpper() == CADConst.ModelSpaceBlockName || bl.Name.ToUpper() == CADConst.PaperSpaceBlockName)
                    this.Invoke((MethodInvoker)delegate { tpparent.ForeColor = Color.Red; });
                if (bl.Entities != null && bl.Entities.Count > 0)
                    OutFillTreeView(bl.Entities, tpparent);
            }
            ProgressDelegate d2 = new ProgressDelegate(this.IncProgress);
            this.Invoke(d2, bcl.Count);
        }

        // Change entity visibility
        private void TurnTreeView(CADEntityCollection ec, TreeNode pn, int index, bool ch)
        {
            // Collection items are paired with child nodes by position, starting at index, not by
            // handle. This only works while node order still matches the order used when filling.
            pn.Checked = ch;
            if (ec != null && pn.Nodes != null && pn.Nodes.Count > 0)
            {
                for (int i = 0; i < ec.Count; i++)
                {
                    // Keeps the pairing inside the existing child nodes, for example when an
                    // oversized collection was never filled.
                    if (index + i < pn.Nodes.Count)
                        OutTreeView(ec[i], pn.Nodes[index + i], ch);
                }
            }
        }

        private void TurnTreeView(CADInsert ins, TreeNode pn, bool ch)
        {
            // With 2 attributes and 3 block entities, the attributes map to child nodes 0 and 1.
            // cn becomes 2, so the block entities map to nodes 2, 3 and 4.
            int cn = 0;
            if (ins != null)
            {
                if (ins.Attribs != null && ins.Attribs.Count > 0)
                {
                    TurnTreeView(ins.Attribs, pn, 0, ch);
                    cn = ins.Attribs.Count;
                }
                if (ins.Block != null)
                {
                    TurnTreeView(ins.Block.Entities, pn, cn, ch);
                }
            }
        }

        private void OutTreeView(CADEntity ins, TreeNode pn, bool ch)
        {
            if (ins != null)
            {
                // Sets the entity's Visibility and the node's check together, then repeats this
                // for any contained entities.
                ins.Visibility = ch;
                pn.Checked = ch;

                if (ins is CADInsert)
                {
                    TurnTreeView((CADInsert)ins, pn, ch);
                }

                if (ins is CADACISEntity)
                {
                    CADACISEntity ge = (CADACISEntity)ins;
                    TurnTreeView(ge.EntityList, pn, 0, ch);
                }

                if (ins is CADProxy)
                {
                    CADProxy pr = (CADProxy)ins;
                    TurnTreeView(pr.Entities, pn, 0, ch);
                }
            }
        }

        private void OutTreeView(CADBlock bl, TreeNode pn, bool ch)
        {
            bl.Visibility = ch;
            pn.Checked = ch;

            TurnTreeView(bl.Entities, pn, 0, ch);
        }

        /// <summary>
        /// Applies a user check to the drawing. Returns true without doing anything while busy.
        /// Otherwise returns false, which makes the caller redraw.
        /// </summary>
        private bool OutTreeView(TreeNode tpRoot, CADImage img)
        {
            if (disble)
                return disble;
            disble = true;
            int i;
            ulong temp;
            CADBlock bl;
            // When click on blocks (tree node)
            if (tpRoot.Name == "Blocks")
            {
                for (i = 0; i < img.Converter.Blocks.Count; i++)
                {
                    OutTreeView(img.Converter.Blocks[i] as CADBlock, tpRoot.Nodes[i], tpRoot.Checked);
                }
            }
            // When click on entities (tree node)
            else
                if (tpRoot.Name == "Entities")
                {
                    TurnTreeView(img.Converter.Entities, tpRoot, 0, tpRoot.Checked);
                }
                else
                    if (tpRoot.Name == "Drawing" && tpRoot.Nodes.Count > 1)
                    {
                        // Nodes.Count > 1 means filling added both group nodes. The Blocks node is
                        // checked here; TurnTreeView checks the Entities node itself.
                        tpRoot.Nodes[0].Checked = tpRoot.Checked;
                        for (i = 0; i < img.Converter.Blocks.Count; i++)
                        {
                            // Each block is matched with its own node under the "Blocks" node.
                            OutTreeView(img.Converter.Blocks[i] as CADBlock, tpRoot.Nodes[0].Nodes[i], tpRoot.Checked);
                        }
                        TurnTreeView(img.Converter.Entities, tpRoot.Nodes[1], 0, tpRoot.Checked);
                    }
                    else if (tpRoot.Tag != null)
                    {
                        temp = (ulong)tpRoot.Tag;
                        if (tpRoot.Name == "Block")
                        {
                            // Blocks are looked up by handle through the collection's ulong
                            // indexer.
                            bl = img.Converter.Blocks[temp] as CADBlock;
                            if (bl != null)
                                OutTreeView(bl, tpRoot, tpRoot.Checked);
                        }
                        else
                        {
                            // Entities are looked up first among the top-level entities, then in
                            // each block in turn. If none holds the handle, ent stays null and
                            // OutTreeView changes nothing but the node's check.
                            CADEntity ent = img.Converter.Entities[temp];
                            if (ent == null)
                            {
                                for (i = 0; i < img.Converter.Blocks.Count; i++)
                                {
                                    ent = img.Converter.Blocks[i].Entities[temp];
                                    if (ent != null)
                                        break;
                                }
                            }
                            OutTreeView(ent, tpRoot, tpRoot.Checked);
                        }
                    }

            disble = false;
            return disble;
        }

        /// <summary>
        /// The thread's start method. Thread.Start passes the CADImage in as sender.
        /// </summary>
        public void OutTreeView(object sender)
        {
            OutTreeView(sender as CADImage);
        }

        private void entityTree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (OutTreeView(e.Node, Image) == false)
            {
                // Clear the buffer
                if (drawTarget != null)
                {
                    // The buffer is cleared before Invalidate, so the repaint shows the changed
                    // Visibility values.
                    Image.Painter.ClearBuffer();
                    drawTarget.Invalidate();
                }
            }
        }

        private void CADTreeView_Shown(object sender, EventArgs e)
        {
            if (Image != null)
            {
                // The maximum is set before the worker thread starts sending progress steps.
                progressBar1.Maximum = numEntity;
                // A Thread can be started only once. FormClosing sets the field back to null, so a
                // later Shown creates a new thread.
                if (thread == null)
                    thread = new Thread(new ParameterizedThreadStart(OutTreeView));
                // A background thread does not keep the process alive after the UI exits.
                thread.IsBackground = true;
                thread.Start(Image);
            }
        }

        private void CADTreeView_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Exceptions from aborting are swallowed, so the cleanup in finally always runs.
                if (thread != null)
                    thread.Abort();
            }
            catch (Exception)
            {
            }
            finally
            {
                thread = null;
                entityTree.Nodes.Clear();
                // Reset so that the next Image set counts from zero.
                numEntity = 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            TreeNode treeNode1 = new TreeNode("Drawing");
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.statusStrip1 = new StatusStrip();
            this.toolStripStatusLabel1 = new ToolStripStatusLabel();
            this.progressBar1 = new ToolStripProgressBar();
            this.splitContainer1 = new SplitContainer();
            this.entityTree = new TreeView();
            this.tableLayoutPanel1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.statusStrip1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 91.22137F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 8.778625F));
            this.tableLayoutPanel1.Size = new Size(284, 262);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = DockStyle.Fill;
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripStatusLabel1,
                this.progressBar1});
            this.statusStrip1.Location = new Point(0, 238);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(284, 24);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new Size(53, 19);
            this.toolStripStatusLabel1.Text = "Loading:";
            // 
            // progressBar1
            // 
            this.progressBar1.Name = "toolStripProgressBar1";
            this.progressBar1.Size = new Size(100, 18);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1Collapsed = true;
            this.splitContainer1.Panel2.Controls.Add(this.entityTree);
            this.splitContainer1.Size = new Size(278, 232);
            this.splitContainer1.SplitterDistance = 92;
            this.splitContainer1.TabIndex = 1;
            // 
            // entityTree
            // 
            this.entityTree.CheckBoxes = true;
            this.entityTree.Dock = DockStyle.Fill;
            this.entityTree.HideSelection = false;
            this.entityTree.HotTracking = true;
            this.entityTree.Location = new Point(0, 0);
            this.entityTree.Name = "entityTree";
            treeNode1.Checked = true;
            treeNode1.Name = "Drawing";
            treeNode1.NodeFont = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            treeNode1.Text = "Drawing";
            this.entityTree.Nodes.AddRange(new TreeNode[] {
                treeNode1});
            this.entityTree.Size = new Size(278, 232);
            this.entityTree.TabIndex = 0;
            this.entityTree.AfterCheck += new TreeViewEventHandler(this.entityTree_AfterCheck);
            // 
            // CADTreeView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 262);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "CADTreeView";
            this.ShowInTaskbar = false;
            this.Text = "CADTreeView";
            this.Shown += new System.EventHandler(this.CADTreeView_Shown);
            this.FormClosing += new FormClosingEventHandler(this.CADTreeView_FormClosing);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
