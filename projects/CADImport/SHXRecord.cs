/*
 * Holds one SHX shape: its number, name, raw definition, two vertex lists, offsets, scale and
 * vertical extent. Clone copies every field and gives the copy its own vertex collections. Dispose
 * clears the strings and disposes both collections.
 */
using System;

namespace CADImport
{
	[Serializable()]
	public class SHXRecord:ICloneable, IDisposable
	{
		public ushort shapeNumber;
		public ushort defBytes;
		public string shapeName;
		public uint bytesPos;
		public string shapeBytes;
		public CADCollection<SHXVertex> shapePoly;
		public CADCollection<SHXVertex> shapePolyVert;
		public double xoff;
		public double yoff;
		public double scaleoff;
		public double firstDown,lastDown;
		public double top,bottom;
		public int start;

		public object Clone()
		{
			SHXRecord newItem=new SHXRecord();
			newItem.shapeNumber=this.shapeNumber;
			newItem.defBytes=this.defBytes;
			newItem.shapeName=this.shapeName;
			newItem.bytesPos=this.bytesPos;
			newItem.shapeBytes=this.shapeBytes;
			if(this.shapePoly!=null)
			{
				// SHXVertex is a struct, so the new collection holds separate vertex values, not
				// references shared with this record.
				newItem.shapePoly=new CADCollection<SHXVertex>(shapePoly.ToArray());
			}
			if(this.shapePolyVert!=null)
			{
				newItem.shapePolyVert=new CADCollection<SHXVertex>(shapePolyVert.ToArray());
			}
			newItem.xoff=this.xoff;
			newItem.yoff=this.yoff;
			newItem.scaleoff=this.scaleoff;
			newItem.firstDown=this.firstDown;
			newItem.lastDown=this.lastDown;
			newItem.top=this.top;
			newItem.bottom=this.bottom;
			newItem.start=this.start;
			return(newItem);
		}
		#region IDisposable Members
		/// <summary>
		/// After Dispose both vertex lists are null, so a later Clone also leaves them null in the
		/// copy.
		/// </summary>
		public void Dispose()
		{
			shapeName = null;
			shapeBytes = null;
			CADConst.DisposeObject(shapePoly);
			CADConst.DisposeObject(shapePolyVert);
			shapePoly = null;
			shapePolyVert = null;
		}
		#endregion
	}
}
