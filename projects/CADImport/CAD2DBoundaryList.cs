using System;

namespace CADImport
{
	/// <summary> A container for data that comprise a boundary used in a hatch</summary>
	[Serializable()]
	public class CAD2DBoundaryList : CADCollection<CAD2DCurve>, IDisposable, System.Runtime.Serialization.ISerializable
	{
		/// <summary> Gets or sets the type of this boundary. </summary>
		public int BoundaryType { get { return boundaryFlags; } set { boundaryFlags = value; } }

		/// <summary>
		/// Gets true if and only if this boundary is a text box
		/// </summary>
		public bool IsTextBox { get { return ((boundaryFlags & 0x0008) != 0); } }
		/// <summary>Gets true if and only if this is a residual boundary</summary>
		public bool IsNotUse { get { return ((boundaryFlags & 0x0080) != 0); } }

		/// <summary>
		/// Bit flags: 0x0008 marks a text box and 0x0080 a residual boundary; the default value 2
		/// sets neither.
		/// </summary>
		internal int boundaryFlags = 2;

		/// <summary> Constructor </summary>
		public CAD2DBoundaryList() { }
		/// <summary> Constructor </summary>
		public CAD2DBoundaryList(int capacity) : base(capacity) { }
		/// <summary> Deserialization constructor; the boundary flags are read back with the edges. </summary>
		protected CAD2DBoundaryList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			foreach (System.Runtime.Serialization.SerializationEntry entry in info)
				if (entry.Name == "BoundaryFlags") boundaryFlags = Convert.ToInt32(entry.Value);
		}
		void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("BoundaryFlags", boundaryFlags);
		}
		/// <summary> Returns a deep copy of this object. </summary>
		public override object Clone()
		{
			// Each edge is cloned through its own Clone, so the copy shares no curve objects with
			// the source.
			CAD2DBoundaryList bl = new CAD2DBoundaryList(Count);
			for (int i = 0; i < Count; i++) {
				bl.Add((CAD2DCurve)this[i].Clone());
			}
			// Without this, the copy would return to the default flags and could lose its text box
			// or residual marking.
			bl.BoundaryType = BoundaryType;
			return bl;
		}
	}
}
