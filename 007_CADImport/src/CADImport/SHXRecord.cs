using System;

namespace CADImport
{
	/// <summary>
	/// Shape record of an SHX font.
	/// </summary>
	[Serializable]
	public class SHXRecord:System.ICloneable, IDisposable
	{
		/// <summary>
		/// Shape number or character code value of a glyph.
		/// </summary>
		public ushort shapeNumber;

		/// <summary>
		/// Specifies the number of bytes required for the shape definition. Includes this word.
		/// </summary>
		public ushort defBytes;

		public string shapeName;

		public uint bytesPos;

		public string shapeBytes;

		public CADCollection<SHXVertex> shapePoly;

		public CADCollection<SHXVertex> shapePolyVert; 

		public double xoff;

		public double yoff; 

		public double scaleoff;

		public double firstDown; 

		public double lastDown;

		public double top;

		public double bottom;

		public int start;


		/// <summary>
		/// Make copy current object
		/// </summary>
		/// <returns>Copy current object</returns>
		public object Clone()
		{
			// Field-by-field copy; the new record starts with every field at its default.
			SHXRecord newObj = new SHXRecord();

			// copy all public-non object field 
			newObj.shapeNumber = this.shapeNumber;
			newObj.defBytes = this.defBytes;
			newObj.shapeName = this.shapeName;
			newObj.bytesPos = this.bytesPos;
			newObj.shapeBytes = this.shapeBytes;

			// A null collection stays null in the copy; otherwise the copy gets a new collection
			// with the same elements, so adding or removing items does not affect the source.
			if (this.shapePoly != null)
				newObj.shapePoly = new CADCollection<SHXVertex>(this.shapePoly.ToArray());

			if (this.shapePolyVert != null)
				newObj.shapePolyVert = new CADCollection<SHXVertex>(this.shapePolyVert.ToArray());
			
			newObj.xoff = this.xoff;
			newObj.yoff = this.yoff;
			newObj.scaleoff = this.scaleoff;
			newObj.firstDown = this.firstDown;
			newObj.lastDown = this.lastDown;
			newObj.top = this.top;
			newObj.bottom = this.bottom;
			newObj.start = this.start;

			return newObj;
		}


		/// <summary>
		/// Dispose all public and internal objects of this class
		/// </summary>
		public void Dispose()
		{
			// References are dropped so the record holds nothing after disposal.
			this.shapeName = null;
			this.shapeBytes = null;

			// The collections are disposed before their fields are cleared; the order matters
			// because nulling first would leave nothing to dispose.
			CADConst.DisposeObject(this.shapePoly);
			CADConst.DisposeObject(this.shapePolyVert);
			this.shapePoly = null;
			this.shapePolyVert = null;
		}
	}
}
