/*
 * Holds an ordered list of child entities together with a cached bounding box and the viewport
 * fields that CADTable fills in. AssignEntity rebuilds the list from another group by creating a
 * fresh instance of each child's runtime type and assigning it. It then takes the source's bounds
 * and viewport fields. Loaded recomputes the bounds from the visible children. Iterate and
 * Traverse walk the children in list order and stop early once the converter reports it is busy.
 */
using System;
using System.Collections.Generic;
using CADImport.Professional;

namespace CADImport
{
	[Serializable]
	public class CADGroup : CADPlotEntity
	{
		internal CADEntityCollection EntityList;

		internal DRect BoundingBox;

		/// <summary>
		/// Starts at -1 so that the first viewport CADTable.AddEntity receives gets orderIndex 0.
		/// </summary>
		internal int ViewPortCounter;

		internal CADViewPort MainViewPort;

		// The names the 001 CADBlock and CADLeader use for the four fields above; each refers to the
		// same field.
		internal ref CADEntityCollection FEntityCollection => ref this.EntityList;

		internal ref DRect FDataBound => ref this.BoundingBox;

		internal ref int FVPMax => ref this.ViewPortCounter;

		internal ref CADViewPort FVPMaxPort => ref this.MainViewPort;

		/// <summary>
		/// Each copy comes from Activator.CreateInstance on the child's runtime type, so every
		/// child type needs a public parameterless constructor. OnCreate then runs through the
		/// copy's own converter, or through this group's when the copy has none. A source that is
		/// not a CADGroup leaves the children untouched.
		/// </summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			CADEntity o;
			CADEntity copy;
			CADEntityCollection cADEntityCollection = new CADEntityCollection();
			if (source is CADGroup)
			{
				CADGroup cADGroup = source as CADGroup;
				for (int i = 0; i < cADGroup.Entities.Count; i++)
				{
					o = cADGroup.Entities[i];
					Type type = o.GetType();
					copy = (CADEntity)Activator.CreateInstance(type);
					copy.AssignEntity(o);
					CADObjectEntity cADObjectEntity;
					if (copy is CADObjectEntity)
					{
						cADObjectEntity = (copy as CADObjectEntity);
						if (cADObjectEntity.Converter != null)
						{
							cADObjectEntity.Converter.OnCreate(copy);
						}
						else if (this.Converter != null)
						{
							base.Converter.OnCreate(copy);
						}
					}
					cADEntityCollection.Add(copy);
				}
				// The list is replaced, not appended to. MainViewPort refers to the source's
				// viewport object rather than to one of the new copies.
				this.EntityList = cADEntityCollection;
				this.BoundingBox = cADGroup.BoundingBox;
				this.ViewPortCounter = cADGroup.ViewPortCounter;
				this.MainViewPort = cADGroup.MainViewPort;
			}
		}

		public CADEntityCollection List => this.EntityList;

		public override DRect Box => this.BoundingBox;

		public override int Count
		{
			get
			{
				int result;
				if (this.EntityList != null)
				{
					result = this.EntityList.Count;
				}
				else
				{
					result = 0;
				}
				return result;
			}
		}

		public override CADEntityCollection Entities => this.EntityList;

		public CADGroup()
		{
			this.EntityList = new CADEntityCollection();
			this.ViewPortCounter = -1;
		}

		public virtual void Iterate(CADConverter AConverter, CADEntityProc convProc, CADEntityProc finishProc)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (AConverter.isBusy)
				{
					break;
				}
				this.Entities[i].Traverse(AConverter, convProc, finishProc);
			}
		}

		/// <summary>
		/// Returns null when no child is a CADAttdef; CADInsert.Traverse keeps the returned
		/// definitions and traverses them after the insert's own attributes.
		/// </summary>
		internal virtual CADCollection<CADAttdef> Traverse(CADConverter conv, CADEntityProc convProc, CADEntityProc finishProc)
		{
			CADCollection<CADAttdef> cADCollection = null;
			CADAttdef cADAttdef = null;
			for (int i = 0; i < this.Count; i++)
			{
				if (conv.isBusy)
				{
					break;
				}
				cADAttdef = (this.Entities[i] as CADAttdef);
				if (cADAttdef == null)
				{
					this.Entities[i].Traverse(conv, convProc, finishProc);
				}
				else
				{
					if (cADCollection == null)
					{
						cADCollection = new CADCollection<CADAttdef>();
					}
					cADCollection.Add(cADAttdef);
				}
			}
			return cADCollection;
		}

		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			this.UpdateBounds();
		}

		internal virtual void UpdateBounds()
		{
			// If no child is visible the box stays DRect.BadRect. Reading a child's Box may itself
			// reload a CADInsert that still has a PendingConverter.
			this.BoundingBox = DRect.BadRect;
			int count = this.Entities.Count;
			for (int i = 0; i < count; i++)
			{
				if (this.Entities[i].Visibility)
				{
					this.BoundingBox.Union(this.Entities[i].Box);
				}
			}
		}

		internal void SortEntities()
		{
			this.EntityList.SortByHandle();
		}

		/// <summary>
		/// Does nothing here; CADTable overrides it with a name lookup.
		/// </summary>
		public virtual void RemoveEntityByName(string AName)
		{
		}

		public override void Dispose()
		{
			CADConst.DisposeObject(this.EntityList);
			this.EntityList = null;
			this.MainViewPort = null;
			base.Dispose();
		}
	}
}
