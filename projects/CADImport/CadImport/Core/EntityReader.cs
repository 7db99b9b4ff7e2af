using System;
using System.IO;
using System.Text;

using CADImport;
using CADImport.DWG;
using CADImport.FaceModule;

namespace CadImport.Core
{
	/// <summary>
	/// What the R12 entity readers (int.cs) share: the reader, the entity, the option and flag
	/// words of the record header, and the point and text readers.
	/// </summary>
	internal partial class EntityReader
	{
		internal DwgObjectReader Reader
		{
			get { return reader; }
			set { reader = value; }
		}

		internal CADEntity Entity
		{
			get { return entity; }
			set { entity = value; }
		}

		/// <summary>The option word: which optional fields the record has.</summary>
		internal ushort Opts
		{
			get { return opts; }
			set { opts = value; }
		}

		/// <summary>The flag byte of the record header.</summary>
		internal byte Flag
		{
			get { return flag; }
			set { flag = value; }
		}

		/// <summary>True when the entity is loaded later (blocks at ENDBLK, polylines at SEQEND).</summary>
		internal bool Delay
		{
			get { return delay; }
			set { delay = value; }
		}

		/// <summary>The elevation of the record header, the Z of 2D points.</summary>
		internal double Elevation
		{
			get { return elevation; }
			set { elevation = value; }
		}

		/// <summary>
		/// A point: two RD, and a third when is3D is set; a 2D point lies at the elevation.
		/// </summary>
		protected DPoint ReadPoint(bool is3D)
		{
			double x = Reader.ReadDouble();
			double y = Reader.ReadDouble();
			double z = is3D ? Reader.ReadDouble() : elevation;
			return new DPoint(x, y, z);
		}

		protected string ReadText()
		{
			return Reader.ReadStr();
		}
	}

	partial class AttdefEntityReader
	{
		/// <summary>The text, tag and (ATTDEF only) prompt of an attribute record.</summary>
		protected void ReadAttdefCommonData(CADAttdef atrb)
		{
			atrb.Value = ReadText();
			atrb.Tag = ReadText();
			if (!(atrb is CADAttrib))
			{
				ReadText(); // prompt
			}
			atrb.Text = atrb.Value;
		}
	}

	/// <summary>
	/// The entity records of an R12 file: each has RC type (bit 0x80: deleted), RC flags, RS
	/// length, RS layer index, RS options, then as the flags say RC colour (1), RC extra flags
	/// (0x40; with its bit 2 extended data of RS size), RS line type (2), RD elevation (4), RD
	/// thickness (8) and RC-counted handle bytes (0x20); the entity's own fields follow.
	/// </summary>
	internal partial class DwgObjectReader
	{
		/// <summary>
		/// Reads the blocks section and then the entities section, so that the inserts find
		/// their blocks (ReadCIC looks them up as they are read).
		/// </summary>
		internal void ReadEntities()
		{
			if (tables != null && tables.BlocksSize > 0)
			{
				int start = tables.BlocksStart;
				// The high bit of the size is a flag, not part of it.
				int size = tables.BlocksSize & 0x3FFFFFFF;
				ReadEntityRecords(start, start + size);
			}
			ReadEntityRecords(position, endPosition);
		}

		void ReadEntityRecords(long start, long end)
		{
			end = Math.Min(end, DataStream.Length);
			long at = start;
			while (at + 6 <= end)
			{
				DataStream.Position = at;
				int type = DataStream.ReadByte();
				byte flags = (byte)DataStream.ReadByte();
				int length = (ushort)ReadBS(DataStream);
				if (length < 6)
				{
					break;
				}
				if ((type & 0x80) == 0)
				{
					try
					{
						ReadEntityRecord(type, flags);
					}
					catch (Exception)
					{
					}
				}
				at += length;
			}
		}

		void ReadEntityRecord(int type, byte flags)
		{
			EntityReader er;
			CADEntity ent;
			switch (type)
			{
				case 1: er = new LineEntityReader(); ent = new CADLine(); break;
				case 2: er = new PointEntityReader(); ent = new CADPoint(); break;
				case 3: er = new CircleEntityReader(); ent = new CADCircle(); break;
				case 7: er = new TextEntityReader(); ent = new CADText(); break;
				case 8: er = new ArcEntityReader(); ent = new CADArc(); break;
				case 9:
				case 11: er = new SolidEntityReader(); ent = new CADSolid(); break;
				case 12: er = new BlockEntityReader(); ent = new CADBlock(); break;
				case 13: er = new LoaderEntityReader(); ent = null; break;
				case 14: er = new InsertEntityReader(); ent = new CADInsert(); break;
				case 15: er = new AttdefEntityReader(); ent = new CADAttdef(); break;
				case 16: er = new AttribEntityReader(); ent = new CADAttrib(); break;
				case 17: er = new PolyLineOwnerReader(); ent = null; break;
				case 19: er = new PolyLineEntityReader(); ent = new CADPolyLine(); break;
				case 20: er = new VertexEntityReader(); ent = new CADVertex(); break;
				case 22: er = new Face3dEntityReader(); ent = new CAD3dFace(); break;
				case 23: er = new DimensionEntityReader(); ent = new CADDimension(); break;
				default: return;
			}
			er.Reader = this;
			er.Entity = ent;
			er.Flag = flags;
			int layerIndex = (ushort)ReadBS(DataStream);
			er.Opts = (ushort)ReadBS(DataStream);
			int color = 256;
			if ((flags & 1) != 0)
			{
				color = DataStream.ReadByte();
			}
			if ((flags & 0x40) != 0)
			{
				int extra = DataStream.ReadByte();
				if ((extra & 2) != 0)
				{
					int eed = (ushort)ReadBS(DataStream);
					DataStream.Position += eed;
				}
			}
			if ((flags & 2) != 0)
			{
				ReadBS(DataStream); // line type index
			}
			if ((flags & 4) != 0 && type != 1 && type != 2 && type != 22)
			{
				er.Elevation = ReadDouble();
			}
			double thickness = 0;
			if ((flags & 8) != 0)
			{
				thickness = ReadDouble();
			}
			if ((flags & 0x20) != 0)
			{
				int n = DataStream.ReadByte();
				ulong h = 0;
				for (int i = 0; i < n; i++)
				{
					h = (h << 8) | (byte)DataStream.ReadByte();
				}
				if (ent != null)
				{
					ent.Handle = h;
				}
			}
			if (ent != null)
			{
				ent.Layer = LayerOfIndex(layerIndex);
				ent.Color = CADConst.IntToArgb(color);
				CADPenLine pen = ent as CADPenLine;
				if (pen != null)
				{
					pen.ZThick = (float)thickness;
				}
			}
			er.ReadData();
			CADEntity owner = er.GetOwner();
			if (ent != null && owner != null && owner != ent)
			{
				if (ent.Handle != 0 || Converter != null)
				{
					Converter.SetHandle(ent);
				}
				owner.AddEntity(ent);
			}
			if (ent != null && !er.Delay)
			{
				Converter.Loads(ent);
			}
			if (type == 13)
			{
				// ENDBLK: the block is loaded; entities that follow belong to no block.
				LastEntity = null;
			}
		}

		/// <summary>The layer of that index of the layer table, found by its name.</summary>
		CADLayer LayerOfIndex(int index)
		{
			string name = "0";
			DWG12Table t = tables.LayerTable;
			if (index >= 0 && index < t.Nr && t.Size >= 33)
			{
				long saved = DataStream.Position;
				DataStream.Position = (long)t.Start + (long)index * t.Size + 1;
				byte[] b = new byte[32];
				DataStream.Read(b, 0, 32);
				DataStream.Position = saved;
				string s = Encoding.Default.GetString(b);
				int z = s.IndexOf('\0');
				name = z >= 0 ? s.Substring(0, z) : s;
			}
			return Converter.LayerByName(name);
		}
	}
}
