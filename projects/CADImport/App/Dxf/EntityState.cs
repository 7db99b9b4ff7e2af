using System;
using System.Collections.Generic;
using System.Globalization;
using CADImport;



namespace App.Dxf
{
    internal class EntityState
    {

        /// <summary>
        /// The array sizes fix the valid slots: Strings and Points 0–9, Doubles and Ints 0–19.
        /// Writing a higher index throws.
        /// </summary>
        internal string[] Strings = new string[] { "",
			"", "", "", "", 
			"", "", "", 
			"", ""};

        // Fields
        internal CADEntity Entity;

        internal DPoint[] Points = new DPoint[10];
        internal double[] Doubles = new double[20];
        internal int[] Ints = new int[20];
        internal DPoint Position;
        internal double Elevation;
        internal float LineWeight;
        internal double Transparency;
        internal bool IsVisible;
        internal bool IsInBlock;
        internal System.Drawing.Color EntityColor;

        // Constructors
        public EntityState()
        {
            Doubles[8] = 1;
            Position.Z = 1;
            Ints[2] = 256;
            Transparency = -1;
            // No group 370 means the line weight of the layer.
            LineWeight = -1;
            this.EntityColor = System.Drawing.Color.Empty;
        }

        /// <summary>
        /// The DXF name of the object this state reads (LINE, LAYER, BLOCK, ...).
        /// </summary>
        internal string TypeName = string.Empty;
        /// <summary>Group 5 (105 for DIMSTYLE): the object's own handle.</summary>
        internal ulong Handle;
        /// <summary>The first group 330: the owner's handle.</summary>
        internal ulong OwnerHandle;
        /// <summary>Group 39.</summary>
        internal double Thickness;
        /// <summary>
        /// Codes that have no slot of their own (90-99, 100-369, 1000-1071 ...): the first value
        /// read for each code.
        /// </summary>
        internal Dictionary<int, string> Extra = new Dictionary<int, string>();

        // Methods
        public virtual bool AddEntity(EntityState E)
        {
            // Returns false without calling anything when Entity is null.
            return ((this.Entity != null) && this.Entity.AddEntity(E.Entity));
        }

        /// <summary>
        /// Stores one group code/value pair of the object. Codes 1-9 go to Strings, 10-18, 20-28
        /// and 30-38 to the X, Y and Z of Points[code mod 10], 40-59 to Doubles[code - 40], 60-79 to
        /// Ints[code - 60], 210/220/230 (the extrusion) to Position, the rest to Extra. Derived
        /// states read their repeated codes (vertices, knots, boundary paths ...) before calling
        /// this.
        /// </summary>
        internal virtual void ReadCode(DxfReader r)
        {
            int code = r.Code;
            if (code == 5 && FiveIsHandle)
                Handle = DxfReader.ToHandle(r.StrValue);
            if (code >= 1 && code <= 9)
            {
                Strings[code] = r.StrValue;
                return;
            }
            if (code >= 10 && code <= 18)
            {
                // A point read from the file replaces the unset marks some states start with.
                if (IsUnset(Points[code - 10].Y))
                    Points[code - 10].Y = 0;
                if (IsUnset(Points[code - 10].Z))
                    Points[code - 10].Z = 0;
                Points[code - 10].X = r.DoubleValue;
                return;
            }
            if (code >= 20 && code <= 28)
            {
                Points[code - 20].Y = r.DoubleValue;
                return;
            }
            if (code >= 30 && code <= 37)
            {
                Points[code - 30].Z = r.DoubleValue;
                return;
            }
            if (code == 38)
            {
                Points[8].Z = r.DoubleValue;
                Elevation = Points[8].Z;
                return;
            }
            if (code == 39)
            {
                Thickness = r.DoubleValue;
                return;
            }
            if (code >= 40 && code <= 59)
            {
                Doubles[code - 40] = r.DoubleValue;
                return;
            }
            if (code >= 60 && code <= 79)
            {
                Ints[code - 60] = r.IntValue;
                if (code == 67)
                    IsInBlock = (r.IntValue == 1);
                return;
            }
            switch (code)
            {
                case 105:
                    Handle = DxfReader.ToHandle(r.StrValue);
                    return;
                case 210:
                    Position.X = r.DoubleValue;
                    return;
                case 220:
                    Position.Y = r.DoubleValue;
                    return;
                case 230:
                    Position.Z = r.DoubleValue;
                    return;
                case 330:
                    if (OwnerHandle == 0)
                        OwnerHandle = DxfReader.ToHandle(r.StrValue);
                    return;
                case 370:
                    LineWeight = r.IntValue;
                    return;
                case 420:
                    EntityColor = System.Drawing.Color.FromArgb(255, System.Drawing.Color.FromArgb(r.IntValue & 0xFFFFFF));
                    return;
                case 440:
                    Transparency = r.IntValue;
                    return;
            }
            if (!Extra.ContainsKey(code))
                Extra.Add(code, r.StrValue);
        }

        /// <summary>
        /// False where group 5 is not the handle (DIMSTYLE: DIMBLK's name; its handle is 105).
        /// </summary>
        internal virtual bool FiveIsHandle
        {
            get { return true; }
        }

        /// <summary>
        /// True for table records and OBJECTS: no layer, colour or line type is set on them.
        /// </summary>
        internal virtual bool IsTableRecord
        {
            get { return false; }
        }

        /// <summary>The text of codes 1 or 3 etc. (Strings), empty when the code was not read.</summary>
        internal string Str(int code)
        {
            return Strings[code] == null ? string.Empty : Strings[code];
        }

        /// <summary>The marks of a point not read yet (ExtentState, BoxState, SlotState, ClipState).</summary>
        internal static bool IsUnset(double value)
        {
            return value == -9.382356058112E+13 || value == double.MaxValue;
        }

        internal int ExtraInt(int code, int defValue)
        {
            string s;
            if (Extra.TryGetValue(code, out s))
                return (int)DxfReader.ToDouble(s, defValue);
            return defValue;
        }

        internal double ExtraDouble(int code, double defValue)
        {
            string s;
            if (Extra.TryGetValue(code, out s))
                return DxfReader.ToDouble(s, defValue);
            return defValue;
        }

        internal string ExtraString(int code, string defValue)
        {
            string s;
            if (Extra.TryGetValue(code, out s))
                return s;
            return defValue;
        }

        /// <summary>
        /// The model object this state stands for; null means the object is read and dropped.
        /// </summary>
        internal virtual CADEntity CreateEntity()
        {
            return null;
        }

        /// <summary>
        /// True when the object is followed by its own list of objects up to a SEQEND (POLYLINE and
        /// its VERTEXes, INSERT with group 66 = 1 and its ATTRIBs).
        /// </summary>
        internal virtual bool HasSequence
        {
            get { return false; }
        }

        /// <summary>
        /// Called after all the object's pairs are read: makes Entity and moves the values into it.
        /// </summary>
        internal virtual void Commit(DxfReader r)
        {
            if (Entity == null)
                Entity = CreateEntity();
            if (Entity == null)
                return;
            ApplyCommon(r);
            Apply(r);
        }

        /// <summary>
        /// Takes one object of the sequence that follows this one (a VERTEX of a POLYLINE, an
        /// ATTRIB of an INSERT).
        /// </summary>
        internal virtual void AddChild(EntityState child, DxfReader r)
        {
            Entity.AddEntity(child.Entity);
        }

        /// <summary>Called when the sequence of this object has ended.</summary>
        internal virtual void EndSequence(DxfReader r)
        {
        }

        /// <summary>
        /// Called once the whole file is read, to find the objects this one names (a block, an
        /// image definition ...).
        /// </summary>
        internal virtual void Resolve(DxfReader r)
        {
        }

        /// <summary>
        /// Moves the object's own values into Entity.
        /// </summary>
        internal virtual void Apply(DxfReader r)
        {
        }

        /// <summary>
        /// The values every entity has: handle, layer (8), line type (6), colour (62 / 420),
        /// line weight (370), line type scale (48), visibility (60), thickness (39) and extrusion.
        /// </summary>
        internal virtual void ApplyCommon(DxfReader r)
        {
            CADConverter conv = r.Converter;
            CADEntity ent = Entity;
            if (Handle != 0)
                ent.Handle = Handle;
            conv.SetHandle(ent);
            // Table records and objects have no layer, colour or line type of their own.
            if (IsTableRecord)
                return;
            string layerName = Strings[8];
            if (layerName == null || layerName == string.Empty)
                layerName = "0";
            ent.Layer = conv.LayerByName(layerName);
            if (EntityColor.IsEmpty)
                ent.Color = CADConst.IntToArgb(Ints[2]);
            else
                ent.Color = EntityColor;
            ent.Visibility = (Ints[0] & 1) == 0;
            CADPlotEntity plot = ent as CADPlotEntity;
            if (plot != null)
                plot.LineTypeScale = (float)Doubles[8];
            ent.LineWeight = DxfReader.ToLineWeight(LineWeight);
            CADPenLine pen = ent as CADPenLine;
            if (pen != null)
            {
                string lt = Strings[6];
                if (lt != null && lt != string.Empty)
                {
                    CADLineType ltype = conv.LTypeByName(lt);
                    if (ltype != null)
                        pen.LineType = ltype;
                }
                pen.ZThick = (float)Thickness;
                if (Position.X != 0 || Position.Y != 0 || Position.Z != 0)
                    pen.Extrusion = Position;
            }
        }
    }
}
