/*
 * Describes one section stream: its length, page count, sizes, alignment, name, page list and an
 * optional in-memory buffer. Clone produces a copy with its own buffer.
 */
using System;
using System.IO;

namespace CADImport.DwgInternal
{
	using CADImport.DWG;
	using CADImport;

	internal class DwgSectionStream:ICloneable
	{
		internal ulong StreamLength;
		/// <summary>
		/// кол-во страниц
		/// </summary>
		internal uint PageCount;
		internal uint SectionNumber;
		internal uint EncodedSize;
		internal uint DataSize;
		internal uint Alignment;
		internal int Depth;
		internal UInt32 Capacity;
		/// <summary>
		/// имя раздела
		/// </summary>
		internal string Name;
		internal CADCollection<DWG2010StreamPage> StreamPages;
		internal MemoryStream Buffer;
		internal static int DefaultCapacity = 32;
		#region ICloneable Members

		public object Clone()
		{
			// Clone copies every instance field. Buffer and StreamPages stay null in the copy when
			// they are null here.
			DwgSectionStream copy=new DwgSectionStream();
			copy.SectionNumber=this.SectionNumber;
			if(Buffer!=null)
			{
				copy.Buffer=new MemoryStream();
				// Only the first Length bytes are copied, since GetBuffer can return a larger
				// array than the written data. The copy then resumes at the same position.
				copy.Buffer.Write(Buffer.GetBuffer(),0,(int)Buffer.Length);
				copy.Buffer.Position=Buffer.Position;
			}
			copy.StreamLength=this.StreamLength;
			copy.Capacity=this.Capacity;
			if(StreamPages!=null)
			{
				copy.StreamPages=(CADCollection<DWG2010StreamPage>)this.StreamPages.Clone();
			}
			copy.PageCount=this.PageCount;
			copy.EncodedSize=this.EncodedSize;
			copy.Name=this.Name;
			copy.Depth=this.Depth;
			copy.Alignment=this.Alignment;
			copy.DataSize=this.DataSize;

			return copy;
		}

		#endregion
	}
}
