using System;
using System.Collections;

namespace CADImport
{
    /// <summary>
    /// Provides work with compound types of lines
    /// </summary>
    [System.Serializable]
	public class SGLines : System.IDisposable
	{
		#region Construction
		/// <summary>
		/// Declares new SGLines.
		/// </summary>
		public SGLines()
		{
			elements			= new CADCollection<LTypeElementStruct>();
			simpleElements = new CADCollection<BSplines.PatternElement>();
			scale				= 1;
			patternLength				= 0;
            IsUniform       = false;
            maxSize       = 0;
            
		}

        /// <summary>
        /// Collection of all elements of the complex type.
        /// </summary>
        public CADCollection<LTypeElementStruct> Elements
        {
            get { return elements; }
            set { elements = value; }
        }

        /// <summary>
        /// Collection of all the element of the complex type converted to a standard format.
        /// </summary>
        internal CADCollection<BSplines.PatternElement> SimpleElements
        {
            get { return (this.simpleElements); }
            set { this.simpleElements = value; }
        }

        /// <summary>
        /// Shows whether complex type is uniform.
        /// </summary>
        public bool IsUniform
        {
        	get { return isUniform; }
            set { isUniform = value; }
        }

		/// <summary>
        /// Length of a complex type element (this field is used by Body class only).
		/// </summary>
        public double PatternLength
		{
			get { return patternLength; }
            set { patternLength = value; }
		}

		/// <summary>
        /// Scale of the compound type elements as a whole.
		/// </summary>
		public double Scale
		{
            get { return scale; }
            set { scale = value; }
		}

		/// <summary>
		/// The maximal size of the elements (without taking transformations into account)
		/// </summary>
		public double MaxSize
		{
			get { return maxSize;}
		}

		/// <summary>
		/// Shows whether it is necessary to draw a closed contour
		/// </summary>
		public bool IsDotted
		{
            get
            {
                bool bIsDotted = false;
                if (this.SimpleElements.Count > 1)
                    bIsDotted = (this.SimpleElements[0].DashValue == 0) && (this.SimpleElements[1].DashValue < 0);
                return (bIsDotted);
            }
		}
	    #endregion

        /// <summary>
        /// Adds a point lying on the vector at the given relative position.
        /// </summary>
        /// <param name="result">Destination collection</param>
        /// <param name="origin">Start of the vector</param>
        /// <param name="direction">The vector</param>
        /// <param name="position">Relative position on the vector</param>
        private void AddPoint(CADCollection<DPoint> result, DPoint origin, DPoint direction, double position)
        {
            DPoint point = new DPoint();
            point.X = origin.X + direction.X * position;
            point.Y = origin.Y + direction.Y * position;
            point.Z = origin.Z + direction.Z * position;
            result.Add(point);
        }

        /// <summary>
        /// Adds a point of a shape placed on the vector at the given relative position.
        /// </summary>
        /// <param name="result">Destination collection</param>
        /// <param name="origin">Start of the vector</param>
        /// <param name="direction">The vector</param>
        /// <param name="shapePoint">Point of the shape</param>
        /// <param name="position">Relative position on the vector</param>
        /// <param name="factor">Scale of the shape</param>
        /// <param name="sin">Sine of the rotation angle</param>
        /// <param name="cos">Cosine of the rotation angle</param>
        private void AddTransformedPoint(CADCollection<DPoint> result, DPoint origin, DPoint direction, DPoint shapePoint, double position, double factor, double sin, double cos)
        {
            DPoint point = new DPoint();
            point.X = origin.X + direction.X * position + (cos * shapePoint.X - sin * shapePoint.Y) * factor;
            point.Y = origin.Y + direction.Y * position + (sin * shapePoint.X + cos * shapePoint.Y) * factor;
            point.Z = origin.Z + direction.Z * position + shapePoint.Z * factor;
            result.Add(point);
        }

        /// <summary>
        /// Shows whether the line should be drawn as a continuous one.
        /// </summary>
        /// <param name="length">Length of the line</param>
        /// <param name="cycleCount">Number of pattern repetitions</param>
        /// <returns>True if the pattern is not applied.</returns>
        private bool UseSolidLine(double length, int cycleCount)
        {
            int shapePointCount = 0;
            for (int i = 0; i < simpleElements.Count; i++)
            {
                foreach (CADCollection<DPoint> shape in simpleElements[i].Shapes)
                {
                    foreach (DPoint point in shape)
                        shapePointCount++;
                }
            }
            // Caps the output size: for example 500 shape points repeated 100 times gives 50000
            // and falls back to a plain line.
            bool tooManyPoints = shapePointCount * cycleCount > 40000;
            // Any zero length, count or pattern, more than 8000 repetitions, or an empty converted
            // pattern means the pattern is skipped and the line is drawn solid.
            return length == 0 || cycleCount == 0 || patternLength == 0 || cycleCount > 8000 || simpleElements.Count == 0 || tooManyPoints;
        }

        /// <summary>
        /// Calculates the angle of the vector in the XY plane.
        /// </summary>
        /// <param name="vector">The vector</param>
        /// <returns>Angle in radians in range [0, 2*PI)</returns>
        private double VectorAngle(DPoint vector)
        {
            // Each sign flag is 0 or 1, so together they pick the quadrant in the switch below.
            int negativeX = Convert.ToInt32(vector.X < 0);
            int negativeY = Convert.ToInt32(vector.Y < 0);
            double absX = Math.Abs(vector.X);
            double angle = 0;
            // A vector with almost no X part points straight up (PI/2) or straight down (3*PI/2).
            if (absX < 1e-6)
                angle = Math.PI * (0.5 + negativeY);
            else
            {
                // The base angle is always in [0, PI/2]; the switch mirrors it into the quadrant
                // given by the signs.
                angle = Math.Atan(Math.Abs(vector.Y) / absX);
                // The key is 2 for negative X plus 1 for negative Y; key 0 (first quadrant) keeps
                // the base angle.
                switch ((negativeX << 1) + negativeY)
                {
                    case 1:
                        angle = 2 * Math.PI - angle;
                        break;
                    case 2:
                        angle = Math.PI - angle;
                        break;
                    case 3:
                        angle += Math.PI;
                        break;
                }
            }
            return angle;
        }

        /// <summary>
        /// Adds the segments of the text or shape element placed on the vector.
        /// </summary>
        /// <param name="result">Destination collection</param>
        /// <param name="shapes">Polylines of the element</param>
        /// <param name="origin">Start of the vector</param>
        /// <param name="direction">The vector</param>
        /// <param name="position">Relative position on the vector</param>
        /// <param name="fixedRotation">True if the element is not rotated along the vector</param>
        private void AddShapes(CADCollection<DPoint> result, CADCollection<CADCollection<DPoint>> shapes, DPoint origin, DPoint direction, double position, bool fixedRotation)
        {
            double sin = 0;
            double cos = 1;
            // Elements with fixed rotation keep sin 0 and cos 1, so their shapes are not turned
            // with the line.
            if (!fixedRotation)
            {
                double angle = VectorAngle(direction);
                sin = Math.Sin(angle);
                cos = Math.Cos(angle);
            }
            for (int i = 0; i < shapes.Count; i++)
            {
                CADCollection<DPoint> shape = shapes[i];
                if (shape != null)
                {
                    // Each polyline is written as separate two-point segments, so a shape of n
                    // points adds 2*(n-1) points and a single-point shape adds none.
                    for (int j = 0; j <= shape.Count - 2; j++)
                    {
                        this.AddTransformedPoint(result, origin, direction, shape[j], position, Scale, sin, cos);
                        this.AddTransformedPoint(result, origin, direction, shape[j + 1], position, Scale, sin, cos);
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the gap before the first element of the pattern.
        /// </summary>
        /// <param name="length">Length of the line</param>
        /// <param name="cycleCount">Number of pattern repetitions</param>
        private double StartGap(double length, double cycleCount)
        {
            if (this.SimpleElements.Count == 0)
                return 0;
            BSplines.PatternElement first = this.SimpleElements[0];
            // Only a pure first element contributes its absolute dash as the leading gap; text and
            // shape elements contribute 0.
            double gap = Math.Abs(first.DashValue) * Convert.ToInt32(first.TypeCode == 0);
            if (!IsUniform)
            {
                // The length left over after whole repetitions is split between both ends, e.g.
                // length 10, pattern 3, 3 cycles: rest 1, so half of (gap + 1) is added at the
                // start.
                double rest = length - PatternLength * cycleCount;
                gap = 0.5 * (gap + rest);
            }
            return gap;
        }

        /// <summary>
        /// Returns the largest integer not greater than the value.
        /// </summary>
        internal static int FloorToInt(double value)
        {
            // Rounding first and stepping down when the result overshoots gives the floor, e.g.
            // 2.6 rounds to 3 and becomes 2, and -1.5 rounds to -2 and stays -2.
            int result = (int)Math.Round(value);
            if (result > value)
                result--;
            return result;
        }

        /// <summary>
        /// Adds a hatch point lying on the line at the given distance.
        /// </summary>
        private void AddHatchPoint(DPoint origin, double distance, double length, double dx, double dy, ArrayList points, ref int index)
        {
            DPoint point = new DPoint();
            // The distance is measured along the line in units of the line's own length, so length
            // must not be zero here.
            point.X = origin.X + dx * distance / length;
            point.Y = origin.Y + dy * distance / length;
            point.Z = 0;
            points.Add(point);
            this.NextIndex(ref index);
        }

        /// <summary>
        /// Moves the index to the next element cyclically.
        /// </summary>
        private void NextIndex(ref int index)
        {
            index = index + 1;
            // Wraps against Elements.Count, not against the hatch pattern length.
            if (index > Elements.Count - 1)
                index = 0;
        }

        /// <summary>
        /// Splits a hatch line into dashes aligned with the base point.
        /// </summary>
        /// <param name="pattern">Dash values</param>
        /// <param name="startPoint">The starting point of the line</param>
        /// <param name="endPoint">The end point of the line</param>
        /// <param name="basePoint">Base point of the hatch</param>
        /// <param name="result">Destination collection</param>
        private void HatchSegment(double[] pattern, DPoint startPoint, DPoint endPoint, DPoint basePoint, ArrayList result)
        {
            int patternIndex = 0;
            int hatchIndex = 0;
            // Clearing the lowest bit drops an unpaired last dash value, e.g. 5 values give count
            // 4.
            int count = pattern.Length >> 1 << 1;
            float startDistance, endDistance, angle;
            double dx, dy, length;
            DPoint temp;
            float accumulated;
            int periods;
            DPoint first = startPoint;
            // The hatch pattern overwrites the stored pattern length of this object.
            patternLength = 0;
            for (patternIndex = 0; patternIndex < count; patternIndex++)
                patternLength += Math.Abs(pattern[patternIndex]);
            dx = endPoint.X - first.X;
            dy = endPoint.Y - first.Y;
            length = Math.Sqrt(CADMath.Sqr(dx) + CADMath.Sqr(dy));
            // Very short lines or lines longer than 8000 repetitions are emitted as one solid
            // segment without dashing.
            if (Math.Abs(length) < 0.0001f || length / patternLength > 8000)
            {
                if (length == 0)
                    endPoint = first;
                result.Add(first);
                result.Add(endPoint);
                return;
            }
            // A vertical line has no finite slope, so its angle is set to PI/2 directly.
            if (first.X != endPoint.X)
                angle = (float)Math.Atan((endPoint.Y - first.Y) / (endPoint.X - first.X));
            else
                angle = (float)(Math.PI / 2);
            // Unless the base point and both ends share one Y, the base point is moved along the
            // line by a whole number of pattern lengths so the pattern stays aligned with it.
            if (!(Math.Abs(basePoint.Y - first.Y) < 1e-6) || !(Math.Abs(basePoint.Y - endPoint.Y) < 1e-6))
            {
                if (first.Y < endPoint.Y)
                    startDistance = (float)Math.Sqrt(CADMath.Sqr(first.X - basePoint.X) + CADMath.Sqr(first.Y - basePoint.Y));
                else
                    startDistance = (float)Math.Sqrt(CADMath.Sqr(endPoint.X - basePoint.X) + CADMath.Sqr(endPoint.Y - basePoint.Y));
                if (basePoint.Y > first.Y || basePoint.Y > endPoint.Y)
                {
                    // One extra period is taken when the base point lies above the line so the
                    // shifted base point ends up before the start of the line.
                    periods = FloorToInt(startDistance / patternLength) + 1;
                    if (Math.Abs(angle - Math.PI / 2) > 1e-6)
                    {
                        if (Math.Tan(angle) >= 0)
                        {
                            basePoint.X = (float)(basePoint.X - patternLength * periods * Math.Cos(angle));
                            basePoint.Y = (float)(basePoint.Y - patternLength * periods * Math.Sin(angle));
                        }
                        else
                        {
                            basePoint.X = (float)(basePoint.X + patternLength * periods * Math.Cos(angle));
                            basePoint.Y = (float)(basePoint.Y + patternLength * periods * Math.Sin(angle));
                        }
                    }
                    else
                        basePoint.Y = basePoint.Y - patternLength * periods;
                }
                else
                {
                    periods = FloorToInt(startDistance / patternLength);
                    if (Math.Abs(angle - Math.PI / 2) > 1e-6)
                    {
                        if (Math.Tan(angle) >= 0)
                        {
                            basePoint.X = (float)(basePoint.X + patternLength * periods * Math.Cos(angle));
                            basePoint.Y = (float)(basePoint.Y + patternLength * periods * Math.Sin(angle));
                        }
                        else
                        {
                            basePoint.X = (float)(basePoint.X - patternLength * periods * Math.Cos(angle));
                            basePoint.Y = (float)(basePoint.Y - patternLength * periods * Math.Sin(angle));
                        }
                    }
                    else
                        basePoint.Y = basePoint.Y + patternLength * periods;
                }
            }
            else
            {
                // For a horizontal line sharing the base Y, the shift is done along X only.
                if (first.X < endPoint.X)
                    startDistance = (float)Math.Sqrt(CADMath.Sqr(first.X - basePoint.X) + CADMath.Sqr(first.Y - basePoint.Y));
                else
                    startDistance = (float)Math.Sqrt(CADMath.Sqr(endPoint.X - basePoint.X) + CADMath.Sqr(endPoint.Y - basePoint.Y));
                if (basePoint.X > first.X || basePoint.X > endPoint.X)
                {
                    periods = FloorToInt(startDistance / patternLength) + 1;
                    basePoint.X = basePoint.X - patternLength * periods;
                }
                else
                {
                    periods = FloorToInt(startDistance / patternLength);
                    basePoint.X = basePoint.X + patternLength * periods;
                }
            }
            startDistance = (float)Math.Sqrt(CADMath.Sqr(first.X - basePoint.X) + CADMath.Sqr(first.Y - basePoint.Y));
            endDistance = (float)Math.Sqrt(CADMath.Sqr(endPoint.X - basePoint.X) + CADMath.Sqr(endPoint.Y - basePoint.Y));
            // Dashing always runs from the end nearer to the shifted base point, so the ends are
            // swapped when needed.
            if (startDistance > endDistance)
            {
                startDistance = endDistance;
                temp = first;
                first = endPoint;
                endPoint = temp;
                dx = (float)(endPoint.X - first.X);
                dy = (float)(endPoint.Y - first.Y);
            }
            double distance = 0;
            // When the start lies exactly one pattern length from the base point the pattern
            // begins at its first element; otherwise the element covering the start offset is
            // searched first.
            if (patternLength != startDistance)
            {
                patternIndex = -1;
                accumulated = 0;
                do
                {
                    patternIndex++;
                    if (patternIndex > count - 1)
                        return;
                    accumulated += (float)Math.Abs(pattern[patternIndex]);
                } while (accumulated < startDistance);
                // Non-negative values are drawn dashes and negative values are gaps, so the start
                // point is only added inside a dash.
                if (pattern[patternIndex] >= 0)
                    this.AddHatchPoint(first, distance, length, dx, dy, result, ref hatchIndex);
                distance = accumulated - startDistance;
                if (distance >= length)
                {
                    distance = length;
                    if (pattern[patternIndex] >= 0)
                        this.AddHatchPoint(first, distance, length, dx, dy, result, ref hatchIndex);
                    return;
                }
                // A point is added only where the sign changes between this value and the next
                // one, cyclically, so consecutive dashes of one sign merge into one segment.
                if (patternIndex == count - 1 || !(pattern[patternIndex] * pattern[patternIndex + 1] > 0))
                {
                    if (patternIndex != count - 1 || !(pattern[patternIndex] * pattern[0] > 0))
                        this.AddHatchPoint(first, distance, length, dx, dy, result, ref hatchIndex);
                }
                for (patternIndex++; patternIndex <= count - 1; patternIndex++)
                {
                    distance += Math.Abs(pattern[patternIndex]);
                    if (distance >= length)
                    {
                        distance = length;
                        if (pattern[patternIndex] >= 0)
                            this.AddHatchPoint(first, distance, length, dx, dy, result, ref hatchIndex);
                        return;
                    }
                    if (patternIndex == count - 1 || !(pattern[patternIndex] * pattern[patternIndex + 1] > 0))
                    {
                        if (patternIndex != count - 1 || !(pattern[patternIndex] * pattern[0] > 0))
                            this.AddHatchPoint(first, distance, length, dx, dy, result, ref hatchIndex);
                    }
                }
            }
            else if (pattern[0] >= 0)
                this.AddHatchPoint(first, distance, length, dx, dy, result, ref hatchIndex);
            // The main loop restarts from the first pattern value after the partial first
            // repetition.
            hatchIndex = 0;
            while (true)
            {
                distance += Math.Abs(pattern[hatchIndex]);
                // Near-equal distances within 1e-6 count as reaching the end, so a last tiny piece
                // is not produced.
                if (Math.Abs(distance - length) < 1e-6 || distance > length)
                {
                    distance = length;
                    if (pattern[hatchIndex] >= 0)
                        this.AddHatchPoint(first, distance, length, dx, dy, result, ref hatchIndex);
                    return;
                }
                if (hatchIndex == count - 1 || !(pattern[hatchIndex] * pattern[hatchIndex + 1] > 0))
                {
                    if (hatchIndex != count - 1 || !(pattern[hatchIndex] * pattern[0] > 0))
                    {
                        this.AddHatchPoint(first, distance, length, dx, dy, result, ref hatchIndex);
                        // AddHatchPoint already advanced the index, so skipping NextIndex here
                        // keeps the position from moving twice.
                        continue;
                    }
                }
                this.NextIndex(ref hatchIndex);
            }
        }

        /// <summary>
        /// Builds the outline of the text using the glyph cache.
        /// </summary>
        /// <param name="text">Text entity</param>
        /// <param name="shapes">Destination collection of polylines</param>
        /// <param name="type">Type of the resulting element</param>
        private void BuildGlyphOutline(CADText text, CADCollection<CADCollection<DPoint>> shapes, ref byte type)
        {
            GlyphRendering.TextGlyph glyph = GlyphRendering.TextDefaults.SharedCache[text.FontName, text.TextStyle];
            CADMatrix matrix = text.SHXMatrix;
            if (glyph != null)
                glyph.amb(text.UnicodeText, matrix, shapes);
            // The result is marked as glyph outline even when no glyph is found in the cache and
            // no polylines were added.
            type = 2;
        }

        /// <summary>
        /// Converts the text or shape into polylines.
        /// </summary>
        /// <param name="converter">The converter</param>
        /// <param name="text">Text entity</param>
        /// <param name="shapes">Destination collection of polylines</param>
        /// <param name="matrix">Transformation matrix</param>
        /// <returns>Type of the resulting element (0 if nothing was converted)</returns>
        private byte ConvertText(CADConverter converter, CADText text, CADCollection<CADCollection<DPoint>> shapes, CADMatrix matrix)
        {
            byte type = 0;
            if (text.IsSHXFont)
            {
                text.BuildOutline(converter.SHXFonts, shapes, matrix, null);
                // An SHX text that produced no polylines falls back to the glyph cache.
                if (shapes.Count > 0)
                    type = 1;
                else
                    this.BuildGlyphOutline(text, shapes, ref type);
            }
            else
                this.BuildGlyphOutline(text, shapes, ref type);
            return type;
        }

        /// <summary>
        /// Indicator of dashed line.
        /// </summary>
        /// <returns>
        /// True if the line contains only one element. In that case the drawing of the line is similar to that of the usual continuous one.
        /// </returns>
        public bool IsSolid()
        {
            // Zero or one element means there is nothing to alternate, so the line is drawn
            // continuous.
            return elements.Count <= 1;
        }

        /// <summary>
        /// Hatching of the line with a complex type with shapes.
        /// </summary>
        /// <param name="aList">List of elements used for drawing</param>
        /// <param name="Pt1">The starting point of drawing</param>
        /// <param name="Pt2">The end point of drawing</param>
        /// <param name="BasePt">Base point of the hatched objects</param>
        /// <param name="index">Initial index</param>
        /// <param name="DottedSingPts">Collection of end points defining the segments to drawn in a dashed line.</param>
        /// <exception cref="System.Exception">Elements.Count &lt;= 1</exception>
        /// <exception cref="System.Exception">DottedSingPts.Count &gt; 0</exception>
        public void HatchLine(double[] aList, DPoint Pt1, DPoint Pt2, DPoint BasePt, ArrayList DottedSingPts, ref int index)
        {
            if (this.IsSolid())
                throw (new System.Exception("sgLines.Line: ticks.Count <= 1"));

            index = 0;
            // The output list must be empty on entry.
            if (DottedSingPts.Count > 0)
                throw (new System.Exception("sgLines.Line: DottedSingPts.Count > 0"));
            HatchSegment(aList, Pt1, Pt2, BasePt, DottedSingPts);
        }


		/// <summary>
        /// Adds a new element to the compound type description.
		/// </summary>
		/// <param name="element">Element</param>
        public void Add(LTypeElementStruct element)
		{
			elements.Add(element);
		}

		/// <summary>
        /// Simple element (point) is added to the complex type description.
		/// </summary>
		/// <param name="value">The offset value</param>
        public void AddTick(double value)
		{
			// Each tick is a pure element with element scale 1.
			LTypeElementStruct c = new LTypeElementStruct(1d);
			c.Dash = value;
            Add(c);
		}

		/// <summary>
        /// Assignment operation.
		/// </summary>
		/// <param name="lines">Source object.</param>
        public void Assign(SGLines lines)
		{
            this.IsUniform = lines.IsUniform;
            this.PatternLength = lines.PatternLength;
            this.Scale = lines.Scale;
			maxSize = lines.maxSize;
            Elements.Clear();
			// Elements are cloned so later edits to either object do not share the collection
			// instance; converted elements are not copied and need Loaded again.
			this.Elements = lines.Elements.Clone() as CADCollection<LTypeElementStruct>;
		}

        /// <summary>
        /// Initializes the elements from an array of dash values.
        /// </summary>
        /// <param name="part">Dash values</param>
        public void Initialize(double[] part)
        {
            maxSize = 0;
            Elements.Clear();
            for (int i = 0; i < part.Length; i++)
            {
                LTypeElementStruct e = new LTypeElementStruct(1d);
                e.Dash = part[i];
                Elements.Add(e);
            }
        }
        
		/// <summary>
        /// Splitting of the curve into individual segments with usage of linetypes
		/// </summary>
		/// <param name="points">Curve points</param>
        /// <param name="dottedSingPts">Collection of end points defining the segments to drawn in a dashed line.</param>
        /// <param name="closed">Indicator of the closed field</param>
        public void Curve(CADCollection<DPoint> points, CADCollection<DPoint> dottedSingPts, bool closed)
        {
            // Closing appends the first point again, which changes the caller's collection.
            if (closed && (points.Count > 1))
                points.Add(points[0]);
            bool bigPattern = false;
            double totalLength = 0;
            int j = 0;
            double newScale = 0;
            double tempLength = 0;
            // Lengths are stored from the end backwards, so the segment starting at points[k] is
            // at index Count-2-k after no removals.
            double[] vectorLengths = new double[points.Count - 1];
            #region calculate total length and vector lengths
            try
            {
                {
                    DPoint firstPoint = points[points.Count - 1];
                    DPoint secondPoint = new DPoint();
                    for (int i = points.Count - 2; i >= 0; i--)
                    {
                        // total
                        secondPoint = points[i];
                        tempLength = Math.Sqrt(
                            (secondPoint.X - firstPoint.X) * (secondPoint.X - firstPoint.X) +
                            (secondPoint.Y - firstPoint.Y) * (secondPoint.Y - firstPoint.Y) +
                            (secondPoint.Z - firstPoint.Z) * (secondPoint.Z - firstPoint.Z)
                            );
                        // Zero-length segments are removed from the point list so every stored
                        // length matches a remaining segment.
                        if (tempLength == 0)
                            points.RemoveAt(i);
                        else
                        {
                            vectorLengths[j] = tempLength;
                            totalLength += tempLength;
                            j++;
                            firstPoint = points[i];
                            // Any single segment longer than 8000 pattern lengths forces the solid
                            // fallback.
                            bigPattern = bigPattern || (tempLength > 8000 * this.Scale * this.PatternLength);
                        }
                    }
                }
                #endregion
                // All points coincided, so a single degenerate segment at that point is emitted.
                if (points.Count < 2)
                {
                    dottedSingPts.Add(points[0]);
                    dottedSingPts.Add(points[0]);
                    return;
                }
                //calculate entire segment and gaps
                int cycleCount = 0;
                double gap = 0;

                #region calculate
                if (this.PatternLength > 0)
                {
                    // Whole repetitions of the scaled pattern along the curve, e.g. length 25,
                    // scale 2, pattern 4 gives 3.
                    cycleCount = (int)Math.Floor(totalLength / (this.Scale * this.PatternLength));
                    if (closed && cycleCount != 0)
                    {
                        // For closed curves the scale is stretched so a whole number of
                        // repetitions fits exactly and the pattern closes without a seam, e.g.
                        // length 25 with 3 cycles of 4 gives scale 25/12.
                        newScale = totalLength / (cycleCount * this.PatternLength);
                        totalLength = cycleCount * this.PatternLength;
                    }
                    else
                    {
                        newScale = Scale;
                        // From here on lengths are in pattern units, divided by the scale.
                        totalLength /= newScale;
                    }
                    gap = StartGap(totalLength, cycleCount);
                }
                else
                {
                    newScale = Scale;
                    gap = 0;
                    cycleCount = 0;
                    totalLength = 0;
                }
                #endregion
                // Also falls back to straight segments for huge patterns or repetition counts.
                if (UseSolidLine(totalLength, cycleCount) || bigPattern || (cycleCount > 8192000))
                {
                    // hatch line from one point to another
                    if (IsDotted && (cycleCount == 0) && (points.Count > 0))
                    {
                        dottedSingPts.Add(points[0]);
                        dottedSingPts.Add(points[0]);
                        dottedSingPts.Add(points[points.Count - 1]);
                        dottedSingPts.Add(points[points.Count - 1]);
                    }
                    else
                        for (int ind = 0; ind < (points.Count - 1); ind++)
                        {
                            dottedSingPts.Add(points[ind]);
                            dottedSingPts.Add(points[ind + 1]);
                        }
                    return;
                }
                #region main drawing
                {
                    int elementIndex = 0;
                    // hatch only first element - line or point
                    bool firstTime = true;
                    
                    DPoint firstPoint = points[0];
                    DPoint secondPoint = points[1];
                    
                    // vector parameteres
                    double lengthOfVector = vectorLengths[points.Count - 2] / newScale;
                    DPoint vector = new DPoint(secondPoint.X - firstPoint.X, secondPoint.Y - firstPoint.Y, secondPoint.Z - firstPoint.Z);
                    
                    // element parameters
                    double current = 0; //current size in elements
                    double totalCurrent = 0; // current total size (gaps are counted)
                    int cycle = 0; // current cycle
                    int pointIndex = 0; // current index of points

                    while (true)
                    {
                        BSplines.PatternElement simpleElement = this.SimpleElements[elementIndex];
                        switch (simpleElement.TypeCode)
                        {
                            case 0: // pure element
                                if (simpleElement.DashValue == 0) // point
                                {
                                    // On the last cycle a point is snapped to the end of the
                                    // curve.
                                    if (cycle == cycleCount)
                                    {
                                        firstPoint = points[points.Count - 1];
                                        current = 0;
                                        totalCurrent = totalLength;
                                    }

                                    AddPoint(dottedSingPts, firstPoint, vector, current / lengthOfVector);
                                    AddPoint(dottedSingPts, firstPoint, vector, current / lengthOfVector);
                                    break;
                                }

                                double tCurrent = 0;
                                // gap
                                if (simpleElement.DashValue > 0)
                                {
                                    // The first dash starts at the curve start and is lengthened
                                    // by the leading gap instead of its own length being used
                                    // twice.
                                    tCurrent = simpleElement.DashValue * Convert.ToInt32(!firstTime);
                                    AddPoint(dottedSingPts, firstPoint, vector, current / lengthOfVector);
                                }
                                else	// stile
                                    tCurrent = Math.Abs(simpleElement.DashValue);

                                current += tCurrent + gap * Convert.ToInt32(firstTime);
                                // A dash or gap running past the current segment continues on the
                                // next segments; on the last cycle it runs to the end of the
                                // curve.
                                while (current >= lengthOfVector || cycle == cycleCount)
                                {
                                    if (simpleElement.DashValue > 0)
                                        AddPoint(dottedSingPts, firstPoint, vector, 1);

                                    totalCurrent += lengthOfVector;
                                    // Stops once the whole curve length is used or the last
                                    // segment is reached.
                                    if (totalCurrent >= totalLength || pointIndex >= points.Count - 2)
                                        return;
                                    // A dash crossing a vertex is closed at the vertex and
                                    // reopened there on the next segment.
                                    if (simpleElement.DashValue > 0)
                                        AddPoint(dottedSingPts, firstPoint, vector, 1);

                                    current -= lengthOfVector;
                                    pointIndex++;

                                    firstPoint = points[pointIndex];
                                    secondPoint = points[pointIndex + 1];
                                    // Picks the stored length of the next segment from the
                                    // backwards-filled array.
                                    lengthOfVector = vectorLengths[points.Count - 2 - pointIndex] / newScale;
                                    vector = new DPoint(
                                        secondPoint.X - firstPoint.X,
                                        secondPoint.Y - firstPoint.Y,
                                        secondPoint.Z - firstPoint.Z
                                        );
                                }
                                if (simpleElement.DashValue > 0)
                                {
                                    if (lengthOfVector != 0)
                                        AddPoint(dottedSingPts, firstPoint, vector, current / lengthOfVector);
                                }
                                firstTime = false;
                                break;
                            case 1: // text
                            case 5: // text with bits turned on
                                // Bit 4 of the type code marks fixed rotation.
                                AddShapes(dottedSingPts, simpleElement.Shapes, firstPoint, vector, current / lengthOfVector, (simpleElement.TypeCode & 4) != 0);
                                break;
                            case 2: // shape
                            case 6: // shape with bits turned on
                                AddShapes(dottedSingPts, simpleElement.Shapes, firstPoint, vector, current / lengthOfVector, (simpleElement.TypeCode & 4) != 0);
                                break;
                        }
                        elementIndex++;
                        if (elementIndex > this.SimpleElements.Count - 1)
                        {
                            elementIndex = 0;
                            cycle++;
                        }
                    }
                }
                #endregion
            }
            catch (Exception)
            {
                //Errors are simply ignored...
            }
        }

        /// <summary>
        /// Drawing of a line with a complex type.
        /// </summary>
        /// <param name="p1">The starting point of the line</param>
        /// <param name="p2">The end point of the line</param>
        /// <param name="dottedSignPts">Collection of end points defining segments to be drawn in a dashed line.</param>
        public void Line(DPoint p1, DPoint p2, CADCollection<DPoint> dottedSignPts)
        {
            DashLine(p1, p2, dottedSignPts, DPoint.Empty);
        }

        /// <summary>
        /// Finding of signficant axis in the point.
        /// </summary>
        /// <param name="p1">The starting point of the line</param>
        /// <param name="p2">The end point of the line</param>
        /// <param name="nullAxis">The axis that should be set to 0</param>
        /// <returns>new vector</returns>
        internal DPoint ConstrainVector(DPoint p1, DPoint p2, DPoint nullAxis)
        {
            DPoint vector = new DPoint(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            double x = Math.Abs(nullAxis.X);
            double y = Math.Abs(nullAxis.Y);
            double z = Math.Abs(nullAxis.Z);
            // Only a non-zero axis is used; a single component at least 1e-9 with the other two
            // near zero zeroes that component of the vector.
            bool xyz = (x + y + z) > 3.0000000000000004E-9;
            if (xyz)
            {
                if ((y + z) < 1e-9)
                    vector.X = 0;
                else if ((x + z) < 1e-9)
                    vector.Y = 0;
                else if ((x + y) < 1e-9)
                    vector.Z = 0;
            }
            return vector;
        }

        /// <summary>
        /// Drawing of the line with a complex type.
        /// </summary>
        /// <param name="p1">The starting point of the line</param>
        /// <param name="p2">The end point of the line</param>
        /// <param name="dottedSignPts">Collection of end points defining the segments to drawn in a dashed line.</param>
        /// <param name="nullAxis">The axis that should be set to 0</param>
        internal void DashLine(DPoint p1, DPoint p2, CADCollection<DPoint> dottedSignPts, DPoint nullAxis)
        {
            DPoint vector = ConstrainVector(p1, p2, nullAxis);
           
            double lengthOfVector = 0;
            int cycleCount = 0;
            if (PatternLength > 0)
            {
                // The length is in pattern units, so it is divided by the scale.
                lengthOfVector = Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z) / Scale;
                cycleCount = (int)Math.Floor(lengthOfVector / PatternLength);
            }
            else
            {
                cycleCount = 0;
                lengthOfVector = 0;
            }

            if (UseSolidLine(lengthOfVector, cycleCount))
            {
                // The solid fallback adds the two ends; a dotted pattern too long for the line
                // adds an extra end-to-end segment between them.
                AddPoint(dottedSignPts, p1, vector, 0);
                if (IsDotted && (cycleCount == 0))
                {
                    AddPoint(dottedSignPts, p1, vector, 0);
                    AddPoint(dottedSignPts, p1, vector, 1);
                }
                AddPoint(dottedSignPts, p1, vector, 1);
                return;
            }

            double current = 0;
            int i = 0;
            int cycle = 0;
            double gap = StartGap(lengthOfVector, cycleCount);
            while (true)
            {
                BSplines.PatternElement element = this.SimpleElements[i];
                switch (element.TypeCode)
                {
                    case 0: // pure element
                        if (element.DashValue > 0) // gap
                        {
                            AddPoint(dottedSignPts, p1, vector, current / lengthOfVector);
                            // The first gap from the start uses the leading gap instead of its own
                            // value; on the last cycle the dash runs to the end of the line.
                            if (cycle < cycleCount)
                                current += element.DashValue * Convert.ToInt32(current != 0) + gap * Convert.ToInt32(current == 0);
                            else
                                current = lengthOfVector;
                            AddPoint(dottedSignPts, p1, vector, current / lengthOfVector);
                        }
                        else if (element.DashValue == 0) // point
                        {
                            if (cycle == cycleCount)
                                current = lengthOfVector;
                            AddPoint(dottedSignPts, p1, vector, current / lengthOfVector);
                            AddPoint(dottedSignPts, p1, vector, current / lengthOfVector);
                        }
                        else // stroke
                            current += Math.Abs(element.DashValue) + gap * Convert.ToInt32(current == 0);
                        break;
                    case 1: // text
                    case 5: // text with bits turned on
                        AddShapes(dottedSignPts, element.Shapes, p1, vector, current / lengthOfVector, (element.TypeCode & 4) != 0);
                        break;
                    case 2: // shape
                    case 6: // shape with bits turned on
                        AddShapes(dottedSignPts, element.Shapes, p1, vector, current / lengthOfVector, (element.TypeCode & 4) != 0);
                        break;
                }
                // The loop ends only once the position reaches the line end, which the last cycle
                // always forces through a dash or point element.
                if (current >= lengthOfVector)
                    return;
                i++;
                if (i >= SimpleElements.Count)
                {
                    i = 0;
                    cycle++;
                }
            }
        }

		/// <summary>
		/// Calculates total line for the segment to be shown in a dashed line.
		/// </summary>
		/// <param name="offset">The argument to check</param>
		/// <param name="value">Value added to the argument</param>
		/// <param name="limit">Maximal value of argument</param>
		/// <param name="index">Support index</param>
        private void AdvanceOffset(ref double offset, double value, double limit, int index)
		{
			offset += Math.Abs(value);
			// Overflow beyond the segment end is carried into the next segment, with the index set
			// so the same element resumes there.
			if (offset > limit)
			{
				carryOffset = offset - limit;
				carryIndex = index - 1;
				offset = limit;
			}
		}


        /// <summary>
        /// Determines divider position
        /// </summary>
        /// <param name="points">Points array</param>
        /// <param name="nullAxis">The axis that should be set to 0</param>
        /// <returns>True if the pattern fits the polyline.</returns>
        internal bool CheckPatternFits(CADCollection<DPoint> points, DPoint nullAxis)
        {
            // len
            double LEN = 0;
            double firstPos = 0;
            int partNumber = 0;
            // --len
            for (int i = 0; i < points.Count - 1; i++)
            {
                DPoint p1 = points[i];
                DPoint p2 = points[i + 1];
                DPoint vector = ConstrainVector(p1, p2, nullAxis);
                LEN += Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z);
            }
            LEN /= Scale;
            // Too short a polyline or an empty pattern cannot fit even one repetition.
            if (LEN < PatternLength || this.PatternLength == 0)
                return false;
            //calc pos
            partNumber = (int)Math.Floor(LEN / PatternLength);
            // Position after all whole repetitions plus the first element's value, used to decide
            // whether to center the pattern.
            firstPos = PatternLength * partNumber + this.SimpleElements[0].DashValue;
            if (firstPos < PatternLength)
                carryOffset = 0;
            else
            {
                // Half of the leftover length plus the first element's size becomes the starting
                // offset, centering the pattern on the polyline.
                carryOffset = (LEN - firstPos) / 2;
                BSplines.PatternElement element = this.SimpleElements[0];
                carryOffset += Math.Abs(element.DashValue);
            }        
            return true;
        }

        /// <summary>
        /// Fills dashed curve with points.
        /// </summary>
        /// <param name="points">Source collection of points of the curve</param>
        /// <param name="result">Destination collection</param>
        /// <param name="nullAxis">The axis that should be set to 0</param>
        internal void DashPolyline(CADCollection<DPoint> points, CADCollection<DPoint> result, DPoint nullAxis)
        {
            for (int i = 0; i < points.Count - 1; i++)
            {
                bool firstTime = true;
                DPoint p1 = points[i];
                DPoint p2 = points[i + 1];
                DPoint vector = ConstrainVector(p1, p2, nullAxis);
                double lengthOfVector = 0;
                int cycleCount = 0;
                if (PatternLength > 0)
                {
                    lengthOfVector = Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z) / Scale;
                    cycleCount = (int)Math.Floor(lengthOfVector / PatternLength);
                }
                else
                {
                    cycleCount = 0;
                    lengthOfVector = 0;
                }
                //InitParams
                double current = this.carryOffset;
                // ResetCarryIndex sets the index to -1 so the first segment starts at element 0.
                int currentElement = this.carryIndex+1;
                //
                if (this.UseSolidLine(lengthOfVector, cycleCount))
                {
                    // Segments too long for the pattern are drawn solid.
                    if (cycleCount != 0)
                    {
                        this.AddPoint(result, p1, vector, 0);
                        this.AddPoint(result, p1, vector, 1);
                        continue;
                    }
                    // A segment wholly inside a carried element is drawn solid if that element is
                    // a dash, or skipped if it is a gap, and the carry is reduced by its length.
                    if (current > lengthOfVector)
                    {
                        BSplines.PatternElement theorElement = this.SimpleElements[currentElement];
                        carryOffset -= lengthOfVector;
                        if (theorElement.DashValue > 0)
                        {
                            this.AddPoint(result, p1, vector, 0);
                            this.AddPoint(result, p1, vector, 1);
                        } 
                        continue;
                    }
                    if (lengthOfVector == 0)
                        continue;
                }
                while (firstTime)
                {
                    BSplines.PatternElement element = this.SimpleElements[currentElement];
                    switch (element.TypeCode)
                    {
                        case 0: // pure element
                            if (element.DashValue == 0) // point
                            {
                                this.AddPoint(result, p1, vector, current / lengthOfVector);
                                this.AddPoint(result, p1, vector, current / lengthOfVector);
                                carryOffset = 0;
                            } 
                            else if (element.DashValue < 0)
                            {                                
                                // A carried gap is consumed by this segment's start; otherwise the
                                // gap is advanced normally.
                                if (carryOffset == 0)
                                {
                                    this.AdvanceOffset(ref current, element.DashValue, lengthOfVector, currentElement);
                                }
                                else
                                    carryOffset = 0;
                            }
                            else
                            {
                                if (carryOffset == 0)
                                {
                                    this.AddPoint(result, p1, vector, current / lengthOfVector);
                                    this.AdvanceOffset(ref current, element.DashValue, lengthOfVector, currentElement);
                                }
                                else
                                {
                                    // A carried dash restarts at the segment start.
                                    this.AddPoint(result, p1, vector, 0);
                                    carryOffset = 0;
                                }
                                this.AddPoint(result, p1, vector, current / lengthOfVector);
                            }
                            break;
                        case 1: // text
                        case 5: // text with bits turned on
                            this.AddShapes(result, element.Shapes, p1, vector, current / lengthOfVector, (element.TypeCode & 4) != 0);
                            break;
                        case 2: // shape
                        case 6: // shape with bits turned on
                            this.AddShapes(result, element.Shapes, p1, vector, current / lengthOfVector, (element.TypeCode & 4) != 0);
                            break;
                    }
                    if (current >= lengthOfVector)
                        firstTime = false;

                    currentElement++;

                    // The element index wraps to repeat the pattern within the segment.
                    if (currentElement >= SimpleElements.Count)
                        currentElement = 0;
                }
            }
        }
        /// <summary>
        /// Removes the points of the unfinished last elements and snaps the ends of the dashed curve to the ends of the source curve.
        /// </summary>
        /// <param name="result">result curve</param>
        /// <param name="dottedSingPts">source curve</param>
        internal void TrimPatternEnds(CADCollection<DPoint> result, CADCollection<DPoint> dottedSingPts)
        {
            // delete last elements
            while (carryIndex > 0)
            {
                // Elements from the last carried index back to the second one are removed: each
                // non-negative one had added two points.
                if (this.SimpleElements[carryIndex].DashValue >= 0)
                {
                    dottedSingPts.RemoveAt(dottedSingPts.Last);
                    dottedSingPts.RemoveAt(dottedSingPts.Last);
                }
                carryIndex--;
            }
            // A zero-length first pair is a point; both its ends move to the curve start.
            if (dottedSingPts[0] == dottedSingPts[1])
            {
                dottedSingPts[1] = result[0];
            }
            // The first and last output points are snapped to the ends of the source curve.
            dottedSingPts[0] = result[0];
            if (dottedSingPts[dottedSingPts.Last] == dottedSingPts[dottedSingPts.Last - 1])
            {
                dottedSingPts[dottedSingPts.Last - 1] = result[result.Last];
            }
            dottedSingPts[dottedSingPts.Last] = result[result.Last];
        }

        /// <summary>
        /// Drawing of polyline with the help of lines.
        /// </summary>
        /// <param name="points">The points of the polyline to be drawn</param>
        /// <param name="dottedSignPts">Collection of end points defining the segments to drawn in a dashed line.</param>
        /// <param name="closed">Indicator of the closed field</param>
        public void Poly(CADCollection<DPoint> points, CADCollection<DPoint> dottedSignPts, bool closed)
        {
            for (int i = 0; i < (points.Count - 1); i++)
            {
                // Repeated points after the first are skipped; each segment restarts the pattern.
                if (i != 0 && points[i] == points[i + 1]) continue; // Скипочос повторяющихся точек
                this.Line(points[i ], points[i + 1], dottedSignPts);// to draw DashLine
            }

            // The closing segment is added only when the last point differs from the first.
            if (closed && points.Count > 1 && !(points[points.Count - 1] == points[0]))
                this.Line(points[points.Count - 1], points[0], dottedSignPts);
        }

        /// <summary>
        /// Initializes the une of complex type and conversion of complicated elements (text and shapes into simple ones)
        /// </summary>
        /// <param name="AConverter">The converter</param>
        public void Loaded(CADConverter AConverter)
		{
			PatternLength = 0;
			maxSize	 =  0;
			SimpleElements.Clear();
			int iElements = Elements.Count;
			for (int i = 0; i < iElements; i++)
			{
				LTypeElementStruct element = Elements[i];
				if (element != null)
				{
					BSplines.PatternElement simpleElement = new BSplines.PatternElement(1);
					simpleElement.DashValue = element.Dash;
					// Every element adds its absolute dash to the pattern length, whether it is a
					// text, a shape or a pure element.
					PatternLength	+= Math.Abs(element.Dash);
					maxSize	+= Math.Abs(element.Dash);
                    CADText text = null;
					// Bit 2 marks text and bit 4 a shape; shapes need a style to be built.
					if ((element.ComplexType & 2) != 0)
						text = new CADText();
					else if ((element.ComplexType & 4) != 0 && element.Style != null)
						text = new CADShape();
					if (text != null)
					{
						// The advance of a text or shape element becomes its own pure element
						// before the shape element.
						if (element.Dash != 0)
							SimpleElements.Add(simpleElement);
						text.Point		= new DPoint(element.XOffset, element.YOffset, 0);
						text.Height		= element.Scale;
						text.Rotation	= (float)element.Rotation;
						text.Text		= element.Text;
						if (text is CADShape)
							(text as CADShape).ShapeNumber	= element.ShapeNumber;
						text.Style	= element.Style;
						if (AConverter != null)
							AConverter.Loads(text);
						byte type = 0;
						CADCollection<CADCollection<DPoint>> points = new CADCollection<CADCollection<DPoint>>();
						// An element with an invalid box or no converted outline is dropped, but
						// its advance stays.
						if (!DRect.IsBadRect(text.Box))
						
						{
						    DRect box = text.Box;
						    maxSize += Math.Abs(box.TopLeft.X - box.BottomRight.X);
						    maxSize += Math.Abs(box.TopLeft.Y - box.BottomRight.Y);

						    type = ConvertText(AConverter, text, points, null);
						}
						if (type == 0)
						{
							points.Clear();
							continue;
						}
						simpleElement		= new BSplines.PatternElement(1);
						simpleElement.TypeCode	= type;
						simpleElement.Shapes	= points;
						// For text and shape elements the dash value holds the rotation instead of
						// a length.
						simpleElement.DashValue	= element.Rotation;
						// Bit 1 of ComplexType becomes bit 4 of the type code, the fixed rotation
						// flag read by AddShapes.
						if ((element.ComplexType & 1) != 0)
							simpleElement.TypeCode |= (byte)4;
					}
					SimpleElements.Add(simpleElement);
				}
			}
			// A pattern of zero total length has no converted elements, so it is drawn solid.
			if (PatternLength == 0)
				SimpleElements.Clear();
		}

        /// <summary>
        /// Dispose SGLines object.
        /// </summary>
        public void Dispose()
		{
			CADConst.DisposeObject(elements);
			CADConst.DisposeObject(simpleElements);
			elements = null;
			simpleElements = null;
        }

        /// <summary>
        /// Resets the index of the element interrupted at the end of the previous segment.
        /// </summary>
        internal void ResetCarryIndex()
        {
            carryIndex = -1;
        }

		#region Private fields
        CADCollection<LTypeElementStruct> elements;
        CADCollection<BSplines.PatternElement> simpleElements;
        bool isUniform;
        double patternLength;
        double carryOffset;
        int carryIndex;
        double scale;
        double maxSize;
		#endregion
	}
}


namespace BSplines
{
    /// <summary>
    /// Simple type of complex lines elements
    /// </summary>
    internal class PatternElement : System.IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">Assigned value</param>
        public PatternElement(double value)
        {
            Shapes = new CADImport.CADCollection<CADImport.CADCollection<CADImport.DPoint>>();
            DashValue = value;
            // 0 marks a pure dash, gap or point element.
            TypeCode = 0; // type
        }

        /// <summary>
        /// The type of element or set one of the following values:
        /// 0 - pure element, 1 - text, 2 - shape, 5 or 6 - text or shape with fixed rotation, respectively
        /// </summary>
        public byte TypeCode;
        /// <summary>
        /// Parameter based on type: the length of the dash or gap for a pure element,
        /// the rotation for a text or shape element.
        /// </summary>
        public double DashValue;
        /// <summary>
        /// Array of points for complex element.
        /// </summary>
        public CADImport.CADCollection<CADImport.CADCollection<CADImport.DPoint>> Shapes;

        /// <summary>
        /// IDisposable.Dispose implementation
        /// </summary>
        public void Dispose()
        {
            CADImport.CADConst.DisposeObject(Shapes);
            Shapes = null;
        }
    }
}
