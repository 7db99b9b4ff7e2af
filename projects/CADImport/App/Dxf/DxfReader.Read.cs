using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CADImport;
using CADImport.FaceModule;

namespace App.Dxf
{
    /// <summary>
    /// The reading part of DxfReader: it walks the group code/value pairs that Next() gives (text)
    /// or that BinaryDxfReader.Next() gives (binary), section by section, hands each object's
    /// pairs to the state that stands for its kind, and puts the objects into the converter:
    /// table records into the tables, blocks into the blocks section, entities into their block
    /// or layout, LAYOUT objects into the layouts, images to their definitions. Nothing is thrown
    /// out of Load/OnRead: a damaged or cut file ends the load with what was read so far.
    /// </summary>
    internal partial class DxfReader
    {
        // Group code of the pair read last, and its value as text.
        internal int Code
        {
            get { return groupCode; }
        }

        internal string StrValue
        {
            // A missing value reads as empty, so Name and the parsers never see null.
            get { return currentValue == null ? string.Empty : currentValue; }
        }

        /// <summary>Sets the current pair (BinaryDxfReader reads its pairs itself).</summary>
        protected void SetPair(int code, string value)
        {
            groupCode = code;
            currentValue = value;
        }

        /// <summary>The value trimmed and upper-cased, for comparing names.</summary>
        internal string Name
        {
            get { return StrValue.Trim().ToUpper(); }
        }

        /// <summary>Blocks by their upper-cased name, as read from the BLOCKS section.</summary>
        private Dictionary<string, CADBlock> blocksByName = new Dictionary<string, CADBlock>();
        /// <summary>Block records by handle: their upper-cased names.</summary>
        private Dictionary<ulong, string> blockRecordNames = new Dictionary<ulong, string>();
        /// <summary>Image definitions by handle, for the IMAGE entities that point at them.</summary>
        private Dictionary<ulong, CADImageDef> imageDefs = new Dictionary<ulong, CADImageDef>();
        /// <summary>Every entity state read, for the references resolved at the end.</summary>
        private List<EntityState> readStates = new List<EntityState>();
        /// <summary>LAYOUT objects read from the OBJECTS section.</summary>
        private List<TagState> layoutStates = new List<TagState>();
        private List<CADSortEntsTable> sortEntsTables = new List<CADSortEntsTable>();
        private Dictionary<CADEntity, bool> loadedBlocks = new Dictionary<CADEntity, bool>();
        private bool activeVPortRead;
        private Dictionary<ulong, CADStyle> stylesByHandle = new Dictionary<ulong, CADStyle>();
        private bool spacesBound;

        /// <summary>
        /// Text to number: the leading number of the value (numberRegex), in invariant format. An
        /// empty or unreadable value gives 0.
        /// </summary>
        internal double ParseNumber(string value)
        {
            if (value == null)
                return 0;
            double d;
            string s = value.Trim();
            // A full invariant parse comes first; the leading-number match below is only the
            // fallback.
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            // numberRegex takes the leading number, spaces between its digits included.
            numberMatch = numberRegex.Match(s);
            if (numberMatch.Success && numberMatch.Length > 0)
            {
                // Spaces and tabs inside the matched number are removed before parsing, e.g. "1
                // 000.5" gives 1000.5.
                string number = numberMatch.Value.Replace(" ", string.Empty).Replace("\t", string.Empty);
                if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return d;
            }
            return 0;
        }

        internal static double ToDouble(string value, double defValue)
        {
            if (value == null)
                return defValue;
            string s = value.Trim();
            if (s.Length == 0)
                return defValue;
            double d;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            // Only the leading number counts, e.g. "12.5mm" gives 12.5.
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(s, @"^[\+\-]?\d*\.?\d*([Ee][\+\-]?\d+)?");
            // The pattern can match just a sign or a dot; TryParse then fails and defValue is
            // returned. "-3e2x" gives -300.
            if (m.Success && m.Length > 0 && double.TryParse(m.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            return defValue;
        }

        /// <summary>A handle (hexadecimal text) as a number; 0 when it can't be read.</summary>
        internal static ulong ToHandle(string value)
        {
            ulong h;
            // Only plain hexadecimal digits are read, so "1F" gives 31. A "0x" prefix fails and
            // gives 0, which the lookups treat as no handle.
            if (value != null && ulong.TryParse(value.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h))
                return h;
            return 0;
        }

        /// <summary>
        /// Group 370 (hundredths of a millimetre) as the line weight of the model (millimetres);
        /// the negative marks (-1 by layer, -2 by block, -3 default) stay as they are.
        /// </summary>
        internal static double ToLineWeight(double value)
        {
            if (value < 0)
                return value;
            // e.g. 35 gives 0.35.
            return value / 100.0;
        }

        /// <summary>
        /// Lets go of what the reader holds. The stream is not closed: CADImage reads the same
        /// stream again after the header pass.
        /// </summary>
        internal void ReleaseReadState()
        {
            IsReading = false;
            if (Entities != null)
                Entities.Clear();
            readStates.Clear();
            layoutStates.Clear();
            blocksByName.Clear();
            blockRecordNames.Clear();
            stylesByHandle.Clear();
            imageDefs.Clear();
            sortEntsTables.Clear();
            loadedBlocks.Clear();
            // The reference is dropped without disposing the stream.
            reader = null;
        }

        /// <summary>
        /// Reads the next pair, skipping empty lines. False at the end of the data, for a binary
        /// marker in a text reader, or when the file does not start with a group code; then
        /// IsEndOfFile is set.
        /// </summary>
        internal bool Read()
        {
            if (IsEndOfFile)
                return false;
            sbyte res;
            int empty = 0;
            try
            {
                do
                {
                    res = Next();
                    // Many empty lines in a row are a damaged file, not pairs.
                    if (res == 0 && ++empty > 1000)
                        res = -1;
                } while (res == 0);
            }
            catch (Exception)
            {
                // A failing Next() ends the file instead of throwing out of the load.
                res = -1;
            }
            if (res < 0)
            {
                IsEndOfFile = true;
                // The pair becomes group 0 so loops that stop at an object start also stop at the
                // end; Read() returns false from now on.
                groupCode = 0;
                currentValue = "EOF";
                return false;
            }
            return true;
        }

        /// <summary>True when the current pair starts a new object (group 0).</summary>
        private bool AtObject
        {
            get { return IsEndOfFile || groupCode == 0; }
        }

        private bool At(string name)
        {
            return !IsEndOfFile && groupCode == 0 && Name == name;
        }

        /// <summary>Skips pairs up to the next group 0.</summary>
        private void SkipObject()
        {
            // The current pair is always passed, so a group 0 pair is consumed before the next one
            // is searched for.
            while (Read() && groupCode != 0) { }
        }

        #region Entry points

        /// <summary>
        /// The first pass of a text file: reads only the HEADER section, so the version and code
        /// page are known before the file is read again with the right encoding.
        /// </summary>
        public virtual void Load()
        {
            ReadHeader();
        }

        /// <summary>Reads the whole drawing into the converter.</summary>
        public virtual void OnRead()
        {
            ReadFile();
        }

        public virtual void ReadHeader()
        {
            try
            {
                // A failure here leaves the header only partly read; the load goes on with the
                // defaults.
                ReadSections(true);
            }
            catch (Exception)
            {
            }
        }

        public virtual void ReadFile()
        {
            Converter.isBusy = true;
            try
            {
                try
                {
                    Converter.OnBeforeRead(Converter);
                    ReadSections(false);
                }
                catch (Exception)
                {
                }
                // Finish runs even when reading failed, so what was read is still resolved and
                // loaded.
                try
                {
                    Finish();
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Set even after a failure, so the converter is never left busy.
                Converter.isBusy = false;
                Converter.readCompleted = true;
            }
            try
            {
                // This runs only after isBusy is cleared and readCompleted is set.
                Converter.OnAfterRead(Converter);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Sections

        private void ReadSections(bool headerOnly)
        {
            if (!Read())
                return;
            while (!IsEndOfFile)
            {
                if (groupCode == 0 && Name == "SECTION")
                {
                    if (!Read())
                        break;
                    // A SECTION without its group 2 name gets an empty name and is skipped by the
                    // default case.
                    string section = groupCode == 2 ? Name : string.Empty;
                    if (groupCode == 2)
                        Read();
                    switch (section)
                    {
                        case "HEADER":
                            ReadHeaderSection();
                            HasHeader = true;
                            // The header pass returns after HEADER. Every other case returns first
                            // too, so a file whose first section isn't HEADER reads no header in
                            // that pass.
                            if (headerOnly)
                                return;
                            break;
                        case "TABLES":
                            if (headerOnly)
                                return;
                            ReadTablesSection();
                            break;
                        case "BLOCKS":
                            if (headerOnly)
                                return;
                            ReadBlocksSection();
                            break;
                        case "ENTITIES":
                            if (headerOnly)
                                return;
                            ReadEntitiesSection();
                            break;
                        case "OBJECTS":
                            if (headerOnly)
                                return;
                            ReadObjectsSection();
                            break;
                        default:
                            // CLASSES, THUMBNAILIMAGE, ACDSDATA and unknown sections.
                            if (headerOnly)
                                return;
                            SkipSection();
                            break;
                    }
                    // The current pair is the ENDSEC (or whatever stopped the section).
                    if (At("ENDSEC"))
                        Read();
                }
                else if (groupCode == 0 && (Name == "EOF" || Name == "SEQEND"))
                {
                    // Next() turns EOF into a SEQEND pair.
                    break;
                }
                else
                {
                    // Stray pairs between sections are passed over.
                    Read();
                }
            }
        }

        private void SkipSection()
        {
            while (!IsEndOfFile && !At("ENDSEC"))
            {
                // This is a file without ENDSEC; the new SECTION is left current for ReadSections.
                if (At("SECTION"))
                    return;
                Read();
            }
        }

        /// <summary>True when the current pair ends the section, or a new one starts in a file without ENDSEC.</summary>
        private bool AtSectionEnd
        {
            get { return IsEndOfFile || At("ENDSEC") || At("SECTION") || At("EOF"); }
        }

        #endregion

        #region HEADER

        private void ReadHeaderSection()
        {
            string variable = null;
            while (!AtSectionEnd)
            {
                // Group 9 names the variable. Every following pair until the next group 9 goes to
                // it, e.g. the 10, 20 and 30 of a point.
                if (groupCode == 9)
                {
                    variable = Name;
                    Read();
                    continue;
                }
                if (groupCode == 0)
                {
                    Read();
                    continue;
                }
                // Only variables in HeaderVariables are read; the others are passed over.
                if (variable != null && HeaderVariables.Contains(variable))
                {
                    try
                    {
                        // A bad value spoils only that variable; the header read goes on.
                        ReadHeaderValue(variable);
                    }
                    catch (Exception)
                    {
                    }
                }
                Read();
            }
        }

        private void ReadHeaderValue(string variable)
        {
            HeadVarStruct head = Converter.HeadStruct;
            switch (variable)
            {
                case "$ACADVER":
                    head.Version = Converter.GetDWGVersion(StrValue.Trim());
                    break;
                case "$DWGCODEPAGE":
                    head.CodePage = Converter.GetDWGCodePage(StrValue.Trim());
                    break;
                case "$HANDSEED":
                    // The seed only ever raises MaxHandle, never lowers it.
                    ulong seed = ToHandle(StrValue);
                    if (seed > Converter.MaxHandle)
                        Converter.MaxHandle = seed;
                    break;
                case "$INSUNITS":
                    head.InsUnits = (InsUnitsStruct)IntValue;
                    break;
                case "$MEASUREMENT":
                    head.Measurement = IntValue != 0;
                    break;
                case "$LTSCALE":
                    head.LScale = DoubleValue;
                    break;
                case "$CELTSCALE":
                    head.ELTScale = DoubleValue;
                    break;
                case "$CELWEIGHT":
                    head.ELWeight = ToLineWeight(IntValue);
                    break;
                case "$CECOLOR":
                    head.color = CADConst.IntToArgb(IntValue);
                    break;
                case "$CLAYER":
                    head.layer = StrValue;
                    break;
                case "$CELTYPE":
                    head.ELType = StrValue;
                    break;
                case "$PDMODE":
                    head.PointDisplayMode = IntValue;
                    Converter.pointDisplayStyle = IntValue;
                    break;
                case "$PDSIZE":
                    head.PointDisplaySize = DoubleValue;
                    break;
                case "$TILEMODE":
                    head.TileMode = IntValue;
                    Converter.tileModeValue = IntValue;
                    break;
                case "$PSLTSCALE":
                    head.PSLTScale = IntValue;
                    break;
                case "$TEXTSIZE":
                    head.TextSize = DoubleValue;
                    break;
                case "$TEXTSTYLE":
                    head.TextStyle = StrValue;
                    break;
                case "$FILLETRAD":
                    head.FilledRadius = DoubleValue;
                    break;
                case "$ATTMODE":
                    head.attributeMode = (HeadVarStruct.sgAttributeMode)IntValue;
                    break;
                case "$UCSORG":
                    ReadHeaderPoint(ref head.UCSORG);
                    break;
                case "$UCSXDIR":
                    ReadHeaderPoint(ref head.UCSXDir);
                    break;
                case "$UCSYDIR":
                    ReadHeaderPoint(ref head.UCSYDir);
                    break;
                case "$DIMSTYLE":
                    head.DimStyle = StrValue;
                    break;
                case "$DIMTXSTY":
                    head.DimTextStyle = StrValue;
                    break;
                case "$DIMALT":
                    head.dimStyle.Alt = IntValue != 0;
                    break;
                case "$DIMALTF":
                    head.dimStyle.AltF = DoubleValue;
                    break;
                case "$DIMAPOST":
                    head.dimStyle.APost = StrValue;
                    break;
                case "$DIMPOST":
                    head.dimStyle.Post = StrValue;
                    break;
                case "$DIMASZ":
                    head.dimStyle.Asz = DoubleValue;
                    break;
                case "$DIMBLK":
                    // An unknown DIMBLK name gives 0, while DIMBLK1, DIMBLK2 and DIMLDRBLK give
                    // 255.
                    head.dimStyle.Blk = Converter.GetArrowTypeByName(StrValue.Trim(), 0);
                    break;
                case "$DIMBLK1":
                    head.dimStyle.Blk1 = Converter.GetArrowTypeByName(StrValue.Trim(), 255);
                    break;
                case "$DIMBLK2":
                    head.dimStyle.Blk2 = Converter.GetArrowTypeByName(StrValue.Trim(), 255);
                    break;
                case "$DIMLDRBLK":
                    head.dimStyle.LrBlk = Converter.GetArrowTypeByName(StrValue.Trim(), 255);
                    break;
                case "$DIMCLRD":
                    head.dimStyle.ClrD = CADConst.IntToArgb(IntValue);
                    break;
                case "$DIMCLRE":
                    head.dimStyle.ClrE = CADConst.IntToArgb(IntValue);
                    break;
                case "$DIMCLRT":
                    head.dimStyle.ClrT = CADConst.IntToArgb(IntValue);
                    break;
                case "$DIMDEC":
                    head.dimStyle.Dec = IntValue;
                    break;
                case "$DIMEXE":
                    head.dimStyle.Exe = DoubleValue;
                    break;
                case "$DIMEXO":
                    head.dimStyle.Exo = DoubleValue;
                    break;
                case "$DIMGAP":
                    head.dimStyle.Gap = DoubleValue;
                    break;
                case "$DIMLFAC":
                    head.dimStyle.LFac = DoubleValue;
                    break;
                case "$DIMSCALE":
                    head.dimStyle.Scale = DoubleValue;
                    break;
                case "$DIMTAD":
                    head.dimStyle.Tad = IntValue;
                    break;
                case "$DIMTIH":
                    head.dimStyle.Tih = IntValue != 0;
                    break;
                case "$DIMTIX":
                    head.dimStyle.Tix = IntValue;
                    break;
                case "$DIMTOH":
                    head.dimStyle.Toh = IntValue != 0;
                    break;
                case "$DIMTXT":
                    head.dimStyle.Txt = DoubleValue;
                    break;
                case "$TITLE":
                    Converter.DWGPROPS.Title = StrValue;
                    break;
                case "$SUBJECT":
                    Converter.DWGPROPS.Subject = StrValue;
                    break;
                case "$AUTHOR":
                    Converter.DWGPROPS.Author = StrValue;
                    break;
                case "$KEYWORDS":
                    Converter.DWGPROPS.Keywords = StrValue;
                    break;
                case "$COMMENTS":
                    // Comments are dropped when the converter has no list for them.
                    if (Converter.DWGPROPS.Comments != null)
                        Converter.DWGPROPS.Comments.Add(StrValue);
                    break;
                case "$HYPERLINKBASE":
                    Converter.DWGPROPS.HyperlinkBase = StrValue;
                    break;
                case "$LASTSAVEDBY":
                    Converter.DWGPROPS.SavedBy = StrValue;
                    break;
                case "$CUSTOMPROPERTYTAG":
                    // A tag names only the next $CUSTOMPROPERTY. A property without a tag before
                    // it is dropped, and the tag is cleared after each property.
                    lastPropertyTag = StrValue;
                    break;
                case "$CUSTOMPROPERTY":
                    if (lastPropertyTag != null && Converter.DWGPROPS.Other != null)
                        Converter.DWGPROPS.Other[lastPropertyTag] = StrValue;
                    lastPropertyTag = null;
                    break;
            }
        }

        private string lastPropertyTag;

        /// <summary>A header point: the X pair is current, Y and Z may follow.</summary>
        private void ReadHeaderPoint(ref DPoint point)
        {
            // Each pair of the variable comes here separately, so X, Y and Z are set one call at a
            // time by their group code range.
            if (groupCode >= 10 && groupCode < 20)
                point.X = DoubleValue;
            else if (groupCode >= 20 && groupCode < 30)
                point.Y = DoubleValue;
            else if (groupCode >= 30 && groupCode < 40)
                point.Z = DoubleValue;
        }

        #endregion

        #region Objects

        /// <summary>
        /// The state that reads an object of the given DXF name, or null for a kind that is read
        /// and dropped.
        /// </summary>
        internal virtual EntityState CreateState(string name)
        {
            EntityState state = null;
            switch (name)
            {
                // Entities
                case "LINE": state = new CurveState(); break;
                case "POINT": state = new MarkerState(); break;
                case "CIRCLE": state = new CircleState(); break;
                case "ARC": state = new ArcState(); break;
                case "ELLIPSE": state = new FullEllipseState(); break;
                case "POLYLINE": state = new PolylineState(); break;
                case "VERTEX": state = new VertexState(); break;
                case "LWPOLYLINE": state = new SequenceState(); break;
                case "SPLINE":
                case "LEADER":
                case "HELIX": state = new SplineState(); break;
                case "TEXT": state = new ExtentState(); break;
                case "MTEXT": state = new BoxState(); break;
                case "ATTDEF": state = new BoundsState(); break;
                case "ATTRIB": state = new AttributeState(); break;
                case "INSERT": state = new ScaledState(); break;
                case "DIMENSION":
                case "ARC_DIMENSION":
                case "LARGE_RADIAL_DIMENSION": state = new DimensionState(); break;
                case "HATCH":
                case "MPOLYGON": state = new HatchState(); break;
                case "SOLID":
                case "TRACE": state = new SolidState(); break;
                case "3DFACE": state = new FaceState(); break;
                case "IMAGE": state = new ImageState(); break;
                // WIPEOUT is read by the same state as IMAGE.
                case "WIPEOUT": state = new ImageState(); break;
                case "VIEWPORT": state = new GridState(); break;
                case "TOLERANCE": state = new ClipState(); break;
                case "MLINE": state = new ClosedArcState(); break;
                case "3DSOLID":
                case "REGION":
                case "BODY": state = new RegionState(); break;
                case "OLE2FRAME": state = new FrameState(); break;
                case "ACAD_TABLE": state = new TableState(); break;
                case "SHAPE": state = new ScaledDetailState(); break;
                // Table records
                case "LAYER": state = new FlaggedState(); break;
                case "LTYPE": state = new LTypeState(); break;
                case "STYLE": state = new MTextState(); break;
                case "DIMSTYLE": state = new DimStyleState(); break;
                case "VPORT": state = new CameraState(); break;
                case "BLOCK_RECORD": state = new HandleState(); break;
                // Blocks
                case "BLOCK": state = new VisibleState(); break;
                // Objects
                case "LAYOUT": state = new TagState(); break;
                case "IMAGEDEF": state = new ObjectState(); break;
                case "SORTENTSTABLE": state = new SlotState(); break;
            }
            // TypeName keeps the name as read. AddTableRecord picks the table by it.
            if (state != null)
                state.TypeName = name;
            return state;
        }

        /// <summary>
        /// Reads the object that starts at the current group 0 pair, with its VERTEX/ATTRIB
        /// sequence, and returns its state with Entity made (null for a dropped kind). The current
        /// pair afterwards is the group 0 of the next object.
        /// </summary>
        internal EntityState ReadObject(bool inBlock)
        {
            string name = Name;
            EntityState state = null;
            try
            {
                // A state that fails to be made counts as a dropped kind, and the object is
                // skipped.
                state = CreateState(name);
            }
            catch (Exception)
            {
                state = null;
            }
            if (state == null)
            {
                SkipObject();
                return null;
            }
            state.IsInBlock = inBlock;
            // Every pair up to the next group 0 belongs to this object. One bad pair is lost
            // without ending the object.
            while (Read() && groupCode != 0)
            {
                try
                {
                    state.ReadCode(this);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                // Commit runs once, after all of the object's own pairs.
                state.Commit(this);
            }
            catch (Exception)
            {
            }
            if (state.HasSequence)
            {
                // Children are read recursively. Each child is also recorded and loaded by its own
                // ReadObject call, even when AddChild is skipped.
                while (!IsEndOfFile && groupCode == 0 && (Name == "VERTEX" || Name == "ATTRIB"))
                {
                    EntityState child = ReadObject(inBlock);
                    if (child != null && child.Entity != null && state.Entity != null)
                    {
                        try
                        {
                            state.AddChild(child, this);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // The SEQEND is consumed so the next object starts on a group 0 pair of its own.
                if (At("SEQEND"))
                    SkipObject();
                try
                {
                    state.EndSequence(this);
                }
                catch (Exception)
                {
                }
            }
            // Only states with an entity are kept for Resolve in Finish.
            if (state.Entity != null)
            {
                readStates.Add(state);
                Entities.Add(state.Entity);
                Converter.OnCreate(state.Entity);
            }
            return state;
        }

        #endregion

        #region TABLES

        private void ReadTablesSection()
        {
            while (!AtSectionEnd)
            {
                if (At("TABLE"))
                {
                    Read();
                    // The table name must be the pair right after TABLE; otherwise it is empty.
                    string table = groupCode == 2 ? Name : string.Empty;
                    // The table's own pairs (handle, count ...).
                    while (!AtObject)
                        Read();
                    while (!AtSectionEnd && !At("ENDTAB"))
                    {
                        if (groupCode != 0)
                        {
                            Read();
                            continue;
                        }
                        EntityState record = ReadObject(false);
                        if (record != null && record.Entity != null)
                            AddTableRecord(table, record);
                    }
                    // ENDTAB is consumed; a missing ENDTAB ends the table at the section end.
                    if (At("ENDTAB"))
                        SkipObject();
                }
                else
                {
                    Read();
                }
            }
        }

        private void AddTableRecord(string table, EntityState record)
        {
            CADEntity ent = record.Entity;
            ConvSection section;
            switch (record.TypeName)
            {
                case "LAYER": section = ConvSection.Layers; break;
                case "LTYPE": section = ConvSection.LTypes; break;
                case "STYLE": section = ConvSection.Styles; break;
                case "DIMSTYLE": section = ConvSection.DimStyles; break;
                case "VPORT": section = ConvSection.VPorts; break;
                case "BLOCK_RECORD":
                    // Block record names are kept by handle, upper-cased, for the DIMSTYLE, LAYOUT
                    // and insert handles resolved in Finish.
                    blockRecordNames[record.Handle] = (record.Strings[2] == null ? string.Empty : record.Strings[2].Trim().ToUpper());
                    section = ConvSection.BlockRecords;
                    break;
                default:
                    return;
            }
            // The table is made at the first record of its kind and registered in the Tables
            // section.
            CADTable tbl = Converter.GetSection(section) as CADTable;
            if (tbl == null)
            {
                tbl = new CADTable();
                Converter.SetSection(section, tbl);
                Converter.GetSection(ConvSection.Tables).AddEntity(tbl);
            }
            string name = null;
            CADPenTableItem item = ent as CADPenTableItem;
            if (item != null)
                name = item.Name;
            else if (ent is CADVPort)
                name = ((CADVPort)ent).Name;
            CADEntity old = null;
            // Names are matched upper-cased, so "Standard" and "STANDARD" are one record.
            if (name != null && tbl.EntityIndex != null && tbl.EntityIndex.TryGetValue(name.ToUpper(), out old) && old != null)
            {
                // A record made before the file named it (the standard line types and styles,
                // a layer an entity asked for) takes the file's values.
                try
                {
                    old.AssignEntity(ent);
                    // The old handle is kept when the file's record has none.
                    if (ent.Handle != 0)
                        old.Handle = ent.Handle;
                    // From here on the state holds the kept entity, so Resolve and Loads work on
                    // the one in the table.
                    record.Entity = old;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                tbl.AddEntity(ent);
            }
            Converter.Loads(record.Entity);
            // Kept for FindStyle, which resolves DIMSTYLE group 340.
            if (record.Entity is CADStyle && record.Handle != 0)
                stylesByHandle[record.Handle] = (CADStyle)record.Entity;
            // The first *ACTIVE record is the view the drawing opens with.
            if (record.TypeName == "VPORT" && name != null && name.ToUpper() == "*ACTIVE" && !activeVPortRead)
            {
                Converter.ActiveVPort = (CADVPort)record.Entity;
                activeVPortRead = true;
            }
        }

        #endregion

        #region BLOCKS

        private void ReadBlocksSection()
        {
            while (!AtSectionEnd)
            {
                if (At("BLOCK"))
                {
                    EntityState blockState = ReadObject(true);
                    CADBlock block = blockState == null ? null : blockState.Entity as CADBlock;
                    // A block ends at ENDBLK, at the next BLOCK (a missing ENDBLK), or at the
                    // section end.
                    while (!AtSectionEnd && !At("ENDBLK") && !At("BLOCK"))
                    {
                        if (groupCode != 0)
                        {
                            Read();
                            continue;
                        }
                        EntityState child = ReadObject(true);
                        // The entities of a block that could not be read are still read and kept,
                        // but belong to no block.
                        if (block != null && child != null && child.Entity != null)
                        {
                            try
                            {
                                blockState.AddEntity(child);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    if (At("ENDBLK"))
                        SkipObject();
                    // The block is added after its entities, and even without ENDBLK.
                    if (block != null)
                        AddBlock(block);
                }
                else
                {
                    Read();
                }
            }
        }

        private void AddBlock(CADBlock block)
        {
            string key = block.Name.ToUpper();
            // The first block of a name wins; later duplicates are not added to the converter.
            if (blocksByName.ContainsKey(key))
                return;
            blocksByName.Add(key, block);
            Converter.GetSection(ConvSection.Blocks).AddEntity(block);
        }

        /// <summary>The block of that name read from the file, or from the converter.</summary>
        internal CADBlock FindBlock(string name)
        {
            if (name == null || name == string.Empty)
                return null;
            CADBlock block;
            // Blocks of the file come before those the converter already holds.
            if (blocksByName.TryGetValue(name.Trim().ToUpper(), out block))
                return block;
            try
            {
                return Converter.BlockByName(name.Trim());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The model (index 0) or paper (index 1) layout gets the *MODEL_SPACE or *PAPER_SPACE
        /// block of the file, made when the file has none, so the ENTITIES section goes into the
        /// blocks the layouts draw.
        /// </summary>
        private void BindSpaceBlocks()
        {
            // Set first so Finish does not bind a second time.
            spacesBound = true;
            BindSpaceBlock(0, CADConst.PSpaceBlockName);
            BindSpaceBlock(1, CADConst.PaperSpaceBlockName0);
        }

        private void BindSpaceBlock(int index, string blockName)
        {
            // A missing layout is left alone and gets no block.
            if (Converter.Layouts.Count <= index)
                return;
            CADLayout layout = Converter.Layouts[index];
            CADBlock block = FindBlock(blockName);
            if (block == null)
            {
                block = new CADBlock();
                block.Name = blockName;
                Converter.SetHandle(block);
                Converter.OnCreate(block);
                AddBlock(block);
            }
            if (layout.paperBlock != block)
            {
                layout.Converter = Converter;
                layout.PaperSpaceBlock = block;
            }
            // Only layout 0 gets a name here, and only when it has none.
            if (index == 0 && (layout.Name == null || layout.Name == string.Empty))
                layout.Name = CADConst.EndMarker;
        }

        #endregion

        #region ENTITIES

        private void ReadEntitiesSection()
        {
            // The space blocks exist before the first entity is placed.
            BindSpaceBlocks();
            LayoutState layoutState = new LayoutState();
            layoutState.Converter = Converter;
            while (!AtSectionEnd)
            {
                if (groupCode != 0)
                {
                    Read();
                    continue;
                }
                EntityState state = ReadObject(false);
                if (state != null && state.Entity != null)
                {
                    try
                    {
                        layoutState.AddEntity(state);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

        #region OBJECTS

        private void ReadObjectsSection()
        {
            while (!AtSectionEnd)
            {
                if (groupCode != 0)
                {
                    Read();
                    continue;
                }
                string name = Name;
                // Only these three kinds are read; every other object is skipped without a state.
                if (name != "LAYOUT" && name != "IMAGEDEF" && name != "SORTENTSTABLE")
                {
                    SkipObject();
                    continue;
                }
                EntityState state = ReadObject(false);
                if (state == null || state.Entity == null)
                    continue;
                if (state is TagState)
                    layoutStates.Add((TagState)state);
                else if (state.Entity is CADImageDef)
                {
                    // Kept by handle for the IMAGE entities that point at it.
                    imageDefs[state.Handle] = (CADImageDef)state.Entity;
                    Converter.ImageDefs.Add(state.Entity);
                }
                else if (state.Entity is CADSortEntsTable)
                    sortEntsTables.Add((CADSortEntsTable)state.Entity);
            }
        }

        internal CADImageDef FindImageDef(ulong handle)
        {
            CADImageDef def;
            if (imageDefs.TryGetValue(handle, out def))
                return def;
            return null;
        }

        /// <summary>The upper-cased name of a block record, or empty.</summary>
        internal string GetBlockRecordName(ulong handle)
        {
            string name;
            if (handle != 0 && blockRecordNames.TryGetValue(handle, out name))
                return name;
            return string.Empty;
        }

        /// <summary>The text style of that handle, read from the STYLE table.</summary>
        internal CADStyle FindStyle(ulong handle)
        {
            CADStyle style;
            if (handle != 0 && stylesByHandle.TryGetValue(handle, out style))
                return style;
            return null;
        }

        internal CADBlock FindBlockByRecord(ulong handle)
        {
            string name;
            if (blockRecordNames.TryGetValue(handle, out name))
                return FindBlock(name);
            return null;
        }

        #endregion

        #region Finishing

        /// <summary>
        /// After the last section: the references between objects are resolved (blocks of
        /// inserts and dimensions, image definitions), the layouts are set up, and every object is
        /// loaded, the entities of a block before the block, a block before the inserts that show
        /// it.
        /// </summary>
        private void Finish()
        {
            // Drawings without an ENTITIES section still get their space blocks.
            if (!spacesBound)
                BindSpaceBlocks();
            for (int i = 0; i < readStates.Count; i++)
            {
                try
                {
                    // By now every section is read, so references to later tables and objects can
                    // be found. One failing state doesn't stop the others.
                    readStates[i].Resolve(this);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                // Layouts are set after Resolve and before the blocks load, so the layout blocks
                // are known when they are loaded.
                SetLayouts();
            }
            catch (Exception)
            {
            }
            try
            {
                Converter.EnsureStandardTables();
            }
            catch (Exception)
            {
            }
            // A sort table registers itself with the converter when it loads.
            for (int i = 0; i < sortEntsTables.Count; i++)
                Converter.Loads(sortEntsTables[i]);
            for (int i = 0; i < Converter.ImageDefs.Count; i++)
                Converter.Loads(Converter.ImageDefs[i]);
            List<CADBlock> blocks = new List<CADBlock>(blocksByName.Values);
            // Blocks shown by inserts are loaded through LoadEntity first; loadedBlocks keeps each
            // to one load.
            for (int i = 0; i < blocks.Count; i++)
                LoadBlock(blocks[i]);
            for (int i = 0; i < Converter.Layouts.Count; i++)
            {
                CADLayout layout = Converter.Layouts[i];
                if (layout.paperBlock != null)
                    LoadBlock(layout.paperBlock);
                Converter.Loads(layout);
            }
            // The draw order of the SORTENTSTABLEs, as after a DWG.
            try
            {
                // Only a drawing that has a SORTENTSTABLE is sorted.
                if (sortEntsTables.Count > 0)
                    Converter.SortEntities();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Loads the block's entities, then the block; each block once.</summary>
        internal void LoadBlock(CADBlock block)
        {
            if (block == null || loadedBlocks.ContainsKey(block))
                return;
            // The block is marked before its entities, so an insert that shows this block,
            // directly or through others, does not recurse forever.
            loadedBlocks.Add(block, true);
            CADEntityCollection list = block.EntityList;
            if (list != null)
                for (int i = 0; i < list.Count; i++)
                    LoadEntity(list[i]);
            block.isLoaded = false;
            Converter.Loads(block);
        }

        internal void LoadEntity(CADEntity ent)
        {
            if (ent == null)
                return;
            // Vertices load before their polyline.
            CADPolyLine poly = ent as CADPolyLine;
            if (poly != null && poly.Vertexes != null)
                for (int i = 0; i < poly.Vertexes.Count; i++)
                    Converter.Loads(poly.Vertexes[i]);
            CADInsert insert = ent as CADInsert;
            if (insert != null)
            {
                // The block and attributes of an insert load before the insert.
                if (insert.Block != null)
                    LoadBlock(insert.Block);
                CADEntityCollection attribs = insert.Attribs;
                if (attribs != null)
                    for (int i = 0; i < attribs.Count; i++)
                        Converter.Loads(attribs[i]);
            }
            Converter.Loads(ent);
        }

        /// <summary>
        /// LAYOUT objects name the layouts and tie them to their paper space blocks: the one of
        /// *MODEL_SPACE is layout 0, the one of *PAPER_SPACE layout 1, the others follow in their
        /// tab order when their block has entities.
        /// </summary>
        private void SetLayouts()
        {
            // Layouts are set up in tab order. List.Sort is not stable, so equal TabOrder values
            // keep no fixed order.
            layoutStates.Sort(delegate (TagState a, TagState b) { return a.TabOrder.CompareTo(b.TabOrder); });
            for (int i = 0; i < layoutStates.Count; i++)
            {
                TagState st = layoutStates[i];
                CADLayout layout = st.Entity as CADLayout;
                if (layout == null)
                    continue;
                // A LAYOUT whose block record is not found is dropped.
                CADBlock block = FindBlockByRecord(st.Tag);
                if (block == null)
                    continue;
                string name = block.Name.ToUpper();
                layout.Converter = Converter;
                if (name == CADConst.PSpaceBlockName)
                {
                    // The model layout takes the name, UCS and handle of its LAYOUT object; that
                    // object itself is not added.
                    CADLayout model = Converter.Layouts[0];
                    model.Name = layout.Name;
                    model.UCSOrigin = layout.UCSOrigin;
                    model.UCSXDir = layout.UCSXDir;
                    model.UCSYDir = layout.UCSYDir;
                    model.Handle = layout.Handle;
                    continue;
                }
                if (name == CADConst.PaperSpaceBlockName0)
                {
                    // Without a second layout the paper LAYOUT is dropped.
                    if (Converter.Layouts.Count > 1)
                    {
                        CADLayout paper = Converter.Layouts[1];
                        paper.Name = layout.Name;
                        paper.UCSOrigin = layout.UCSOrigin;
                        paper.UCSXDir = layout.UCSXDir;
                        paper.UCSYDir = layout.UCSYDir;
                        paper.Handle = layout.Handle;
                    }
                    continue;
                }
                // Other layouts are added only when their block has entities; empty ones are
                // dropped.
                if (block.Count > 0)
                {
                    layout.PaperSpaceBlock = block;
                    Converter.AddLayout(layout);
                }
            }
        }

        #endregion
    }
}
