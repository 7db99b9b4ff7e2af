/*
 * Static helpers that link a loaded CADImage to a WinForms TreeView and a shared PropertyGrid.
 * LoadTreeNodes builds two roots, Blocks and Entities, with one node per block or entity. Block
 * nodes are tagged with the block's Handle value, entity nodes with their handle as a string, and
 * children of an insert with a string pair of the insert's handle and their own. DecodeEntity and
 * DrawEntityBox turn a node's tag back into an entity. DoCheckTreeNode finds the entity behind a
 * check change through the chain of node indices and sets its Visibility. The static updatingTree
 * flag blocks re-entry while the code itself writes Checked states.
 */
using System;
using System.Collections;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using CADImport.RasterImage;
using BSplines;

namespace CADImport.FaceModule
{
	public class CADImportFace
	{
		/// <summary>
		/// Set while this class writes Checked states itself. DoCheckTreeNode returns at once while
		/// it is true, so if it is wired to a check event, these writes do not start a second walk.
		/// </summary>
		static bool updatingTree;


		#region Атрибуты
		/// <summary>
		/// Shared grid that SelectObject, SelectObjectExt and SelectLayer write to; while it is
		/// null, those calls do nothing.
		/// </summary>
		static PropertyGrid propertyGrid = null;
		public static PropertyGrid EntityPropertyGrid
		{
			get
			{
				return propertyGrid;
			}
			set
			{
				propertyGrid = value;
			}
		}
		#endregion


		#region Методы

		//*************************** Работа с деревом ******************************
		public static void LoadTreeNodes(TreeNodeCollection aNodes, CADImage aCADImage)
		{
			// Clearing first means a null image or a raster image leaves an empty tree.
			aNodes.Clear();
			if (aCADImage == null || aCADImage is CADRasterImage) return;
			updatingTree = true;
			// Root 0 holds the blocks and root 1 the entities; DoCheckTreeNode picks its walk by
			// this order.
			aNodes.Add("Blocks");
			// An empty-string tag marks a root: DecodeEntity returns null for it and DrawEntityBox
			// returns Rectangle.Empty.
			aNodes[0].Tag = string.Empty;
			aNodes.Add("Entities");
			aNodes[1].Tag = string.Empty;
			aNodes[0].Checked = true;
			aNodes[1].Checked = true;
			LoadTreeToBindingSubSource(aCADImage.Converter.Blocks, aNodes[0].Nodes);
			LoadTreeToBindingSubSource(aCADImage.Converter.Entities, aNodes[1].Nodes, null, string.Empty);
			updatingTree = false;
		}
		//*************************** Работа с деревом ******************************


		//******************* Заполнение дерева объектов **************************
		private static void LoadTreeToBindingSubSource(CADEntityCollection a, TreeNodeCollection b, CADInsert e, string i)
		{
			// A collection of more than 50000 entries gets no nodes at all, so its parent node
			// stays empty.
			if (a.Count > 50000) return;

			for (var j = 0; j < a.Count; j++)
			{
				var ent = a[j];
				var entHandle = ent.Handle.ToString();
				TreeNode node = null;
				try
				{
					// If naming or adding a node throws, the loop stops and the remaining siblings
					// are left out of the tree.
					var name = SetName(ent);
					node = b.Add(name);
				}
				catch
				{
					break;
				}
				if (e != null)
				{
					// The pair is the insert's handle (i) and the child's own handle; DecodeEntity
					// finds the insert by the first and the child in its block definition by the
					// second.
					node.Tag = new string[2] { i, entHandle };
				}
				else
				{
					node.Tag = entHandle;
				}
				node.Checked = true;
				if ((ent is CADInsert))
				{
					var ins = (CADInsert)ent;
					// Attribute nodes come first and block entity nodes follow them, so block
					// entity k sits at node index Attribs.Count + k.
					LoadTreeToBindingSubSource(ins.Attribs, node.Nodes, ins, entHandle);
                    if (ins.Block != null)
                        LoadTreeToBindingSubSource(ins.Block.Entities, node.Nodes, ins, entHandle);
				}
				if ((ent is CADACISEntity))
				{
					var acisEnt = (CADACISEntity)ent;
					// ACIS sub-entities are added with no parent insert, so their tags are plain
					// handles.
					LoadTreeToBindingSubSource(acisEnt.EntityList, node.Nodes, null, string.Empty);
				}
			}
		}
		/// <summary>
		/// Returns the key in CADConst.EntityTypes whose value is the entity's runtime type, found
		/// by position in the value list; a type that is not listed gives "Entity".
		/// </summary>
		public static string SetName(CADEntity aEnt)
		{
			var ind = CADConst.EntityTypes.GetValueList().IndexOf(aEnt.GetType());
			var nameEnt = ind == -1 ? "Entity" : (string)CADConst.EntityTypes.GetKey(ind);
			return nameEnt;
		}
		/// <summary>
		/// Fills the Blocks root with one node per block and child nodes for each block's entities.
		/// It stops at the first block named with the model layout name in brackets, so that block
		/// and every block after it are left out.
		/// </summary>
		private static void LoadTreeToBindingSubSource(CADEntityCollection a, TreeNodeCollection b)
		{
			for (var j = 0; j < a.Count; j++)
			{
				var blok = (CADBlock)a[j];
				if (blok.Name == "[" + CADConst.ModelLayoutName + "]") return;
				var name = blok.Name;
				b.Add(name);
				b[j].Tag = a[j].Handle;
				name = name.ToUpper();
				// The upper-cased name is compared with the model space and paper space block
				// names, and a match is shown in red.
				if (name == CADConst.ModelSpaceBlockName || name == CADConst.PaperSpaceBlockName)
				{
					b[j].ForeColor = Color.Red;
				}
				b[j].Checked = true;

				for (var i = 0; i < blok.EntityList.Count; i++)
				{
					var ent = blok.EntityList[i];
					var entHandle = blok.EntityList[i].Handle.ToString();
					name = SetName(ent);
					b[j].Nodes.Add(name);
					// Child node i matches entity i of the block because exactly one node is added
					// per entity, in order.
					b[j].Nodes[i].Tag = entHandle;
					b[j].Nodes[i].Checked = true;
					if ((ent is CADInsert))
					{
						var ins = (CADInsert)ent;
						LoadTreeToBindingSubSource(ins.Attribs, b[j].Nodes[i].Nodes, ins, entHandle);
                        if (ins.Block != null)
                            LoadTreeToBindingSubSource(ins.Block.Entities, b[j].Nodes[i].Nodes, ins, entHandle);
					}
					if ((ent is CADACISEntity))
					{
						var acisEnt = (CADACISEntity)ent;
						LoadTreeToBindingSubSource(acisEnt.EntityList, b[j].Nodes[i].Nodes, null, string.Empty);
					}
					// Proxy sub-entities are expanded only in this block walk; e is null here, so
					// their tags are plain handles.
					if ((ent is CADProxy))
					{
						var cADProxy = (CADProxy)ent;
						LoadTreeToBindingSubSource(cADProxy.Entities, b[j].Nodes[i].Nodes, null, entHandle);
					}
				}
			}
		}
		//******************* Заполнение дерева объектов **************************


		//************************* Отметки дерева ******************************
		private static void LoadTreeToBindingSubSource(CADEntityCollection a, TreeNodeCollection b, ArrayList e, bool i, int j, int start = 0)
		{
			// start is the node index of a[0]: an insert's block entities follow its attributes.
			for (var m = start; m < start + a.Count; m++)
			{
				// e holds node indices from the clicked node (e[0]) up to its root, so e[j] is the
				// index expected at this depth. When j is below zero the walk is under the clicked
				// node, and every entity is set.
				var ent = a[m - start];
				// The walk stops when the node list is shorter than the collection, as after the
				// 50000 cutoff or a cut-short build.
				if (b.Count == 0) break;
				if (b.Count <= m) return;
				if (j < 0)
				{
					ent.Visibility = i;
					b[m].Checked = i;
				}
				else
					if (m == (int)e[j])
					{
						// Because j starts one below the root's position, only the clicked node's
						// own entity (j == 0) takes the new state here. Its ancestors on the chain
						// are only passed through.
						if (e.Count - 1 == j || j == 0)
						{
							ent.Visibility = i;
							b[m].Checked = i;
						}
					}
				if ((ent is CADInsert))
				{
					var insert = (CADInsert)ent;
					// The walk goes down only into the matching node on the chain, or into every
					// node once it is under the clicked node.
					if (j < 0)
					{
						LoadTreeToBindingSubSource(insert.Attribs, b[m].Nodes, e, i, j - 1);
                        if (insert.Block != null)
                            LoadTreeToBindingSubSource(insert.Block.Entities, b[m].Nodes, e, i, j - 1, insert.Attribs.Count);
					}
					else
						if (m == (int)e[j])
						{
							LoadTreeToBindingSubSource(insert.Attribs, b[m].Nodes, e, i, j - 1);
                            if (insert.Block != null)
                                LoadTreeToBindingSubSource(insert.Block.Entities, b[m].Nodes, e, i, j - 1, insert.Attribs.Count);
						}
				}
				if ((ent is CADACISEntity))
				{
					var acisEnt = (CADACISEntity)ent;
					if (j < 0)
					{
						LoadTreeToBindingSubSource(acisEnt.EntityList, b[m].Nodes, e, i, j - 1);
					}
					else
						if (m == (int)e[j])
						{
							LoadTreeToBindingSubSource(acisEnt.EntityList, b[m].Nodes, e, i, j - 1);
						}
				}
				if ((ent is CADProxy))
				{
					var cADProxy = (CADProxy)ent;
					if (j < 0)
					{
						LoadTreeToBindingSubSource(cADProxy.Entities, b[m].Nodes, e, i, j - 1);
					}
					else
						if (m == (int)e[j])
						{
							LoadTreeToBindingSubSource(cADProxy.Entities, b[m].Nodes, e, i, j - 1);
						}
				}
			}
		}
		/// <summary>
		/// Counterpart of the check walk for the Blocks root. Block m is node m, and the walk stops
		/// at the bracketed model-layout block just as the tree build did.
		/// </summary>
		private static void CheckBlockTreeNodes(CADEntityCollection a, TreeNodeCollection b, ArrayList e, bool i, int j)
		{
			for (var m = 0; m < a.Count; m++)
			{
				var blok = (CADBlock)a[m];
				if (blok.Name == "[" + CADConst.ModelLayoutName + "]") return;
				if (j < 0)
				{
					blok.Visibility = i;
					b[m].Checked = i;
					// j is below zero only when the Blocks root itself was clicked, and then e has
					// a single entry, so every block and all of its entities take the new state.
					if (e.Count == 1)
					{
						LoadTreeToBindingSubSource(blok.Entities, b[m].Nodes, e, i, j - 1);
					}
				}
				else if (m == (int)e[j])
				{
					// Only a clicked block (j == 0) changes; for a deeper click the block is only
					// passed through to its entities with j - 1.
					if (m == (int)e[j])
						if (e.Count - 1 == j || j == 0)
						{
							blok.Visibility = i;
							b[m].Checked = i;
						}
					LoadTreeToBindingSubSource(blok.Entities, b[m].Nodes, e, i, j - 1);
				}
			}
		}
		/// <summary>
		/// Collects the node indices from the clicked node up to its root and chooses the walk by
		/// the root index, then repaints parent. Example: a check on Entities &gt; node 3 &gt;
		/// child 1 gives ind = [1, 3, 1], and the entity walk starts at j = 1. It passes through
		/// entity 3 because e[1] = 3, then at j = 0 sets child 1 and, with j below zero, all of its
		/// descendants.
		/// </summary>
		public static void DoCheckTreeNode(TreeNodeCollection aNodes, TreeNode aNode, CADImage img, Control parent)
		{
			// Returns at once during a tree build or a running walk, so the Checked writes made by
			// the walks do not start another walk.
			if (updatingTree) return;
			updatingTree = true;
			var c = aNode;
			var ind = new ArrayList();
			while (c != null)
			{
				ind.Add(c.Index);
				c = c.Parent;
			}
			var ee = ind.Count - 1;

			if ((int)ind[ee] == 0)
			{
				CheckBlockTreeNodes(img.Converter.Blocks, aNodes[0].Nodes, ind, aNode.Checked, ee - 1);
			}
			else
			{
				LoadTreeToBindingSubSource(img.Converter.Entities, aNodes[1].Nodes, ind, aNode.Checked, ee - 1);
			}

			updatingTree = false;
			parent.Invalidate();
		}
		//************************* Отметки дерева ******************************


		#region Работа с объектами
		public static CADEntity DecodeEntity(TreeNode node, CADImage img, Control cl1, float scale)
		{
			var handle = 0ul;
			string[] handleArr = null;
			// Existing markers are dropped first, even when the tag turns out to belong to a root.
			if (img.Selector.markers != null && img.Selector.markers.markerList != null)
				img.Selector.markers.markerList.Clear();
			// A tag is one of three forms: string[] for a child of an insert, an empty string for
			// a root, or a handle value that Convert.ToUInt64 converts.
			if (node.Tag is string[])
			{
				handleArr = (string[])node.Tag;
				handle = Convert.ToUInt64(handleArr[0]);
			}
			else if (node.Tag is string && (string)node.Tag == string.Empty)
			{
				handle = 0;
			}
			else
			{
				handle = Convert.ToUInt64(node.Tag);
			}

			// A root gives handle 0, so null is returned and the grid and the selection are left
			// as they were.
			if (handle == 0) return null;
			// Top-level entities are searched first, then the entities of each block; the first
			// match is kept.
			var ent = img.Converter.Entities[handle];

			if (ent == null)
			{
				for (var i = 0; i < img.Converter.Blocks.Count; i++)
				{
					ent = ((CADBlock)img.Converter.Blocks[i]).Entities[handle];
					if (ent != null)
					{
						break;
					}
				}
			}

			if (handleArr != null)
			{
				// For a child of an insert, ent is the insert at this point. The child is looked
				// up by its own handle in the insert's block definition and replaces ent when it
				// is found.
				var chEnt = ((CADInsert)ent).BlockDefinition.EntityList[Convert.ToUInt64(handleArr[1])];
				if (chEnt != null) ent = chEnt;
			}
			// The grid is updated even when selection is disabled; a null entity clears it,
			// because WrapEntity returns null.
			SelectObject(ent);
			if (img.Selector.SelectionMode == SelectionEntityMode.Enabled)
			{
				if (img.Selector.selectedEntities != null)
				{
					for (var i = 0; i < img.Selector.selectedEntities.Count; i++)
					{
						img.Selector.selectedEntities[i].Selected = false;
					}
					// The node's entity replaces the selection.
					img.Selector.selectedEntities.Clear();
				}
				// The markers and the selection repaint are updated even when ent is null.
				img.Selector.markers.ShowOnly(ent);
				img.Selector.InvalidateSelectEntity(cl1, scale);
				if (ent != null)
				{
					ent.Selected = true;
					// After the clear above, the lookup by handle gives null, so the entity is
					// added once.
					if (img.Selector.selectedEntities[ent.Handle] == null)
					{
						img.Selector.selectedEntities.Add(ent);
						img.Selector.InvalidateSelectEntity(cl1, scale);
					}
				}
			}
			return ent;
		}
		/// <summary>
		/// Unlike DecodeEntity, the selection list here is cleared with no null test.
		/// </summary>
		public static CADEntity DecodeEntityExt(TreeNode node, CADImage img, Control cl1, float scale)
		{
			var handle = 0ul;
			string[] handleArr = null;

			// Needs markers and markerList to be non-null; DecodeEntity tests both first.
			img.Selector.markers.markerList.Clear();
			if (node.Tag is string[])
			{
				handleArr = (string[])node.Tag;
				handle = Convert.ToUInt64(handleArr[0]);
			}
			else if (node.Tag is string && (string)node.Tag == string.Empty)
			{
				handle = 0;
			}
			else
			{
				handle = Convert.ToUInt64(node.Tag);
			}

			if (handle == 0) return null;
			var ent = img.Converter.Entities[handle];

			if (ent == null)
			{
				for (var i = 0; i < img.Converter.Blocks.Count; i++)
				{
					ent = ((CADBlock)img.Converter.Blocks[i]).Entities[handle];
					if (ent != null)
					{
						break;
					}
				}
			}

			if (handleArr != null)
			{
				var chEnt = ((CADInsert)ent).BlockDefinition.EntityList[Convert.ToUInt64(handleArr[1])];
				if (chEnt != null) ent = chEnt;
			}
			SelectObject(ent);

			if (img.Selector.SelectionMode == SelectionEntityMode.Enabled)
			{
				if (img.Selector.selectedEntities != null)
				{
					// Earlier entities are unflagged but stay in selectedEntities, so the list
					// keeps every entity picked through this method.
					for (var i = 0; i < img.Selector.selectedEntities.Count; i++)
					{
						img.Selector.selectedEntities[i].Selected = false;
					}
				}
				img.Selector.markers.ShowOnly(ent);
				img.Selector.InvalidateSelectEntity(cl1, scale);
				if (ent != null)
				{
					ent.Selected = true;
					if (img.Selector.selectedEntities[ent.Handle] == null)
					{
						img.Selector.selectedEntities.Add(ent);
						img.Selector.InvalidateSelectEntity(cl1, scale);
					}
				}
			}
			return ent;
		}

		/// <summary>
		/// Shows the entity's WrapEntity wrapper in the shared grid; does nothing when no grid is
		/// set.
		/// </summary>
		public static void SelectObject(CADEntity ent)
		{
			if (propertyGrid != null)
			{
				propertyGrid.SelectedObject = WrapEntity(ent);
			}
		}
		/// <summary>
		/// Puts any object into the grid without wrapping it.
		/// </summary>
		public static void SelectObjectExt(object ent)
		{
			if (propertyGrid != null)
			{
				propertyGrid.SelectedObject = ent;
			}
		}


		/// <summary>
		/// Returns the screen rectangle around the entity's box, grown by a pixel on each side, for
		/// a node with a plain handle tag; insert children and roots give Rectangle.Empty.
		/// </summary>
		public static Rectangle DrawEntityBox(TreeNode node, CADImage image)
		{
			if (node.Tag is string[] || (node.Tag is string && (string)node.Tag == string.Empty)) return Rectangle.Empty;
			var ent = image.Converter.Entities[Convert.ToUInt64(node.Tag)];
			if (ent == null)
				ent = image.Converter.Blocks[Convert.ToUInt64(node.Tag)];
			if (ent == null) return Rectangle.Empty;

			var p1 = image.GDIPainter.GetPoint(ent.Box.TopLeft);
			var p2 = image.GDIPainter.GetPoint(ent.Box.BottomRight);

			var x1 = p1.X - 1;
			var y1 = p1.Y - 1;
			// Takes the smaller screen coordinate as the left or top edge. Example: p1 = (10, 20)
			// and p2 = (40, 50) give x1 = 9, y1 = 19, and width and height |40 - 10 + 2| = 32.
			if (p1.X > p2.X) x1 = p2.X - 2;
			if (p1.Y > p2.Y) y1 = p2.Y - 2;

			var sizeW = Math.Abs(p2.X - p1.X + 2);
			var sizeH = Math.Abs(p2.Y - p1.Y + 2);

			return new Rectangle(x1, y1, sizeW, sizeH);
		}


		/// <summary>
		/// Shows the layer at index ind of the converter's layer list in the grid, through
		/// WrapEntity.
		/// </summary>
		public static void SelectLayer(int ind, CADImage img)
		{
			if (propertyGrid != null)
			{
				propertyGrid.SelectedObject = WrapEntity(img.Converter.Layers[ind]);
			}
		}
		/// <summary>
		/// Chooses a property-grid wrapper by EntType. A null entity gives null, and any type not
		/// listed gets the plain ObjEntity wrapper.
		/// </summary>
		internal static ObjEntity WrapEntity(CADEntity ent)
		{
			if (ent == null) return null;
			switch (ent.EntType)
			{
				case EntityType.Solid:
					return new ObjSolid(ent as CADSolid);
				case EntityType.Line:
					return new ObjLine(ent as CADLine);
				case EntityType.Ellipse:
					return new ObjEllipse(ent as CADEllipse);
				case EntityType.Circle:
					return new ObjCircle(ent as CADCircle);
				case EntityType.Arc:
					return new ObjArc(ent as CADArc);
				case EntityType.Text:
					return new ObjText(ent as CADText);
				case EntityType.MText:
					return new ObjMText(ent as CADMText);
				case EntityType.Layer:
					return new ObjLayer(ent as CADLayer);
				case EntityType.Insert:
					return new ObjInsert(ent as CADInsert);
				case EntityType.Dimension:
					return new ObjDimension(ent as CADDimension);
				case EntityType.ImageEnt:
					return new ObjImageEnt(ent as CADImageEnt);
				// All three polyline kinds share one wrapper.
				case EntityType.Polyline:
				case EntityType.LWPolyline:
				case EntityType.DWGPolyline:
					return new ObjPolyline(ent as CADPolyLine);
				case EntityType.Hatch:
				case EntityType.PolyPolygon:
				case EntityType.CurvePolygon:
				case EntityType.GradientPolygon:
				case EntityType.Gradient:
					// ACADTable has the same value as Gradient; a table is an insert.
					if (ent is CADAcadTable)
						return new ObjInsert(ent as CADInsert);
					return new ObjHatch(ent as CADCurvePolygon);
				case EntityType.MPolygon:
					return new ObjHatch(ent as CADMPolygon);
				default:
					return new ObjEntity(ent);
			}
		}

		#endregion
		#endregion
	}
}
