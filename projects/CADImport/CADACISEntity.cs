using System;
using System.Collections.Generic;
using System.Text;

namespace CADImport
   {
   /// <summary>
   /// Keeps encoded ACIS text in RawData. On Loaded it decodes it into rows and walks the lump,
   /// shell, face, loop and coedge links. Each edge becomes a line, ellipse or spline in
   /// EntityList.
   /// </summary>
   [Serializable]
   public class CADACISEntity : CADGroup
      {
      /// <summary>
      /// Each character is XORed with '_' on decoding. AssignEntity shares this builder by
      /// reference with the source.
      /// </summary>
      internal StringBuilder RawData = new StringBuilder();
      internal bool ReadWeights;
      internal CADPenLine PenLine;
      private List<string> rows;
      private CADMatrix matrix;
      private CADMatrix directionMatrix;
      /// <summary>
      /// A decoded RowSeparator ends a record and FieldSeparator separates fields. Every parser
      /// below relies on a separator after each field.
      /// </summary>
      const char RowSeparator = '#';
      const char FieldSeparator = '\x7F';

      // internal ACIS names
#pragma warning disable 1591 // Compiler directive to ignore the next warning
      internal static readonly string BlendCurveTag = "bldcur";
      internal static readonly string BodyTag = "body";
      internal static readonly string ClosedTag = "closed";
      internal static readonly string ColorAttribTag = "color-adesk-attrib";
      internal static readonly string ConeSurfaceTag = "cone-surface";
      internal static readonly string EdgeTag = "edge";
      internal static readonly string EllipseCurveTag = "ellipse-curve";
      internal static readonly string ExactCurveTag = "exactcur";
      internal static readonly string FaceTag = "face";
      internal static readonly string IntCurveTag = "intcurve-curve";
      internal static readonly string LoopTag = "loop";
      internal static readonly string LumpTag = "lump";
      internal static readonly string NubsTag = "nubs";
      internal static readonly string NurbsTag = "nurbs";
      internal static readonly string OpenTag = "open";
      internal static readonly string ParCurveTag = "parcur";
      internal static readonly string PeriodicTag = "periodic";
      internal static readonly string PlaneSurfaceTag = "plane-surface";
      internal static readonly string PointTag = "point";
      internal static readonly string DollarTag = "$";
      internal static readonly string ReversedTag = "reversed";
      internal static readonly string StraightCurveTag = "straight-curve";
      internal static readonly string SurfIntCurveTag = "surfintcur";
      internal static readonly string TorusSurfaceTag = "torus-surface";
      internal static readonly string TransformTag = "transform";
      internal static readonly string VertexTag = "vertex";
#pragma warning restore 1591 // Compiler directive to restore the warning

      private bool isReversed;
      private StringBuilder decodedData = new StringBuilder();
      private string currentText;
      private string currentRow;
      private int dataLength;
      private int position;
      private int curveIndex;
      private int blendOffset;
      private int tokenLength;
      private int exactFlag;
      private DPoint[] edgePoints = new DPoint[2];
      private DPoint arcStart;
      private DPoint arcEnd;
      private DPoint controlPoint;
      private double knotValue;
      private int separatorPos;
      private string token;
      /// <summary>
      /// Field positions: 0 is the name, 1 is the next-link, and 2-4 are child links. Loaded resets
      /// them to 0,2,3,4,5 and may shift them to 4..7.
      /// </summary>
      private int[] fieldIndexes = new int[5];

      /// <summary>
      /// Deallocate all referenced objects.
      /// </summary>
      public override void Dispose()
         {
         CADConst.DisposeObject(PenLine);
         PenLine = null;
         RawData = null;
         if (rows != null)
            rows.Clear();
         rows = null;
         base.Dispose();
         }

      /// <summary>
      /// Default class constructor.
      /// </summary>
      public CADACISEntity()
         : base()
         {
         PenLine = new CADPenLine();
         ReadWeights = true;
         matrix = new CADMatrix();
         directionMatrix = new CADMatrix();
         }

      /// <summary>
      /// Assign an entity to this.
      /// </summary>
      /// <param name="source">
      /// Source entity.
      /// </param>
      public override void AssignEntity(CADEntity source)
         {
         base.AssignEntity(source); // first the parents assignment
         if (source is CADACISEntity)
            {
            CADACISEntity acisSource = (CADACISEntity)(source as CADACISEntity);
            EntityList.Clear();
            RawData = acisSource.RawData; // StringBuilder assignment in C# is reference assignment
            PenLine.AssignEntity(acisSource.PenLine);
            ReadWeights = acisSource.ReadWeights;
            }
         }


      /// <summary>
      /// Sets individual line type.
      /// </summary>
      /// <param name="Value">
      /// Source of the line type.
      /// </param>
      public override void SetLType(CADEntity Value)
         {
         PenLine.SetLType(Value);
         }

      /// <summary>
      /// Gets and sets an ACIS color.
      /// </summary>
      public override System.Drawing.Color Color
         {
         get
            {
            return PenLine.Color;
            }
         set
            {
            PenLine.Color = value;
            }
         }

      /// <summary>
      /// Extrusion direction.
      /// </summary>

      private DPoint Extrusion
         {
         get
            {
            return PenLine.ExtrusionVector;
            }
         }

      private SGLines Lines
         {
         get
            {
            return PenLine.Lines;
            }
         }

      private void SetReversedFlag(CADPolylineBase poly, bool reversedValue)
         {
         // Mask 247 clears bit 3, which is then set from isReversed and not from the parameter.
         // For example, Flags 5 with isReversed true gives 13.
         poly.Flags = (byte)(poly.Flags & 247 | Convert.ToByte(isReversed) << 3);
         }

      /// <summary>
      /// Any text that does not parse as an invariant-culture number yields defaultValue.
      /// </summary>
      private double ParseDouble(string text, int defaultValue)
         {
         double result;
         try { result = double.Parse(text, CADConst.InvariantNumberFormat); }
         catch { result = defaultValue; }
         return result;
         }

      /// <summary>
      /// Returns the index just past the next symbol. Zero means none was found or start lies
      /// beyond the text. For example, FindNext('#', "ab#c", 0) is 3.
      /// </summary>
      private int FindNext(char symbol, string text, int start)
         {
         int i = -1;
         if (text.Length < start)
            return 0;
         i = text.IndexOf(symbol, start);
         if (i != -1)
            return i + 1;
         return 0;
         }

      /// <summary>
      /// The returned length includes the separator, so pos + length is the start of the next
      /// field. For "12\x7F" at 0 the token is "12" and length is 3. With no separator ahead, the
      /// computed length is negative and Substring throws.
      /// </summary>
      private string ReadToken(string text, int start, out int length)
         {
         string result = string.Empty;
         length = FindNext(FieldSeparator, text, start) - start - 1;
         result = text.Substring(start, length);
         length = length + 1;
         return result;
         }

      /// <summary>
      /// pos always advances past the token, even when it is not a number. This lets callers loop
      /// to skip text tokens.
      /// </summary>
      private bool ReadDouble(string text, ref int pos, ref double value)
         {
         string tokenText = string.Empty;
         int length = 0;
         tokenText = ReadToken(text, pos, out length);
         pos = pos + length;
         if (IsFloatNumber(tokenText))
            {
            value = double.Parse(tokenText, CADConst.InvariantNumberFormat);
            return true;
            }   
         return false;
         }

      /// <summary>
      /// Only digits, '.', '-', 'e' and 'E' pass, so "+1" or "1,5" are rejected.
      /// </summary>
      private bool IsFloatNumber(string text)
         {
         if (text == null || text == string.Empty)
            return false;
         for (int i = 0; i < text.Length; i++)
            {
            if ((!char.IsNumber(text[i])) && (text[i] != '.') &&
               (text[i] != '-') && (text[i] != 'e') && (text[i] != 'E'))
               return false;
            } // for i
         return true;
         }

      private bool ReadInt(string text, ref int pos, ref int value)
         {
         string tokenText;
         int length = 0;
         tokenText = ReadToken(text, pos, out length);
         pos = pos + length;
         if (IsIntNumber(tokenText))
            {
            value = Convert.ToInt32(tokenText);
            return true;
            }
         return false;
         }

      /// <summary>
      /// Only digits pass, so negative integers are rejected.
      /// </summary>
      private bool IsIntNumber(string text)
         {
         if ((text == null) || (text == string.Empty))
            return false;
         for (int i = 0; i < text.Length; i++)
            {
            if (!(char.IsNumber(text[i]))) return false;
            } // for i
         return true;
         }

      /// <summary>
      /// Every decoded '#' is replaced by "#", FieldSeparator, CR, LF. This leaves a trailing field
      /// separator and one line break per record. Decoded NUL, CR and LF are dropped, so rows line
      /// up one-to-one with records. Convert.ToByte throws for characters above 255, and this runs
      /// outside Loaded's try.
      /// </summary>
      private void DecodeRawData()
         {
         char current;
         int index;
         StringBuilder decoded = new StringBuilder(dataLength);
         this.currentText = string.Empty + RowSeparator + FieldSeparator + '\x000D' + '\x000A';
         for (index = 0; index < dataLength; index++)
            {
            current = Convert.ToChar(Convert.ToByte(this.RawData[index]) ^ '_');
            switch (current)
               {
               case RowSeparator:
                  {
                  decoded.Append(this.currentText);
                  break;
                  }
               case (char)0x0:
               case '\x000A':
               case '\x000D':
                  {
                  continue;
                  }
               default:
                  {
                  decoded.Append(current);
                  break;
                  }
               }
            } // for
         this.decodedData = decoded;
         }

      /// <summary>
      /// Skips text tokens until a number is found for X. Y and Z come from the next two tokens and
      /// stay 0 if those are not numbers.
      /// </summary>
      private DPoint ReadPoint()
         {
         double x = 0, y = 0, z = 0;
         do
            {
            } while (!ReadDouble(currentText, ref position, ref x));
         ReadDouble(currentText, ref position, ref y);
         ReadDouble(currentText, ref position, ref z);
         return new DPoint(x, y, z);
         }

      private void AddLine(CADConverter aConverter)
         {
         CADLine line = new CADLine();
         aConverter.OnCreate(line);
         line.LineTypeScale = LineTypeScale;
         line.Color = PenLine.Color;
         line.LineType = PenLine.LineType;
         line.Layer = Layer;
         // When reversed, the start and end vertices swap: Point takes index 1 and Point1 index 0.
         line.Point = edgePoints[Convert.ToInt32(isReversed)];
         line.Point1 = edgePoints[Convert.ToInt32(!isReversed)];
         aConverter.Loads(line);
         EntityList.Add(line);
         }

      /// <summary>
      /// Builds an angle in degrees from the quadrant signs, with 57.29577951308232 being 180/π.
      /// For example, sin 1 and cos -1 gives case 2 and 135. A near-zero cosine gives 90, or 270
      /// when the sine is negative.
      /// </summary>
      private double GetAngle(double sinValue, double cosValue)
         {
         double absCos = Math.Abs(cosValue);
         double absSin = Math.Abs(sinValue);
         double angle;
         System.Drawing.Point signs = new System.Drawing.Point(Convert.ToInt32(cosValue < 0),
            Convert.ToInt32(sinValue < 0));
         if (absCos < 1e-06)
            return (90.0 + (180.0 * signs.Y));
         else
            {
            angle = 57.29577951308232 * Math.Atan(absSin / absCos);
            switch ((signs.X << 1) + signs.Y)
               {
               case 0:
                  break;
               case 3:
                  angle = 180.0 + angle;
                  break;
               case 2:
                  angle = 180.0 - angle;
                  break;
               case 1:
                  angle = 360.0 - angle;
                  break;
               } // switch
            }
         return angle;
         }

      /// <summary>
      /// Measures the point's angle in the ellipse frame. The offset is rotated by the major-axis
      /// direction and the minor part is divided by Ratio. A zero-length major axis returns 90.
      /// </summary>
      private double GetEllipseAngle(CADEllipse ellipse, DPoint point)
         {
         double dx, dy;
         double length = Math.Sqrt(ellipse.radiusPoint.X * ellipse.radiusPoint.X + ellipse.radiusPoint.Y * ellipse.radiusPoint.Y);
         double cos;
         double sin;

         if (Math.Abs(length) > 1e-10)
            {
            sin = ellipse.radiusPoint.Y / length;
            cos = ellipse.radiusPoint.X / length;
            }
         else
            {
            return 90.0;
            }
         dx = point.X - ellipse.Point.X;
         dy = point.Y - ellipse.Point.Y;

         // The common factor 1024 cancels in the sine/cosine ratio. It only makes GetAngle's 1e-06
         // near-zero test 1024 times stricter.
         return GetAngle(1024.0 * (dy * cos - dx * sin) / (length * ellipse.Ratio), 1024.0 * (dx * cos + dy * sin) / length);
         }

      /// <summary>
      /// Skips to field fieldIndexes[1] of the curve row. It then reads the center through matrix,
      /// and the normal and major axis through directionMatrix. The ratio is the next number.
      /// </summary>
      private void AddEllipse(int rowIndex, CADConverter aConverter)
         {
         CADEllipse ellipse;

         currentRow = rows[rowIndex];
         ellipse = new CADEllipse();
         aConverter.OnCreate(ellipse);
         arcStart = directionMatrix.PtXMat(edgePoints[0]);
         arcEnd = directionMatrix.PtXMat(edgePoints[1]);

         dataLength = currentRow.Length;
         int i = 0;
         position = FindNext(FieldSeparator, currentRow, 1);
         while ((position > 0) && (i < fieldIndexes[1] - 1))
            {
            i++;
            position = FindNext(FieldSeparator, currentRow, position + 1);
            }
         currentText = currentRow.Substring(position, dataLength - position);
         position = 0;

         ellipse.Point = matrix.PtXMat(ReadPoint());
         ellipse.Extrusion = directionMatrix.PtXMat(ReadPoint());
         ellipse.radiusPoint = directionMatrix.PtXMat(ReadPoint());
         do
            {
            } while (!ReadDouble(currentText, ref position, ref knotValue));
         ellipse.Ratio = knotValue;

         // For a non-default extrusion, the axis, center and both arc ends all pass through
         // DoPreExtrusion. This keeps them in one frame before the angles are taken.
         if (DPoint.Extruded(ellipse.Extrusion))
            {
            CADExtrusion.DoPreExtrusion(ref ellipse.radiusPoint, ellipse.Extrusion);
            CADExtrusion.DoPreExtrusion(ref ((CADPenLine)ellipse).StartPoint, ellipse.Extrusion);
            CADExtrusion.DoPreExtrusion(ref arcStart, ellipse.Extrusion);
            CADExtrusion.DoPreExtrusion(ref arcEnd, ellipse.Extrusion);
            }
         ellipse.StartAngle = GetEllipseAngle(ellipse, arcStart);
         ellipse.EndAngle = GetEllipseAngle(ellipse, arcEnd);

         ellipse.LineTypeScale = LineTypeScale;
         ellipse.Color = PenLine.Color;
         ellipse.LineType = PenLine.LineType;
         ellipse.Layer = Layer;
         ellipse.extrusionPending = false;
         aConverter.Loads(ellipse);

         SetReversedFlag(ellipse, isReversed);
         EntityList.Add(ellipse);
         }

      /// <summary>
      /// Skips empty tokens left by consecutive separators. It returns 0 with a parsed value, or 1
      /// with result 0 when the token is not a number.
      /// </summary>
      private int ReadControlValue(out double result)
         {
         do
            {
            separatorPos = FindNext(FieldSeparator, currentText, position) - 1;
            token = currentText.Substring(position, separatorPos - position);
            position = separatorPos + 1;
            } while ((token.Length == 0) && (position < currentText.Length));
         if (!double.TryParse(token, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, CADConst.InvariantNumberFormat, out result)) // controls don't exist!
            {
            result = 0;
            return 1;
            }
         return 0;
         }

      /// <summary>
      /// Reads the knot count after the first "open", "periodic" or "closed". It then reads
      /// knot/multiplicity pairs. A knot with multiplicity above 1 gets one extra copy, so
      /// multiplicity 3 stores it 4 times. dataLength counts knots without those extra copies.
      /// </summary>
      private void AddSpline(int rowIndex, CADConverter aConverter)
         {
         int multiplicity = 0, counter = 0;
         currentRow = rows[rowIndex];
         curveIndex = currentRow.IndexOf(BlendCurveTag);
         double value;
         CADSpline spline;
         bool readExtra;
         bool hasBlend = curveIndex != -1;

         // When the field after "bldcur" is "open" or "periodic", curveIndex becomes -2 and no
         // spline is built.
         if (hasBlend)
            {
            ReadToken(currentRow, curveIndex, out blendOffset);
            curveIndex += blendOffset;
            currentText = ReadToken(currentRow, curveIndex, out tokenLength);
            if ((currentText != OpenTag) && (currentText != PeriodicTag))
               {
               curveIndex += blendOffset;
               }
            else
               curveIndex = -2;
            }

         currentText = currentRow;
         position = currentText.IndexOf(OpenTag);

         if (position == -1)
            {
            position = currentText.IndexOf(PeriodicTag);
            }

         if (position == -1)
            {
            position = currentText.IndexOf(ClosedTag);
            }

         if ((position != -1) && (curveIndex != -2))
            {
            spline = new CADSpline();
            aConverter.OnCreate(spline);
            dataLength = 0;
            tokenLength = position;
            do
               {
               } while (!ReadInt(currentText, ref position, ref counter));
            // Saves the knot count plus 2 before counter is consumed by the knot loop.
            int p = counter + 2;
            // Ends only after counter knots are read. Non-numeric tokens are just stepped over,
            // and running out of fields throws into ProcessCurve's catch.
            while (true)
               {
               if (ReadDouble(currentText, ref position, ref knotValue))
                  {
                  ReadInt(currentText, ref position, ref multiplicity);
                  if (multiplicity > 1)
                     spline.AddKnot((float)knotValue);
                  while (multiplicity > 0)
                     {
                     spline.AddKnot((float)knotValue);
                     multiplicity--;
                     dataLength++;
                     }
                  counter--;
                  if (counter <= 0)
                     break;
                  }
               }
            // multiplicity and curveIndex are reused as 0/1 flags: "parcur" present and
            // "surfintcur" present. exactFlag is set for "exactcur" only when "periodic" is
            // absent.
            multiplicity = Convert.ToInt32(currentText.IndexOf(ParCurveTag) != -1);
            exactFlag = Convert.ToInt32((currentText.IndexOf(ExactCurveTag) != -1) && (currentText.IndexOf(PeriodicTag) == -1));
            curveIndex = Convert.ToInt32(currentText.IndexOf(SurfIntCurveTag) != -1);
            readExtra = (currentText.IndexOf(NurbsTag) > -1);
            // A spline needs at least 2 stored knots, or 3 when a blend curve was seen.
            if ((spline.Knots != null) && spline.Knots.Count >= 2 + Convert.ToInt32(hasBlend))
               {
               counter = p;
               if ((dataLength == counter) && (exactFlag != 0))
                  counter = counter - 1;
               if (curveIndex != 0)
                  counter = dataLength - 2;
               // && binds tighter than ||. A weight follows each control point for "nurbs", or for
               // exactcur/parcur data when ReadWeights is set.
               readExtra = readExtra || ((exactFlag != 0) || (multiplicity != 0)) && (ReadWeights);
               do
                  {
                  counter = 0;
                  controlPoint = new DPoint();
                  for (value = 0; counter < 3 && (ReadControlValue(out value) == 0); counter++, value = controlPoint[counter])
                     controlPoint[counter] = value;
                  // A point with fewer than 3 readable coordinates ends the control list. Points
                  // already read are kept.
                  if (counter < 3) break;
                  spline.Controls.Add(matrix.PtXMat(controlPoint));

                  if (readExtra)
                     ReadDouble(currentText, ref position, ref knotValue);
                  } while (position < currentText.Length);
               // Fewer than 2 control points discards the spline.
               if (spline.ControlCount < 2)
                  spline = null;
               }
            else
               spline = null;
            if (spline != null)
               {
               spline.LineTypeScale = LineTypeScale;
               spline.Color = PenLine.Color;
               spline.LineType = PenLine.LineType;
               spline.Layer = Layer;
               aConverter.Loads(spline);
               SetReversedFlag(spline, isReversed);
               EntityList.Add(spline);
               }
            } // if
         }

      /// <summary>
      /// Field 0 is the text before the first separator. For "a\x7Fbb\x7F", field 1 is "bb". " " is
      /// returned when the scan runs out first.
      /// </summary>
      private string GetField(string text, int fieldIndex)
         {
         int i, count, next;
         string field = " ";

         next = 0;
         count = -1;
         do
            {
            i = next + 1;
            next = FindNext(FieldSeparator, text, i);
            count++;
            if (count == fieldIndex)
               {
               field = text.Substring(i - 1, next - i);
               break;
               }
            } while (next != 0);
         return field;
         }

      /// <summary>
      /// Counts separators from index 1 and subtracts one for each "rotate", "reflect" or "shear"
      /// keyword. This lets ReadMatrix index transform values from the row end.
      /// </summary>
      private int GetFieldCount(string text)
         {
         int count = 0;
         int i;
         for (i = FindNext(FieldSeparator, text, 1); i > 0; i = FindNext(FieldSeparator, text, i + 1)) count++;
         count -= Convert.ToInt32(text.Contains("rotate"));
         count -= Convert.ToInt32(text.Contains("reflect"));
         count -= Convert.ToInt32(text.Contains("shear"));
         return count;
         }

      /// <summary>
      /// The first character is dropped before parsing, so "$-1" gives -1. Non-positive references
      /// end the walking loops. Non-numeric text throws into Loaded's catch.
      /// </summary>
      private int GetReference(int rowIndex, int fieldIndex)
         {
         string reference = GetField(rows[rowIndex], fieldIndex);
         reference = reference.Remove(0, 1); // delete '$'
         return Convert.ToInt32(reference);
         }

      private CADMatrix ReadMatrix(int rowIndex)
         {
         string row = rows[rowIndex];
         string field;
         // The twelve numbers are fields count-14 through count-3, filled row by row into four
         // rows of three. Unparseable fields become 0.
         int fieldIndex = GetFieldCount(row) - 14;
         CADMatrix result = new CADMatrix();
         for (int i = 0; i < 4; i++)
            {
            for (int j = 0; j < 3; j++)
               {
               field = GetField(row, fieldIndex);
               result[i, j] = ParseDouble(field, 0);
               if (i + j == 5) break;
               fieldIndex++;
               }
            }
         return result;
         }

      /// <summary>
      /// The coordinates come from the fieldIndexes[1..3] fields and are then mapped through the
      /// full matrix, offset included.
      /// </summary>
      private DPoint ReadPointRow(int rowIndex)
         {
         string row, field;
         DPoint result;
         result = new DPoint();
         int defaultValue = 0;
         row = rows[rowIndex];
         field = GetField(row, fieldIndexes[1]);
         result.X = ParseDouble(field, defaultValue);
         field = GetField(row, fieldIndexes[2]);
         result.Y = ParseDouble(field, defaultValue);
         field = GetField(row, fieldIndexes[3]);
         result.Z = ParseDouble(field, defaultValue);
         return matrix.PtXMat(result);
         }

      /// <summary>
      /// A plain vertex row points to its target through the number before '#'. A row containing
      /// AcisTVertexName uses the reference three fields from its end. Lookup recurses until it
      /// reaches a row whose name contains "point".
      /// </summary>
      private DPoint GetVertexPoint(int rowIndex)
         {
         DPoint result;
         int target, count;

         string row = rows[rowIndex]; // vertex row
         if (row.IndexOf(CADConst.AcisTVertexName) == -1)
            {
            target = GetRowNumber(rowIndex);
            }
         else
            {
            count = GetFieldCount(row);
            target = GetReference(rowIndex, count - 3);
            }

         if ((GetField(rows[target], fieldIndexes[0]).IndexOf(PointTag) != -1))
            {
            result = ReadPointRow(target);
            }
         else
            {
            result = GetVertexPoint(target);
            }

         return result;
         }

      /// <summary>
      /// An unparseable number gives row 0.
      /// </summary>
      private int GetRowNumber(int rowIndex)
         {
         string number;

         number = ExtractRowNumber(rows[rowIndex]);
         try
            {
            return Convert.ToInt32(number);
            }
         catch
            {
            return 0;
            }
         }

      /// <summary>
      /// Takes the run of digits, ',', '.' and '-' that ends two characters before '#'. For
      /// "x\x7F12\x7F#" it returns "12". It returns "0" with no '#' or when the run reaches the row
      /// start.
      /// </summary>
      private string ExtractRowNumber(string row)
         {
         System.Collections.ArrayList digits = new System.Collections.ArrayList(
            new char[] { '0','1','2','3','4','5','6','7','8','9',',','.','-'});
         int i = row.IndexOf(RowSeparator);
         int end;
         if (i > -1)
            end = i - 1;
         else
            end = 0;
         i = end - 1;
         for (; i > 0 && (digits.IndexOf(row[i]) != -1); i--) ;

         string result;
         if (i > 0)
            {
            i++;
            result = row.Substring(i, end - i);
            }
         else
            result = "0";
         return result;
         }

      /// <summary>
      /// Each builder's exceptions are swallowed, so a malformed curve drops only that edge's
      /// geometry.
      /// </summary>
      private void ProcessCurve(int rowIndex, CADConverter aConverter)
         {
         string[] curveNames = new string[3] {EllipseCurveTag, IntCurveTag, StraightCurveTag};
         string name = GetField(rows[rowIndex], fieldIndexes[0]);
         int kind = 0;
         if (name.IndexOf(curveNames[0]) != -1)
            kind = 0;
         else if (name.IndexOf(curveNames[1]) != -1)
            kind = 1;
         else if (name.IndexOf(curveNames[2]) != -1)
            kind = 2;
         switch (kind)
            {
         case 0:
            {
            #region "ellipse_case"
            try
               {
               AddEllipse(rowIndex, aConverter);
               }
            catch
               {
               }
            break;
            #endregion
            }
         case 1:
            {
            #region "spline_case"
            try
               {
               AddSpline(rowIndex, aConverter);
               }
            catch
               {
               }
            break;
            #endregion
            }
         case 2:
            {
            #region "straight_case"
            try
               {
               // A straight curve uses the two vertex points already read; nothing is read from
               // the curve row.
               AddLine(aConverter);
               }
            catch
               {
               }
            break;
            #endregion
            }
         default:
            return;
            }
         }

      private void ProcessEdge(int rowIndex, CADConverter aConverter)
         {
         int reference;
         // The extended layout moves the end vertex one field further and the curve two further.
         // Vertices and curve are at fields 2, 3 and 5 by default, or 4, 6 and 9 in the extended
         // layout.
         int shift = Convert.ToInt32(fieldIndexes[1] != 2);
         reference = GetReference(rowIndex, fieldIndexes[1]);
         edgePoints[0] = GetVertexPoint(reference);
         reference = GetReference(rowIndex, fieldIndexes[2] + shift);
         edgePoints[1] = GetVertexPoint(reference);
         reference = GetReference(rowIndex, fieldIndexes[4] + (shift << 1));
         if (reference > 0)
            ProcessCurve(reference, aConverter);
         }

      private int ProcessCoedge(int rowIndex, CADConverter aConverter)
         {
         int edge = GetReference(rowIndex, fieldIndexes[4]);
         // The reversed tag anywhere in the coedge row marks the edge as reversed for every entity
         // it produces.
         isReversed = rows[rowIndex].IndexOf(ReversedTag) != -1;
         ProcessEdge(edge, aConverter);
         return GetReference(rowIndex, fieldIndexes[1]);
         }

      /// <summary>
      /// Walks the coedge ring until it returns to the first coedge, then returns the next loop.
      /// </summary>
      private int ProcessLoop(int rowIndex, CADConverter aConverter)
         {
         int coedge;
         int first = GetReference(rowIndex, fieldIndexes[2]);
         coedge = first;
         do
            {
            coedge = ProcessCoedge(coedge, aConverter);
            } while (coedge != first);
         return GetReference(rowIndex, fieldIndexes[1]);
         }

      private int ProcessFace(int rowIndex, CADConverter aConverter)
         {
         string name;
         int child = GetReference(rowIndex, fieldIndexes[2]);
         if (child > 0)
            {
            name = GetField(rows[child], fieldIndexes[0]);
            // A child that is not a face starts a chain of loops. A face child is processed as a
            // single nested face.
            if (name.IndexOf(FaceTag) == -1)
               for (; child > 0; child = ProcessLoop(child, aConverter)) ;
            else
               ProcessFace(child, aConverter);
            }
         return GetReference(rowIndex, fieldIndexes[1]);
         }

      private int ProcessShell(int rowIndex, CADConverter aConverter)
         {
         // Faces are chained through their next-links until a non-positive reference.
         for (int face = GetReference(rowIndex, fieldIndexes[3]); face > 0; face = ProcessFace(face, aConverter)) ;
         return GetReference(rowIndex, fieldIndexes[1]);
         }

      private int ProcessLump(int rowIndex, CADConverter aConverter)
         {
         // Shells are chained the same way. The return value is the next lump.
         for (int shell = GetReference(rowIndex, fieldIndexes[2]); shell > 0; shell = ProcessShell(shell, aConverter)) ;
         return GetReference(rowIndex, fieldIndexes[1]);
         }

      private List<string> SplitRows(StringBuilder data)
         {
         // Rows keep their trailing CR. "$n" references index this list directly.
         char[] separators = new char[] { '\n' };
         List<string> result = new List<string>(data.ToString().Split(separators));
         return result;
         }

      /// <summary>
      /// Load and parser the entity.
      /// </summary>
      /// <param name="AConverter">
      /// A converter utilized.
      /// </param>
      public override void Loaded(CADConverter AConverter)
         {
         EntityList.Clear();
         converter = AConverter;
         BoundingBox = DRect.BadRect;
         if (layer == null)
            layer = PenLine.Layer;
         if (layer == null)
            layer = AConverter.LayerByName("0");
         dataLength = RawData.Length;
         if (dataLength <= 0)
            {
            base.Loaded(AConverter);
            return;
            }
         // Reset on every load, because a previous load may have switched to the extended layout.
         fieldIndexes[0] = 0;
         fieldIndexes[1] = 2;
         fieldIndexes[2] = 3;
         fieldIndexes[3] = 4;
         fieldIndexes[4] = 5;
         // Runs before the try, so its exceptions leave EntityList empty and propagate.
         DecodeRawData();
         try
            {
            try
               {
               int i = 0;
               rows = SplitRows(decodedData);

               // Without a "transform" row, matrix and directionMatrix keep their previous values.
               for (; i < rows.Count && (rows[i].IndexOf(TransformTag) == -1); i++) ;
               if (i < rows.Count)
                  {
                  // calculate matrix
                  matrix = ReadMatrix(i);
                  directionMatrix = (CADMatrix)matrix.Clone();
                  // directionMatrix has its offset set to DPoint.Empty and is used for directions,
                  // so they are not translated.
                  CADMatrix.MatOffset(directionMatrix, DPoint.Empty);
                  }

               #region "body"
               i = 0;
               for (; i < rows.Count && rows[i].IndexOf(LumpTag) == -1; i++) { };
               if ((i < rows.Count))
                  {
                  // A lump row with other than 6 fields means every link sits two fields later.
                  int extraFields = GetFieldCount(rows[i]) - 6;
                  if (extraFields != 0)
                     {
                     fieldIndexes[1] = 4;
                     fieldIndexes[2] = 5;
                     fieldIndexes[3] = 6;
                     fieldIndexes[4] = 7;
                     }

                  while (i > 0)
                     {
                     i = ProcessLump(i, AConverter);
                     } // while
                  }
               #endregion
               }
            catch
               {
               // Any failure discards every entity built so far, so partial geometry is never
               // kept.
               EntityList.Clear();
               }
            }
         finally
            {
            // Rows are cleared after every load; only RawData persists between loads.
            rows.Clear();
            }
         base.Loaded(AConverter);
         }

      public override void Iterate(CADConverter cadConverter, CADEntityProc proc1, CADEntityProc proc2)
         {
         // Iteration is skipped while the converter is busy, and invisible entities draw nothing.
         if (cadConverter.isBusy)
            return;
         if (visibility)
            base.Iterate(cadConverter, proc1, proc2);
         }
      }
   }
