/*
 * Builds and drives a TreeView that mirrors a CAD drawing, and links tree nodes to entity
 * visibility and selection. The tree has two roots: "Blocks" lists each block and its children,
 * and "Entities" lists model entities. Insert attributes and block entities, ACIS children and
 * proxy children nest under their owner nodes. Each node's Tag holds an entity handle as a string,
 * a {insert handle, child handle} pair, or an empty string on the roots. Checking a node turns its
 * index path back into positions in the entity collections and sets Visibility. Selecting a node
 * decodes its tag into an entity and shows a ToObjEntity wrapper in the shared static property
 * grid. BrakeCheck blocks re-entry into DoCheckTreeNode while this code changes checks itself.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO.Compression;
using System.Security.Cryptography;
using CADImport.FaceModule;
using CADImport.CADImportForms;

namespace CADImport.FaceModule
{
	/// <summary>
	/// Класс обработки событий - добавление\выбор примитивов
	/// </summary>
	public class CADImportFace
	{
		/// <summary>
		/// Флаг недопустимости изменения состояния на вершинах дерева сущностей при автоматической нав. 
		/// </summary>
		private static bool BrakeCheck=false;
		/// <summary>
		/// Сетка свойств выбранного примитива
		/// </summary>
		private static PropertyGrid aEntityPropertyGrid = null;

		/// <summary>
		/// Shared by every selection method, which writes SelectedObject without a null check, so
		/// it must be assigned first.
		/// </summary>
		public static PropertyGrid EntityPropertyGrid
		{
			get { return aEntityPropertyGrid; }
			set { aEntityPropertyGrid = value; }
		}
		/// <summary>
		/// Подгрузка сущностей в TreeView
		/// </summary>
		/// <param name="aNodes">Узлы дерева - блоки, сущности</param>
		/// <param name="aCADImage">Объект CADImage</param>
		public static void LoadTreeNodes(System.Windows.Forms.TreeNodeCollection aNodes, CADImage aCADImage)
		{
			// The tree is cleared even when there is no image; raster images leave it empty.
			aNodes.Clear();
			if (aCADImage == null) return;
			if (aCADImage is RasterImage.CADRasterImage) return;
			// Adding and checking nodes below changes Checked, and DoCheckTreeNode returns at once
			// while this flag is set.
			BrakeCheck = true;
			aNodes.Add("Blocks");
			// Empty-string tags mark the roots; DecodeEntity turns them into handle 0 and returns
			// null, and DrawEntityBox returns an empty rectangle.
			aNodes[0].Tag = String.Empty;
			aNodes.Add("Entities");
			aNodes[1].Tag = String.Empty;
			aNodes[0].Checked = true;
			aNodes[1].Checked = true;
			LoadTreeNodes(aCADImage.Converter.Blocks, aNodes[0].Nodes);
			LoadTreeNodes(aCADImage.Converter.Entities, aNodes[1].Nodes,null, string.Empty);
			BrakeCheck = false;
		}
		/// <summary>
		/// Appends one node per entity after the nodes already present, tagging each with its
		/// handle, or with {handle, own handle} under an insert. It recurses into insert
		/// attributes, insert block entities and ACIS children.
		/// </summary>
		private static void LoadTreeNodes(CADEntityCollection aEntityCollection, TreeNodeCollection aTreeNodeCollection,CADInsert insert,string handle)
		{
			// A collection of more than 50000 entities gets no nodes at all.
			if (aEntityCollection.Count>50000)
			{
				return;
			}
			int i=0;
			// Offset of the first new node, e.g. an insert with 2 attribute nodes puts its block
			// entities at indexes 2 and up.
			int start = aTreeNodeCollection.Count;
			string s;
			CADEntity aEnt;
			string handleText;
			for(i=0;i<aEntityCollection.Count;i++)
			{
				aEnt = aEntityCollection[i];
				handleText = aEnt.Handle.ToString();
				try
				{
					s = SetName(aEnt);

					aTreeNodeCollection.Add(s);
				}
				catch { return; }
				if(insert != null)
				{
					aTreeNodeCollection[start+i].Tag = new string[] {handle, handleText};
				}
				else
				{
					aTreeNodeCollection[start+i].Tag = handleText;
				}
				aTreeNodeCollection[start+i].Checked = true;
				if (aEnt is CADInsert)
				{
					CADInsert ins = (CADInsert)aEnt;
					LoadTreeNodes(ins.Attribs, aTreeNodeCollection[start+i].Nodes, ins, handleText);
					if (ins.Block != null)
					{
						LoadTreeNodes(ins.Block.Entities, aTreeNodeCollection[start+i].Nodes, ins, handleText);
					}
				}
				if (aEnt is CADACISEntity)
				{
					CADACISEntity acd = (CADACISEntity)aEnt;
					// ACIS children get plain handle tags, because no insert is passed.
					LoadTreeNodes(acd.atg,aTreeNodeCollection[start+i].Nodes,null, string.Empty);
				}
			}
		}
		/// <summary>
		/// Uses the key at the same position as the entity's type in CADConst.EntityTypes as the
		/// node text; unregistered types become "Entity".
		/// </summary>
		public static string SetName(CADEntity aEnt)
		{
			int LastIndex=CADConst.EntityTypes.GetValueList().IndexOf(aEnt.GetType());
			string s;
			if (LastIndex != -1)
			{
				s = (string)CADConst.EntityTypes.GetKey(LastIndex);
			}
			else
			{
				s = "Entity";
			}
			return s;
		}
		/// <summary>
		/// Adds one node per block, with its atg entities as children, until the block named "[" +
		/// ModelLayoutName + "]". That block and all blocks after it get no node, so node i stays
		/// block i.
		/// </summary>
		private static void LoadTreeNodes(CADEntityCollection aEntityCollection, TreeNodeCollection aTreeNodeCollection)
		{
			int i=0,j=0;
			string s,handtext;
			CADBlock aEnt;
			CADEntity ent;
			for(i=0;i<aEntityCollection.Count;i++)
			{
				aEnt = (CADBlock)aEntityCollection[i];

				if (aEnt.Name=="["+CADConst.ModelLayoutName+"]") 
					return;
				s = aEnt.Name;
				aTreeNodeCollection.Add(s);
				aTreeNodeCollection[i].Tag = aEntityCollection[i].Handle;
				s = s.ToUpper();
				// Model and paper space blocks are recognised by their upper-cased names and shown
				// in red.
				if (s ==CADConst.ModelSpaceBlockName || s == CADConst.PaperSpaceBlockName)
					aTreeNodeCollection[i].ForeColor = System.Drawing.Color.Red;
				aTreeNodeCollection[i].Checked = true;
		
				for(j=0;j<aEnt.atg.Count;j++)
				{
					ent = aEnt.atg[j];
					handtext = aEnt.atg[j].Handle.ToString();
					s = SetName(ent);
					aTreeNodeCollection[i].Nodes.Add(s);
					// Child node j is the one just added, because this node was created empty in
					// this pass.
					aTreeNodeCollection[i].Nodes[j].Tag = handtext;
					aTreeNodeCollection[i].Nodes[j].Checked = true;
					if (ent is CADInsert)
					{
						CADInsert ins = (CADInsert)ent;
						LoadTreeNodes(ins.Attribs,aTreeNodeCollection[i].Nodes[j].Nodes,ins,handtext);
						if (ins.Block != null)
						{
							LoadTreeNodes(ins.Block.Entities,aTreeNodeCollection[i].Nodes[j].Nodes, ins, handtext);
						}
					}
					if (ent is CADACISEntity)
					{
						CADACISEntity acd = (CADACISEntity)ent;
						// ACIS and proxy children are added under the entity's node.
						LoadTreeNodes(acd.atg,aTreeNodeCollection[i].Nodes[j].Nodes,null, string.Empty);
					}
					// Proxy children pass a null insert, so each gets its own handle as a plain
					// tag.
					if (ent is CADProxy)
					{
						CADProxy proxyEntitiesGetter = (CADProxy)ent;
						LoadTreeNodes(proxyEntitiesGetter.Entities, aTreeNodeCollection[i].Nodes[j].Nodes, null, handtext);
					}
				}
			}
		}
		/// <summary>
		/// Walks an entity collection in step with its nodes. ChildIndexes is the clicked node's
		/// path, with [0] the clicked node and the last item the root. ind points at this depth's
		/// path entry; a negative ind means everything here lies under the clicked node and is set
		/// to IsChecked. On the path, only the clicked node itself (ind 0) changes; its ancestors
		/// are only descended through.
		/// </summary>
		private static void CheckEntity(CADEntityCollection aEntityCollection,TreeNodeCollection aTreeNodeCollection, System.Collections.ArrayList ChildIndexes, bool IsChecked, int ind, int start = 0)
		{
			int i=0;
			CADEntity aEnt;
			// start is the node index of the first entity: an insert's block entities follow its
			// attribute nodes.
			for(i=start;i<start+aEntityCollection.Count;i++)
			{
				// i counts nodes, so i - start is the matching entity position.
				aEnt = aEntityCollection[i-start];
				if (aTreeNodeCollection.Count == 0)
					break;
				// The tree may hold fewer nodes than entities, e.g. after a skipped large
				// collection or an add that threw, so the walk stops there.
				if (aTreeNodeCollection.Count <= i) 
					return;
				if (ind<0) 
				{
					aEnt.Visibility=IsChecked;
					aTreeNodeCollection[i].Checked = IsChecked;
				}
				else
				{
					if (i==(int)ChildIndexes[ind])
					{
						if (ChildIndexes.Count-1==ind || ind==0)
						{
							aEnt.Visibility=IsChecked;
							aTreeNodeCollection[i].Checked = IsChecked;
						}
					}
				}
				if (aEnt is CADInsert)
				{
					CADInsert ins = (CADInsert)aEnt;
					if (ind<0) 
					{
						CheckEntity(ins.Attribs,aTreeNodeCollection[i].Nodes,ChildIndexes, IsChecked, ind -1);
						if (ins.Block != null)
						{
							CheckEntity(ins.Block.Entities,aTreeNodeCollection[i].Nodes, ChildIndexes, IsChecked, ind -1, ins.Attribs.Count);
						}
					}
					else
					{
						if (i==(int)ChildIndexes[ind])
						{
							CheckEntity(ins.Attribs,aTreeNodeCollection[i].Nodes,ChildIndexes, IsChecked, ind -1);
							if (ins.Block != null)
							{
								CheckEntity(ins.Block.Entities,aTreeNodeCollection[i].Nodes, ChildIndexes, IsChecked, ind -1, ins.Attribs.Count);
							}
						}
					}
				}
				if (aEnt is CADACISEntity)
				{
					CADACISEntity acd = (CADACISEntity)aEnt;
					if (ind<0) 
					{
						CheckEntity(acd.atg,aTreeNodeCollection[i].Nodes,ChildIndexes, IsChecked, ind -1);
					}
					else
					{
						if (i==(int)ChildIndexes[ind])
						{
							CheckEntity(acd.atg,aTreeNodeCollection[i].Nodes,ChildIndexes, IsChecked, ind -1);
						}
					}
				}
				if (aEnt is CADProxy)
				{
					CADProxy proxy = (CADProxy)aEnt;
					if (ind<0)
					{
						CheckEntity(proxy.Entities, aTreeNodeCollection[i].Nodes, ChildIndexes, IsChecked, ind-1);
					}
					else
					{
						if (i==(int)ChildIndexes[ind])
						{
							CheckEntity(proxy.Entities, aTreeNodeCollection[i].Nodes, ChildIndexes, IsChecked, ind-1);
						}
					}

				}
			}
		}
		/// <summary>
		/// Does the same for the Blocks branch and stops at the model layout block, as
		/// LoadTreeNodes does. ind is negative only when the "Blocks" root itself was clicked; then
		/// every listed block and its entities are set.
		/// </summary>
		private static void CheckBlockEntity(CADEntityCollection aEntityCollection, TreeNodeCollection aTreeNodeCollection, System.Collections.ArrayList ChildIndexes, bool IsChecked, int ind)
		{
			int i=0;
			CADBlock aEnt;
			for(i=0;i<aEntityCollection.Count;i++)
			{
				aEnt = (CADBlock)aEntityCollection[i];
				if (aEnt.Name=="["+CADConst.ModelLayoutName+"]") 
					return;
				if (ind<0) 
				{
					aEnt.Visibility=IsChecked;
					aTreeNodeCollection[i].Checked = IsChecked;
					//если вложенных узлов нет 
					if (ChildIndexes.Count==1)
						CheckEntity(aEnt.Entities, aTreeNodeCollection[i].Nodes, ChildIndexes, IsChecked, ind - 1);
				}
				else
				{
					if (i==(int)ChildIndexes[ind])
					{
						if (i==(int)ChildIndexes[ind])
						{						
							if (ChildIndexes.Count-1==ind || ind==0)
							{
								aEnt.Visibility=IsChecked;
								aTreeNodeCollection[i].Checked = IsChecked;
							}
						}
						// Descends into the block's entities with the next path entry, whether or
						// not the block itself changed.
						CheckEntity(aEnt.Entities, aTreeNodeCollection[i].Nodes, ChildIndexes, IsChecked, ind -1);
					}
				}
			}
		}
		/// <summary>
		/// Навигация по сущностям
		/// </summary>
		/// <param name="aNodes">Узлы дерева сущностей</param>
		/// <param name="aNode">Текущий узел</param>
		/// <param name="img">Объект CADImage</param>
		public static void DoCheckTreeNode(TreeNodeCollection aNodes, TreeNode aNode, CADImage img, Control parent)
		{
			// Set while this method or LoadTreeNodes is changing checks, so the check changes it
			// makes do not start another pass.
			if (BrakeCheck)
				return;
			BrakeCheck=true;
			System.Collections.ArrayList TreeNodePath = new System.Collections.ArrayList();
			System.Windows.Forms.TreeNode el = aNode;
			// Path of node indexes from the clicked node up to its root. For example, the second
			// child of the third block gives [1, 2, 0]. ind is 2, and root 0 selects
			// CheckBlockEntity with ind 1. Block 2 matches but is not the clicked node, so
			// CheckEntity runs with ind 0 and changes child 1.
			for(;el!=null;el=el.Parent)
				TreeNodePath.Add(el.Index);
			int ind = TreeNodePath.Count-1;
			if ((int)TreeNodePath[ind]==0)
			{
				CheckBlockEntity(img.Converter.Blocks, aNodes[0].Nodes, TreeNodePath, aNode.Checked, ind - 1);
			}
			else
			{
				CheckEntity(img.Converter.Entities, aNodes[1].Nodes, TreeNodePath, aNode.Checked, ind - 1);
			}
			BrakeCheck=false;
			// Repaints so the changed visibility shows.
			parent.Invalidate();
		}

		/// <summary>
		/// Turns a node tag into an entity. A string pair uses its first handle, an empty string
		/// gives null, and anything else is parsed as a handle. The entity is looked up in model
		/// entities first, then in each block. With selection enabled, it unselects the entities in
		/// img.Selector.ecy, then marks the found entity and adds it there if its handle is absent.
		/// </summary>
		public static CADEntity DecodeEntity(TreeNode node, CADImage img, Control cl1, float scale)
		{
			UInt64 intTag = 0;
			String[] stags = null;
			// Clearing is skipped when MarkerStore or its euu is null.
			if (img.Selector.MarkerStore!=null)
				if (img.Selector.MarkerStore.euu!=null)
					img.Selector.MarkerStore.euu.Clear();
			if(node.Tag is String[])
			{
				stags = (String[]) node.Tag;
				intTag = Convert.ToUInt64(stags[0]);
			}
			else if(node.Tag is String && (string)(node.Tag) == String.Empty)
			{
				intTag = 0;
			}
			else
			{
				intTag = Convert.ToUInt64(node.Tag);
			}
			if(intTag==0)
				return null;
			CADEntity aEnt =img.Converter.Entities[intTag]; 
			if(aEnt==null)
			{
				for(int i=0; i<img.Converter.Blocks.Count; i++)
				{
					aEnt = ((CADBlock)img.Converter.Blocks[i]).Entities[intTag];
					if(aEnt!=null)
						break;
				}
			}
			// For a pair tag the entity found is the insert; the child handle is looked up in its
			// blockRef.atg and replaces it only when found.
			if(stags != null)
			{
				CADEntity aEnt2 = ((CADInsert)aEnt).blockRef.atg[Convert.ToUInt64(stags[1])];
				if(aEnt2 != null)
					aEnt = aEnt2;
			}
			aEntityPropertyGrid.SelectedObject=ToObjEntity(aEnt);
			if (img.Selector.SelectionMode==SelectionEntityMode.Enabled)
			{
				if (img.Selector.ecy!=null)
					for (int i=0;i<img.Selector.ecy.Count;i++)
					{
						img.Selector.ecy[i].Selected=false;
					}
				img.Selector.MarkerStore.evf(aEnt);
				img.Selector.InvalidateSelectEntity(cl1,scale);
				if(aEnt!=null)
				{
					aEnt.Selected=true;
					CADEntity pntEnt = img.Selector.ecy[aEnt.Handle];
					if(pntEnt == null)
					{
						img.Selector.ecy.Add(aEnt);
						img.Selector.InvalidateSelectEntity(cl1, scale);
					}
				}
			}
			return aEnt;
		}
		/// <summary>
		/// Выбор примитива по узлу дерева сущностей
		/// </summary>
		public static CADEntity DecodeEntityExt(TreeNode node, CADImage img, Control cl1, float scale)
		{
			UInt64 intTag = 0;
			String[] stags = null;
			img.Selector.MarkerStore.euu.Clear();
			if(node.Tag is String[])
			{
				stags = (String[]) node.Tag;
				intTag = Convert.ToUInt64(stags[0]);
			}
			else if(node.Tag is String && (string)(node.Tag) == String.Empty)
			{
				intTag = 0;
			}
			else
			{
				intTag = Convert.ToUInt64(node.Tag);
			}
			if(intTag==0)
				return null;
			CADEntity aEnt =img.Converter.Entities[intTag]; 
			if(aEnt==null)
			{
				for(int i=0; i<img.Converter.Blocks.Count; i++)
				{
					aEnt = ((CADBlock)img.Converter.Blocks[i]).Entities[intTag];
					if(aEnt!=null)
						break;
				}
			}
			if(stags != null)
			{
				CADEntity aEnt2 = ((CADInsert)aEnt).blockRef.atg[Convert.ToUInt64(stags[1])];
				if(aEnt2 != null)
					aEnt = aEnt2;
			}
			aEntityPropertyGrid.SelectedObject=ToObjEntity(aEnt);
			if (img.Selector.SelectionMode==SelectionEntityMode.Enabled)
			{
				if (img.Selector.ecy != null)
					for (int i = 0; i < img.Selector.ecy.Count; i++)
					{
						img.Selector.ecy[i].Selected = false;
					}
				img.Selector.MarkerStore.evf(aEnt);
				img.Selector.InvalidateSelectEntity(cl1,scale);
				if(aEnt!=null)
				{
					aEnt.Selected=true;
					if(img.Selector.ecy[aEnt.Handle] == null)
					{
						img.Selector.ecy.Add(aEnt);
						img.Selector.InvalidateSelectEntity(cl1, scale);
					}
				}
			}
			return aEnt;
		}
		public static void SelectObject(CADEntity ent)
		{
			aEntityPropertyGrid.SelectedObject=ToObjEntity(ent);
		}
		public static void SelectObjectExt(ObjEntities ent)
		{
			aEntityPropertyGrid.SelectedObject=ent;
		}
		/// <summary>
		/// Возвращает габаритный бокс примитива
		/// </summary>
		/// <param name="node">Узел</param>
		/// <param name="image">Объект CADImage</param>
		/// <returns>Габаритный бокс примитива</returns>
		public static System.Drawing.Rectangle DrawEntityBox(TreeNode node, CADImage image)
		{
			// Pair tags and root tags give an empty rectangle. Other tags are tried as model
			// entity handles, then passed to Converter.asb as the raw string.
			if (node.Tag is String[] || (node.Tag is String && (string)node.Tag == String.Empty))
				return System.Drawing.Rectangle.Empty;
			CADEntity aEnt=image.Converter.Entities[Convert.ToUInt64(node.Tag)]; 
			if (aEnt == null)
				aEnt=image.Converter.asb((string)node.Tag); 
			if (aEnt==null) return System.Drawing.Rectangle.Empty;
			System.Drawing.Point aTopLeftPoint=image.GDIPainter.GetPoint(aEnt.Box.TopLeft);
			System.Drawing.Point aBottomRightPoint=image.GDIPainter.GetPoint(aEnt.Box.BottomRight);
			// Pads the screen box by a pixel. For corners (10,20) and (30,50): X=9, Y=19,
			// Width=|30-10+2|=22, Height=|50-20+2|=32.
			int X=aTopLeftPoint.X-1, Y=aTopLeftPoint.Y-1, Width, Height;
			if (aTopLeftPoint.X>aBottomRightPoint.X)
				X=aBottomRightPoint.X-2;
			if(aTopLeftPoint.Y>aBottomRightPoint.Y)
				Y=aBottomRightPoint.Y-2;
			Width=Math.Abs(aBottomRightPoint.X-aTopLeftPoint.X+2);
			Height=Math.Abs(aBottomRightPoint.Y-aTopLeftPoint.Y+2);
			return new System.Drawing.Rectangle(X,Y,Width,Height);
		}
		/// <summary>
		/// Получение слоя
		/// </summary>
		/// <param name="ind">Номер слоя</param>
		/// <param name="img">Объект CADImage</param>
		public static void SelectLayer(int ind, CADImage img)
		{
			// ind indexes Converter.Layers; the layer goes through ToObjEntity, which gives an
			// ObjLayer for layer entities.
			aEntityPropertyGrid.SelectedObject = ToObjEntity(img.Converter.Layers[ind]);
		}
		/// <summary>
		/// Wraps an entity in the Obj type the property grid shows, chosen by EntType. The three
		/// polyline kinds share ObjPolyline and the hatch-like kinds share ObjHatch; other types
		/// get a plain ObjEntity, and null stays null.
		/// </summary>
		internal static ObjEntity ToObjEntity(CADEntity ent)
		{
			if (ent == null)
				return null;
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
				case EntityType.Polyline:
				case EntityType.LWPolyline:
				case EntityType.DWGPolyline:
					return new ObjPolyline(ent as CADPolyLine);
				case EntityType.Hatch:
				case EntityType.PolyPolygon:
				case EntityType.CurvePolygon:
				case EntityType.GradientPolygon:
				case EntityType.CurvePolygon2:
				case EntityType.Gradient:
					return new ObjHatch(ent as CADCurvePolygon);
				default:
					return new ObjEntity(ent);
				
			}
		}
	}
}
