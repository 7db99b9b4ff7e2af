/*
 * Extends the group with a name index over its children, and keeps viewport numbering and the main
 * viewport up to date as entities are added.
 */
using System;
using System.Collections.Generic;
using BSplines;
using CADImport.Professional;

namespace CADImport
{
	[Serializable]
	public class CADTable : CADGroup
	{
		internal NamedEntityTable EntityIndex;

		internal string TableName;

		public override void Dispose()
		{
			CADConst.DisposeObject(this.EntityIndex);
			this.EntityIndex = null;
			this.TableName = null;
			base.Dispose();
		}

		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADTable)
			{
				CADTable cADTable = source as CADTable;
				this.TableName = cADTable.TableName;
				// The name index is built from the source's index through NamedEntityTable's
				// constructor, separately from the child copies made by the base.
				this.EntityIndex = new NamedEntityTable(cADTable.EntityIndex);
			}
		}

		public string Name
		{
			get
			{
				return this.TableName;
			}
			set
			{
				this.TableName = value;
			}
		}

		public override string EntName
		{
			get
			{
				string result = this.TableName;
				if (result == string.Empty)
				{
					result = base.EntName;
				}
				return result;
			}
		}

		public CADTable()
		{
			this.TableName = string.Empty;
			this.Complex = true;
			this.EntityIndex = new NamedEntityTable();
		}

		public override void RemoveEntityByName(string AName)
		{
			// A null AName throws on ToUpper. When no entity has the name, value stays null and
			// that null is what the list is asked to remove.
			if (this.EntityIndex != null)
			{
				// The upper-cased name is used for the lookup.
				string upperName = AName.ToUpper();
				CADEntity value = null;
				this.EntityIndex.TryGetValue(upperName, out value);
				this.EntityList.Remove(value);
				this.EntityIndex.Remove(upperName);
			}
		}

		public override bool AddEntity(CADEntity E)
		{
			// CADSeqend is refused with false. Each viewport takes the next orderIndex and the
			// first becomes MainViewPort. A later viewport with a smaller handle takes over as
			// MainViewPort after CADConst.ccv is applied to both orderIndex fields.
			bool flag = !(E is CADSeqend);
			if (flag)
			{
				bool flag2 = E is CADViewPort;
				if (flag2)
				{
					this.ViewPortCounter++;
					(E as CADViewPort).orderIndex = this.ViewPortCounter;
					bool flag3 = this.ViewPortCounter == 0;
					if (flag3)
					{
						this.MainViewPort = (E as CADViewPort);
					}
					bool flag4 = E.Handle < this.MainViewPort.Handle;
					if (flag4)
					{
						CADConst.ccv(ref this.MainViewPort.orderIndex, ref (E as CADViewPort).orderIndex);
						this.MainViewPort = (E as CADViewPort);
					}
				}
				bool flag5 = this.EntityIndex != null;
				if (flag5)
				{
					this.EntityIndex.IndexEntity(E);
				}
				this.EntityList.Add(E);
			}
			return flag;
		}
	}
}
