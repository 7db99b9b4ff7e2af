/*
 * Readers for the entity kinds, one per kind, each extending EntityReader. GetOwner picks the
 * parent for each new entity from the object reader's shared LastEntity and CurrentEntity. A block
 * makes itself LastEntity, and a loader entity hands that block to the converter. A polyline or
 * insert becomes CurrentEntity, so that later vertices and attributes attach to it. ReadData reads
 * each field in stream order and uses the Opts bits to decide which optional fields are present.
 */
using System;
using CADImport;

namespace CadImport.Core
{
	internal partial class EntityReader
	{
		private CADEntity entity;
		private DwgObjectReader reader;
		private double elevation;
		private ushort opts;
		private byte flag;
		private bool delay;

		/// <summary>
		/// Marks this entity as current before choosing its owner, so that later vertices and
		/// attributes can find it. The owner is the open block (LastEntity) if there is one,
		/// otherwise the converter's Entities section.
		/// </summary>
		public virtual CADEntity GetOwner()
		{
			Reader.CurrentEntity = Entity;
			CADEntity res = Reader.LastEntity;
			if (res == null)
			{
				res = Reader.Converter.GetSection(CADImport.FaceModule.ConvSection.Entities);
			}
			return res;
		}

		public virtual void ReadData()
		{
		}

		/// <summary>
		/// Extended data is not parsed. A BS length is read, and that many bytes are skipped so the
		/// stream lands on the next field.
		/// </summary>
		public virtual void ReadXData()
		{
			int size = Reader.ReadBS(Reader.DataStream);
			Reader.DataStream.Position += size;
		}
	}

	#region 2D entities

	class LineEntityReader : EntityReader
	{
		public override void ReadData()
		{
			CADLine line = (CADLine)Entity;
			// Files older than R11 always have flag bit 4 set, so both endpoints are read with
			// ReadPoint(false).
			if (Reader.Version < DWGVersion.R11)
			{
				Flag |= 4;
			}
			line.Point = ReadPoint((Flag & 4) == 0);
			line.Point1 = ReadPoint((Flag & 4) == 0);
			if ((Opts & 1) != 0)
			{
				line.Extrusion = ReadPoint(true);
			}
		}
	}

	class TextEntityReader : EntityReader
	{
		/// <summary>
		/// The optional fields must be read in ascending bit order, because each set bit uses up
		/// its bytes before the next field. Bits 0x08 and 0x10 read a byte that is thrown away, and
		/// bit 0x80 is not tested.
		/// </summary>
		public override void ReadData()
		{
			CADText t=(CADText)Entity;
			t.Point=ReadPoint(false);
			t.TextHeight = Reader.ReadDouble();
			t.Text=ReadText();

			if((Opts&1)!=0)
			{
				t.RotationAngle=(float)Reader.ReadAngle();
			}
			if((Opts&2)!=0)
			{
				t.WidthScale=(float)Reader.ReadDouble();
			}
			if((Opts&4)!=0)
			{
				t.ObliqueDegrees=(float)Reader.ReadAngle();
			}
			if((Opts&8)!=0)
			{
				Reader.DataStream.ReadByte();
			}
			if((Opts&0x10)!=0)
			{
				Reader.DataStream.ReadByte();
			}
			if((Opts&0x20)!=0) // HORIZALIGN
			{
                t.HAlign = (byte)Reader.DataStream.ReadByte();
			}
			if((Opts&0x40)!=0) // ALIGNPT
			{
				t.firstPoint=ReadPoint(false);
			}
			if((Opts&0x100)!=0)
			{
                t.VerticalAlignCode = (byte)Reader.DataStream.ReadByte();
			}
		}
	}
	
	class ArcEntityReader : EntityReader
	{
		public override void ReadData()
		{
			CADArc arc=(CADArc)Entity;
			arc.Point=ReadPoint(false);
			arc.Radius=Reader.ReadDouble();
			arc.StartAngle=Reader.ReadAngle();
			arc.EndAngle=Reader.ReadAngle();
			if((Opts&1)!=0)
			{
				arc.Extrusion=ReadPoint(true);
			}
		}
	}
	
	class SolidEntityReader : EntityReader
	{
		public override void ReadData()
		{
			CADSolid sol=(CADSolid)Entity;
			sol.Point=ReadPoint(false);
			sol.Point1=ReadPoint(false);
			sol.Point2=ReadPoint(false);
			sol.Point3=ReadPoint(false);

			if((Opts&1)!=0)
			{
				sol.Extrusion=ReadPoint(true);
			}
		}
	}

	class BlockEntityReader : EntityReader
	{
		/// <summary>
		/// A block does not go into the entity section. It becomes LastEntity, so the entities that
		/// follow use it as their owner until a loader entity passes it to the converter.
		/// </summary>
		public override CADEntity GetOwner()
		{
			Delay = true;
			Reader.LastEntity = Entity;
			return Reader.Converter.GetSection(CADImport.FaceModule.ConvSection.Blocks);
		}

		public override void ReadData()
		{
			CADBlock blk=(CADBlock)Entity;
			blk.Offset=ReadPoint(false);
			blk.Name=Reader.ReadStr();
			// When bit 4 is set and bit 2 is clear, the text replaces the name unless the name
			// already starts with it. For example, the name "ABC" is kept when the text is "AB",
			// but the text "X" replaces it.
			if((Opts & 6) == 4)
			{
				string s = ReadText();
                if (blk.Name.IndexOf(s) != 0)
				{
					blk.Name = s;
				}
			}else if((Opts & 2) != 0) //'XREF'
			{
				blk.XrefPath = ReadText();
				blk.Flags |= 0x04; //a xref which is not overlaid
			}
		}
	}
	
	class LoaderEntityReader : EntityReader
	{
		/// <summary>
		/// Passes the open block, if any, to the converter's Loads. It returns null, so no owner is
		/// set for this record.
		/// </summary>
		public override CADEntity GetOwner()
		{
			if(Reader.LastEntity != null)
			{
				Reader.Converter.Loads(Reader.LastEntity);
			}
			return null;
		}
	}

	class InsertEntityReader : EntityReader
	{
		public override void ReadData()
		{
			CADInsert ins=(CADInsert)Entity;
			// Each axis defaults to a scale of 1. Bits 1, 2 and 8 override X, Y and Z. For Opts
			// 0x05, X and the angle are read, and Y and Z stay at 1.
			DPoint vScale=new DPoint(1.0, 1.0, 1.0);
			Reader.ReadCIC(ins);
			ins.Point=ReadPoint(false);
			if((Opts&1)!=0)
			{
				vScale.X=Reader.ReadDouble();
			}
			if((Opts&2)!=0)
			{
				vScale.Y=Reader.ReadDouble();
			}
			if((Opts&4)!=0)
			{
                ins.Angle = (float)Reader.ReadAngle();
			}
			if((Opts&8)!=0)
			{
				vScale.Z=Reader.ReadDouble();
			}
			if((Opts&0x100)!=0)
			{
                ins.Extrusion = ReadPoint(true);
			}
			ins.Scale = vScale;
		}
	}
	
	partial class AttdefEntityReader : EntityReader
	{
		public override void ReadData()
		{
			CADAttdef atrb=(CADAttdef)Entity;
			atrb.Point=ReadPoint(false);
			atrb.TextHeight=Reader.ReadDouble();
            ReadAttdefCommonData(atrb);

			// The flags byte is read whatever the Opts are, after the common attribute data.
			atrb.Flags=(byte)Reader.DataStream.ReadByte();
			if((Opts&1)!=0)
			{
				Reader.DataStream.ReadByte();
			}
			if((Opts&2)!=0)
			{
				atrb.RotationAngle=(float)Reader.ReadAngle();
			}
			if((Opts&4)!=0)
			{
				atrb.WidthScale=(float)Reader.ReadDouble();
			}
			if((Opts&8)!=0)
			{
				Reader.ReadDouble();
			}
			if((Opts&0x10)!=0)
			{
				Reader.DataStream.ReadByte();
			}
			if((Opts&0x20)!=0)
			{
				Reader.DataStream.ReadByte();
			}
			if((Opts&0x40)!=0) //Horiz alignment
			{
                atrb.HAlign = (byte)Reader.DataStream.ReadByte();
			}
			if((Opts&0x80)!=0)
			{
				atrb.firstPoint=ReadPoint(false);
			}
		}
	}
	
	class AttribEntityReader : AttdefEntityReader
	{
		/// <summary>
		/// An attribute attaches only to a current insert. It does not become CurrentEntity itself,
		/// so later attributes still find the same insert.
		/// </summary>
		public override CADEntity GetOwner()
		{
			CADEntity res=Reader.CurrentEntity;
			if(!(res is CADInsert))
				res=null;
			return res;
		}
	}
	
	class PolyLineOwnerReader : EntityReader
	{
		public override CADEntity GetOwner()
		{
            // The type test is exact, so a subclass of CADPolyLine is not passed to Loads. The
            // method returns null, so no owner is set for this record.
            if (Reader.CurrentEntity.GetType() == typeof(CADPolyLine))
			{
				Reader.Converter.Loads(Reader.CurrentEntity);
			}
            return null;

		}
	}

	class PolyLineEntityReader : EntityReader
	{
		public override void ReadData()
		{
            // Setting Delay holds the polyline back while its vertices are read.
            Delay = true;
            CADPolyLine l_pPolyLine = (CADPolyLine)Entity;

            if((Opts & 1) != 0)
            {
                l_pPolyLine.Flags = (byte)Reader.DataStream.ReadByte(); // Polyline flag (bit-coded); default = 0:
                // Bit 0 of the polyline flags sets Closed.
                l_pPolyLine.Closed = (l_pPolyLine.Flags & 0x01) != 0;
            }
			if((Opts&2)!=0)
			{
				Reader.ReadDouble();
			}
			if((Opts&4)!=0)
			{
				Reader.ReadDouble();
			}
			if((Opts&8)!=0)
			{
				l_pPolyLine.Extrusion = ReadPoint(true);
			}
			if((Opts&0x10)!=0)
			{
                l_pPolyLine.MeshM = Reader.ReadBS(Reader.DataStream);
			}
			if((Opts&0x20)!=0)
			{
                l_pPolyLine.MeshN = Reader.ReadBS(Reader.DataStream);
			}
			// Bit 0x40 reads both mesh counts and overwrites any values already read under bits
			// 0x10 and 0x20.
			if((Opts&0x40)!=0)
			{
                l_pPolyLine.MeshM = Reader.ReadBS(Reader.DataStream);
                l_pPolyLine.MeshN = Reader.ReadBS(Reader.DataStream);
			}
		}
	}

	class VertexEntityReader : EntityReader
	{
		public override CADEntity GetOwner()
		{
			// A vertex attaches only to a current polyline; otherwise it has no owner.
			CADEntity res=Reader.CurrentEntity;
            if (!(res is CADPolyLine))
				res=null;
			return res;
		}
		public override void ReadData()
		{
			CADVertex v=(CADVertex)Entity;
			// When bit 0x20 is set, no point is stored for the vertex.
			if((Opts&0x20)==0)
			{
				v.Point=ReadPoint(false);
			}
			if((Opts&1)!=0)
			{
				v.StartWidth=(float)Reader.ReadDouble();
			}
			if((Opts&2)!=0)
			{
				v.EndWidth=(float)Reader.ReadDouble();
			}
			if((Opts&4)!=0)
			{
				v.Bulge=Reader.ReadDouble();
			}
			if((Opts&8)!=0)
			{
				v.Flags=(byte)Reader.DataStream.ReadByte();
			}
			// Only a flags value of exactly 0x80 carries face indices. The fourth index is present
			// only with Opts bit 0x100.
			if(v.Flags==0x80)
			{
				v.PolyFaceVertexIndex1=(short)Reader.ReadBS(Reader.DataStream);
				v.PolyFaceVertexIndex2=(short)Reader.ReadBS(Reader.DataStream);
				v.PolyFaceVertexIndex3=(short)Reader.ReadBS(Reader.DataStream);
				if((Opts&0x100)!=0)
				{
					v.PolyFaceVertexIndex4=(short)Reader.ReadBS(Reader.DataStream);
				}
			}
            // Vertices with flag 0x40 or 0x80 have their widths cleared. For example, flags 0xC0
            // reads no indices but still zeroes both widths.
            if ((v.Flags & (0x40 | 0x80)) != 0)
			{
				v.StartWidth = 0;
				v.EndWidth = 0;
			}
		}
	}

	class Face3dEntityReader : EntityReader
	{
		public override void ReadData()
		{
            // When the converter's null-width flag is set, flag bit 4 is forced on, so all four
            // corners are read with ReadPoint(false).
            if (Reader.IsNulWidthFlagSet())
            {
                Flag |= 0x4;
            }
			CAD3dFace face=(CAD3dFace)Entity;
			face.Point = ReadPoint(((Flag&4)==0));
			face.Point1 = ReadPoint(((Flag&4)==0));
			face.Point2 = ReadPoint(((Flag&4)==0));
			face.Point3 = ReadPoint(((Flag&4)==0));
		}
	}
	#endregion

	#region 3D entities
	class PointEntityReader : EntityReader
	{
		public override void ReadData()
		{
			CADPoint pt=(CADPoint)Entity;
			// The argument is true when flag bit 4 is set, which is the opposite of the line and
			// 3D face readers.
			pt.Point = ReadPoint(!((Flag&0x0004)==0));
			if((Opts&0x01)!=0)
			{
				pt.Extrusion=ReadPoint(true);
			}
		}
	}

	class CircleEntityReader : EntityReader
	{
		public override void ReadData()
		{
			CADCircle circ = (CADCircle)Entity;
			circ.Point = ReadPoint(false);
			circ.Radius = Reader.ReadDouble();
			if((Opts&0x01)!=0)
			{
				circ.Extrusion = ReadPoint(true);
			}
		}
	}
	#endregion

	#region other entities

	class DimensionEntityReader : EntityReader
	{
		public override void ReadData()
		{
			CADDimension dim=(CADDimension)Entity;
			Reader.ReadCIC(dim);

			// Skips a fixed block of 40 bytes after the common insert-like data.
			Reader.DataStream.Position += 40;

			if((Opts&0x01)!=0)
			{
				dim.Point = ReadPoint(false);
			}
			// Clearing bit 0 after the point has been read changes the next test. Opts 0x03
			// becomes 0x02, and the flags byte is read.
			if(Reader.IsNulWidthFlagSet())
			{
				Opts &= 0xfffe;
			}
			if((Opts&0x03)==0x02)
			{
				dim.Flags = (byte)Reader.DataStream.ReadByte();
			}
			// Values under these bits are read and thrown away, which keeps the stream position
			// right for the fields that follow.
			if((Opts&0x04)!=0)
			{
                ReadText();
			}
			if((Opts&0x08)!=0)
			{
				ReadPoint(true);
			}
			if((Opts&0x10)!=0)
			{
				ReadPoint(true);
			}
			if((Opts&0x20)!=0)
			{
				ReadPoint(true);
			}
			if((Opts&0x40)!=0)
			{
				ReadPoint(true);
			}
			if((Opts&0x80)!=0)
			{
				Reader.ReadDouble();
			}
			if((Opts&0x100)!=0)
			{
				Reader.ReadDouble();
			}
			if((Opts&0x200)!=0)
			{
				Reader.ReadDouble();
			}
			if((Opts&0x400)!=0)
			{
				Reader.ReadDouble();
			}
			if((Opts&0x800)!=0)
			{
				Reader.ReadDouble();
			}
			if((Opts&0x4000)!=0)
			{
				dim.Extrusion = ReadPoint(true);
			}
		}
	}
	#endregion
}
