/*
 * Mirrors a loaded CAD drawing in a WinForms tree and maps actions on that tree back to the
 * drawing. LoadTreeNodes builds a Blocks root and an Entities root. Under them, insert attributes,
 * insert block contents and ACIS sub-entities nest under their owners, and each node's Tag stores
 * the entity's handle. DoCheckTreeNode follows the checked node's index path back through the same
 * collections to set visibility, so the tree must keep the order it was built in. DecodeEntity and
 * DrawEntityBox turn a Tag back into an entity, and the static isUpdating flag blocks re-entry
 * while code sets check marks.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using CADImport.RasterImage;
using DrawingAbstractions;

namespace CADImport.FaceModule
{
    public class CADImportFace
    {
        /// <summary>
        /// Static, so it is shared by every tree: true while nodes are filled or checked by code,
        /// and DoCheckTreeNode returns at once while it is set.
        /// </summary>
        private static bool isUpdating;
        /// <summary>
        /// Receives the wrappers built by CreateObjEntity; every selection helper here does nothing
        /// while it is null.
        /// </summary>
        private static PropertyGrid entityPropertyGrid;

        public static PropertyGrid EntityPropertyGrid
        {
            get { return entityPropertyGrid; }
            set { entityPropertyGrid = value; }
        }

        public static void LoadTreeNodes(TreeNodeCollection aNodes, CADImage aCADImage)
        {
            aNodes.Clear();
            // No image or a raster image leaves the tree empty.
            if (aCADImage == null || aCADImage is CADRasterImage)
            {
                return;
            }
            // Setting Checked below can raise check events; with the flag set, any DoCheckTreeNode
            // call made meanwhile returns without touching visibility.
            isUpdating = true;
            // Root order matters: DoCheckTreeNode treats root index 0 as Blocks and any other as
            // Entities. The empty-string tags mark roots, which DecodeEntity turns into null and
            // DrawEntityBox into Rectangle.Empty.
            aNodes.Add("Blocks");
            aNodes[0].Tag = string.Empty;
            aNodes.Add("Entities");
            aNodes[1].Tag = string.Empty;
            aNodes[0].Checked = true;
            aNodes[1].Checked = true;
            AddBlockNodes(aCADImage.Converter.Blocks, aNodes[0].Nodes);
            AddEntityNodes(aCADImage.Converter.Entities, aNodes[1].Nodes, null, string.Empty);
            isUpdating = false;
        }

        /// <summary>
        /// Adds one node per entity and recurses into owners. A child of an insert gets a
        /// two-element Tag, the insert's handle and then its own, so DecodeEntity can find it
        /// inside the insert's block; other nodes get their handle alone. Attributes are added
        /// before block contents, which SetEntitiesVisibility relies on through its start offset.
        /// </summary>
        private static void AddEntityNodes(CADEntityCollection entities, TreeNodeCollection nodes, CADInsert insert, string insertHandle)
        {
            // A collection of more than 50000 entities gets no nodes at all; the visibility walk
            // stops where the nodes run out.
            if (entities.Count > 50000)
            {
                return;
            }
            for (int i = 0; i < entities.Count; i++)
            {
                CADEntity entity = entities[i];
                string handle = entity.Handle.ToString();
                TreeNode entityNode = null;
                try
                {
                    entityNode = nodes.Add(SetName(entity));
                }
                catch
                {
                    // If adding a node fails, the rest of the collection is dropped, so the
                    // nodes added so far always follow the entity order up to that point.
                    break;
                }
                if (insert != null)
                {
                    entityNode.Tag = new string[] { insertHandle, handle };
                }
                else
                {
                    entityNode.Tag = handle;
                }
                entityNode.Checked = true;
                if (entity is CADInsert)
                {
                    CADInsert childInsert = (CADInsert)entity;
                    AddEntityNodes(childInsert.Attribs, entityNode.Nodes, childInsert, handle);
                    if (childInsert.Block != null)
                    {
                        AddEntityNodes(childInsert.Block.Entities, entityNode.Nodes, childInsert, handle);
                    }
                }
                if (entity is CADACISEntity)
                {
                    CADACISEntity acisEntity = (CADACISEntity)entity;
                    // ACIS sub-entities are passed no insert, so their tags are plain handles.
                    AddEntityNodes(acisEntity.entities, entityNode.Nodes, null, string.Empty);
                }
            }
        }

        /// <summary>
        /// Finds the entity's exact runtime type in the value list of CADConst.EntityTypes and
        /// returns the key at the same index. A type not in the list, including a subclass of a
        /// listed type, is named "Entity".
        /// </summary>
        public static string SetName(CADEntity aEnt)
        {
            int index = CADConst.EntityTypes.GetValueList().IndexOf(aEnt.GetType());
            string name;
            if (index != -1)
            {
                name = (string)CADConst.EntityTypes.GetKey(index);
            }
            else
            {
                name = "Entity";
            }
            return name;
        }

        /// <summary>
        /// Adds one node per block, then one per block entity, and addresses the new nodes by the
        /// loop indices. This holds because the Blocks node starts empty and each Add appends at
        /// index i or j.
        /// </summary>
        private static void AddBlockNodes(CADEntityCollection blocks, TreeNodeCollection nodes)
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                CADBlock block = (CADBlock)blocks[i];
                // The end-marker block ends the list; it and any block after it get no node, and
                // SetBlocksVisibility stops at the same place, so indices stay aligned.
                if (block.Name == "[" + CADConst.EndMarker + "]")
                {
                    return;
                }
                string name = block.Name;
                nodes.Add(name);
                nodes[i].Tag = blocks[i].Handle;
                // Compared upper-cased against CADConst.ModelSpace and PaperSpace; matching blocks
                // are drawn in red.
                name = name.ToUpper();
                if (name == CADConst.ModelSpace || name == CADConst.PaperSpace)
                {
                    nodes[i].ForeColor = Color.Red;
                }
                nodes[i].Checked = true;
                // A block's own entity list is added in full; the 50000 limit applies only to the
                // nested collections handed to AddEntityNodes.
                for (int j = 0; j < block.Entities.Count; j++)
                {
                    CADEntity entity = block.Entities[j];
                    string handle = block.Entities[j].Handle.ToString();
                    name = SetName(entity);
                    nodes[i].Nodes.Add(name);
                    nodes[i].Nodes[j].Tag = handle;
                    nodes[i].Nodes[j].Checked = true;
                    if (entity is CADInsert)
                    {
                        CADInsert insert = (CADInsert)entity;
                        AddEntityNodes(insert.Attribs, nodes[i].Nodes[j].Nodes, insert, handle);
                        if (insert.Block != null)
                        {
                            AddEntityNodes(insert.Block.Entities, nodes[i].Nodes[j].Nodes, insert, handle);
                        }
                    }
                    if (entity is CADACISEntity)
                    {
                        CADACISEntity acisEntity = (CADACISEntity)entity;
                        AddEntityNodes(acisEntity.entities, nodes[i].Nodes[j].Nodes, null, string.Empty);
                    }
                    if (entity is CADProxy)
                    {
                        CADProxy proxy = (CADProxy)entity;
                        // Proxy contents are expanded only for entities inside blocks;
                        // AddEntityNodes does not expand proxies.
                        AddEntityNodes(proxy.Entities, nodes[i].Nodes[j].Nodes, null, handle);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a check change to entities and their nodes in step. path holds node indices from
        /// the clicked node (path[0]) up to its root, and level indexes path at the current depth,
        /// dropping by one per nesting. While level is 0 or above, only the node on the path is
        /// followed, and only the clicked node itself changes, at level 0. Once level is negative
        /// the walk is inside the clicked subtree, and every entity and node below takes the new
        /// state.
        /// </summary>
        private static void SetEntitiesVisibility(CADEntityCollection entities, TreeNodeCollection nodes, ArrayList path, bool visible, int level, int start = 0)
        {
            // start is the node index of entities[0]: an insert's block entities follow its
            // attribute nodes.
            for (int i = start; i < start + entities.Count; i++)
            {
                CADEntity entity = entities[i - start];
                // There can be fewer nodes than entities (skipped large collections, a failed
                // Add), so the walk stops where the tree ends.
                if (nodes.Count == 0)
                {
                    break;
                }
                if (nodes.Count <= i)
                {
                    return;
                }
                if (level < 0)
                {
                    entity.Visibility = visible;
                    nodes[i].Checked = visible;
                }
                else if (i == (int)path[level])
                {
                    if (path.Count - 1 == level || level == 0)
                    {
                        entity.Visibility = visible;
                        nodes[i].Checked = visible;
                    }
                }
                if (level >= 0 && i != (int)path[level])
                {
                    continue;
                }
                if (entity is CADInsert)
                {
                    CADInsert insert = (CADInsert)entity;
                    SetEntitiesVisibility(insert.Attribs, nodes[i].Nodes, path, visible, level - 1);
                    if (insert.Block != null)
                    {
                        // Block entity nodes follow the attribute nodes under the same insert
                        // node, so the offset is the attribute count; with 2 attributes, the first
                        // block entity is node 2.
                        SetEntitiesVisibility(insert.Block.Entities, nodes[i].Nodes, path, visible, level - 1, insert.Attribs.Count);
                    }
                }
                else if (entity is CADACISEntity)
                {
                    CADACISEntity acisEntity = (CADACISEntity)entity;
                    SetEntitiesVisibility(acisEntity.entities, nodes[i].Nodes, path, visible, level - 1);
                }
                else if (entity is CADProxy)
                {
                    CADProxy proxy = (CADProxy)entity;
                    SetEntitiesVisibility(proxy.Entities, nodes[i].Nodes, path, visible, level - 1);
                }
            }
        }

        /// <summary>
        /// Block counterpart of SetEntitiesVisibility. level is negative only when the Blocks root
        /// itself was checked (path has one entry); then every block, and through level -2 every
        /// entity inside, takes the new state. Otherwise only the block on the path is followed,
        /// and it changes only if it was the clicked node.
        /// </summary>
        private static void SetBlocksVisibility(CADEntityCollection blocks, TreeNodeCollection nodes, ArrayList path, bool visible, int level)
        {
            for (int i = 0; i < blocks.Count; i++)
            {
                CADBlock block = (CADBlock)blocks[i];
                if (block.Name == "[" + CADConst.EndMarker + "]")
                {
                    return;
                }
                if (level < 0)
                {
                    block.Visibility = visible;
                    nodes[i].Checked = visible;
                    if (path.Count == 1)
                    {
                        SetEntitiesVisibility(block.Entities, nodes[i].Nodes, path, visible, level - 1);
                    }
                }
                else if (i == (int)path[level])
                {
                    if (path.Count - 1 == level || level == 0)
                    {
                        block.Visibility = visible;
                        nodes[i].Checked = visible;
                    }
                    SetEntitiesVisibility(block.Entities, nodes[i].Nodes, path, visible, level - 1);
                }
            }
        }

        public static void DoCheckTreeNode(TreeNodeCollection aNodes, TreeNode aNode, CADImage img, Control parent)
        {
            // Re-entry guard: the Checked assignments made during the walk can raise check events
            // again.
            if (isUpdating)
            {
                return;
            }
            isUpdating = true;
            ArrayList path = new ArrayList();
            for (TreeNode node = aNode; node != null; node = node.Parent)
            {
                path.Add(node.Index);
            }
            // Example: checking the third child of the second node under Entities gives path [2,
            // 1, 1]. path[2] is 1, so the Entities branch runs with level 1, follows node 1, and
            // at level 0 changes node 2 and everything below it.
            int level = path.Count - 1;
            if ((int)path[level] == 0)
            {
                SetBlocksVisibility(img.Converter.Blocks, aNodes[0].Nodes, path, aNode.Checked, level - 1);
            }
            else
            {
                SetEntitiesVisibility(img.Converter.Entities, aNodes[1].Nodes, path, aNode.Checked, level - 1);
            }
            isUpdating = false;
            // Repaints the host so the visibility change shows.
            parent.Invalidate();
        }

        /// <summary>
        /// Turns a node back into an entity, shows it in the property grid and, when selection is
        /// enabled, marks it as selected. A two-element Tag resolves first to the insert and then
        /// to the child in that insert's block, falling back to the insert when the child is
        /// absent. A root's empty Tag or a handle of 0 gives null.
        /// </summary>
        public static CADEntity DecodeEntity(TreeNode node, CADImage img, Control cl1, float scale)
        {
            ulong handle = 0ul;
            string[] handles = null;
            if (img.Selector.selectionMarkers != null && img.Selector.selectionMarkers.points != null)
            {
                img.Selector.selectionMarkers.points.Clear();
            }
            if (node.Tag is string[])
            {
                handles = (string[])node.Tag;
                handle = Convert.ToUInt64(handles[0]);
            }
            else if (node.Tag is string && (string)node.Tag == string.Empty)
            {
                handle = 0ul;
            }
            else
            {
                handle = Convert.ToUInt64(node.Tag);
            }
            if (handle == 0ul)
            {
                return null;
            }
            // Top-level entities are searched first, then each block's entity list, stopping at
            // the first block that holds the handle.
            CADEntity entity = img.Converter.Entities[handle];
            if (entity == null)
            {
                for (int i = 0; i < img.Converter.Blocks.Count; i++)
                {
                    entity = ((CADBlock)img.Converter.Blocks[i]).Entities[handle];
                    if (entity != null)
                    {
                        break;
                    }
                }
            }
            if (handles != null)
            {
                CADEntity child = ((CADInsert)entity).block.entities[Convert.ToUInt64(handles[1])];
                if (child != null)
                {
                    entity = child;
                }
            }
            SelectObject(entity);
            if (img.Selector.SelectionMode == SelectionEntityMode.Enabled)
            {
                // Earlier entries lose their Selected flag but stay in selectedEntities. The new
                // entity is appended only if no entry with its handle is present, so clicking the
                // same node twice adds it once.
                if (img.Selector.selectedEntities != null)
                {
                    for (int i = 0; i < img.Selector.selectedEntities.Count; i++)
                    {
                        img.Selector.selectedEntities[i].Selected = false;
                    }
                }
                img.Selector.selectionMarkers.AddEntity(entity);
                img.Selector.InvalidateSelectEntity(cl1, scale);
                if (entity != null)
                {
                    entity.Selected = true;
                    if (img.Selector.selectedEntities[entity.Handle] == null)
                    {
                        img.Selector.selectedEntities.Add(entity);
                        img.Selector.InvalidateSelectEntity(cl1, scale);
                    }
                }
            }
            return entity;
        }

        /// <summary>
        /// Same lookup and selection as DecodeEntity, except that the marker list is cleared
        /// without a null check and the entity is appended to selectedEntities even when already
        /// present or null.
        /// </summary>
        public static CADEntity DecodeEntityExt(TreeNode node, CADImage img, Control cl1, float scale)
        {
            ulong handle = 0ul;
            string[] handles = null;
            img.Selector.selectionMarkers.points.Clear();
            if (node.Tag is string[])
            {
                handles = (string[])node.Tag;
                handle = Convert.ToUInt64(handles[0]);
            }
            else if (node.Tag is string && (string)node.Tag == string.Empty)
            {
                handle = 0ul;
            }
            else
            {
                handle = Convert.ToUInt64(node.Tag);
            }
            if (handle == 0ul)
            {
                return null;
            }
            CADEntity entity = img.Converter.Entities[handle];
            if (entity == null)
            {
                for (int i = 0; i < img.Converter.Blocks.Count; i++)
                {
                    entity = ((CADBlock)img.Converter.Blocks[i]).Entities[handle];
                    if (entity != null)
                    {
                        break;
                    }
                }
            }
            if (handles != null)
            {
                CADEntity child = ((CADInsert)entity).block.entities[Convert.ToUInt64(handles[1])];
                if (child != null)
                {
                    entity = child;
                }
            }
            SelectObject(entity);
            if (img.Selector.SelectionMode == SelectionEntityMode.Enabled)
            {
                if (img.Selector.selectedEntities != null)
                {
                    for (int i = 0; i < img.Selector.selectedEntities.Count; i++)
                    {
                        img.Selector.selectedEntities[i].Selected = false;
                    }
                }
                img.Selector.selectionMarkers.AddEntity(entity);
                img.Selector.InvalidateSelectEntity(cl1, scale);
                if (entity != null)
                {
                    entity.Selected = true;
                }
                img.Selector.selectedEntities.Add(entity);
                img.Selector.InvalidateSelectEntity(cl1, scale);
            }
            return entity;
        }

        /// <summary>
        /// Shows the entity through its wrapper; a null entity yields a null wrapper and clears the
        /// grid.
        /// </summary>
        public static void SelectObject(CADEntity ent)
        {
            if (entityPropertyGrid != null)
            {
                entityPropertyGrid.SelectedObject = CreateObjEntity(ent);
            }
        }

        /// <summary>
        /// Shows an already built wrapper as it is.
        /// </summary>
        public static void SelectObjectExt(ObjEntities ent)
        {
            if (entityPropertyGrid != null)
            {
                entityPropertyGrid.SelectedObject = ent;
            }
        }

        /// <summary>
        /// Returns the screen rectangle of a node's entity or block for highlighting. Root nodes
        /// and insert children return Rectangle.Empty, as does a handle found neither among
        /// entities nor among blocks.
        /// </summary>
        public static Rectangle DrawEntityBox(TreeNode node, CADImage image)
        {
            if (node.Tag is string[] || (node.Tag is string && (string)node.Tag == string.Empty))
            {
                return Rectangle.Empty;
            }
            CADEntity entity = image.Converter.Entities[Convert.ToUInt64(node.Tag)];
            if (entity == null)
            {
                entity = image.Converter.Blocks[Convert.ToUInt64(node.Tag)];
            }
            if (entity == null)
            {
                return Rectangle.Empty;
            }
            Point topLeft = image.GDIPainter.GetPoint(entity.Box.TopLeft);
            Point bottomRight = image.GDIPainter.GetPoint(entity.Box.BottomRight);
            // Corners become screen points and the box is padded: corners (10, 20) and (50, 60)
            // give left 9, top 19, width 42, height 42, one pixel beyond each corner. When the
            // points come swapped on an axis, left or top is taken from bottomRight instead.
            int left = topLeft.X - 1;
            int top = topLeft.Y - 1;
            if (topLeft.X > bottomRight.X)
            {
                left = bottomRight.X - 2;
            }
            if (topLeft.Y > bottomRight.Y)
            {
                top = bottomRight.Y - 2;
            }
            int width = Math.Abs(bottomRight.X - topLeft.X + 2);
            int height = Math.Abs(bottomRight.Y - topLeft.Y + 2);
            return new Rectangle(left, top, width, height);
        }

        /// <summary>
        /// ind is an index into Layers; the layer is shown through LayerWrapper.
        /// </summary>
        public static void SelectLayer(int ind, CADImage img)
        {
            if (entityPropertyGrid != null)
            {
                entityPropertyGrid.SelectedObject = CreateObjEntity(img.Converter.Layers[ind]);
            }
        }

        /// <summary>
        /// Picks the property-grid wrapper by EntType. The three polyline kinds share
        /// PolyLineWrapper, the hatch, polygon and gradient kinds share CurvePolygonWrapper, and
        /// any other type gets a plain ObjEntity. Null gives null.
        /// </summary>
        internal static ObjEntity CreateObjEntity(CADEntity entity)
        {
            if (entity == null)
            {
                return null;
            }
            switch (entity.EntType)
            {
                case EntityType.Solid:
                    return new SolidWrapper(entity as CADSolid);
                case EntityType.Line:
                    return new LineWrapper(entity as CADLine);
                case EntityType.Ellipse:
                    return new EllipseWrapper(entity as CADEllipse);
                case EntityType.Circle:
                    return new CircleWrapper(entity as CADCircle);
                case EntityType.Arc:
                    return new ArcWrapper(entity as CADArc);
                case EntityType.Text:
                    return new TextWrapper(entity as CADText);
                case EntityType.MText:
                    return new MTextWrapper(entity as CADMText);
                case EntityType.Layer:
                    return new LayerWrapper(entity as CADLayer);
                case EntityType.Insert:
                    return new InsertWrapper(entity as CADInsert);
                case EntityType.Dimension:
                    return new DimensionWrapper(entity as CADDimension);
                case EntityType.ImageEnt:
                    return new ImageWrapper(entity as CADImageEnt);
                case EntityType.Polyline:
                case EntityType.LWPolyline:
                case EntityType.DWGPolyline:
                    return new PolyLineWrapper(entity as CADPolyLine);
                case EntityType.Hatch:
                case EntityType.PolyPolygon:
                case EntityType.CurvePolygon:
                case EntityType.GradientPolygon:
                case EntityType.Gradient:
                    return new CurvePolygonWrapper(entity as CADCurvePolygon);
                case EntityType.MPolygon:
                    return new MPolygonWrapper(entity as CADMPolygon);
                default:
                    return new ObjEntity(entity);
            }
        }
    }
}
