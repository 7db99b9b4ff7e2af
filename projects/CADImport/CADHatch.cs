/*
 * Turns a hatch's pattern records into line segments to draw. ParseLines runs GenerateHatch for
 * each record. GenerateHatch moves the base point near the box's top-left corner and fills
 * hatchLines with parallel lines across the bounding box. Each line is then clipped by the
 * boundary polygons into inside pieces. Dashed records are split into dash start/end points by
 * BuildDashes, other records keep whole pieces, and all results are appended to parsedLines as
 * consecutive point pairs. The helpers share state in instance fields that GenerateHatch sets
 * first, and a running size total stops generation once it passes a fixed limit.
 */
using System;

namespace CADImport
{
	/// <summary>
	/// Represents an hatched filled polygon in a CAD document.
	/// </summary>
	[Serializable]
	public class CADHatch : CADCurvePolygon
	{
		private string hatchName;

		/// <summary>
		/// One record per family of parallel pattern lines; ParseLines makes one GenerateHatch pass
		/// for each record.
		/// </summary>
		private CADCollection<HatchPatternData> patternData;

		private CADHatchStyle hatchStyle;

		/// <summary>
		/// Result of ParseLines: consecutive pairs of points, each pair one segment. It is cleared
		/// and refilled on every parse.
		/// </summary>
		private CADCollection<DPoint> parsedLines;

		private DPoint pttBaseP;

		private float pttLineAngle;

		private int pttNumLines;

		private DPoint pttOffset;

		private double lineWeight;

		private CADLineType lineType;

		/// <summary>
		/// Running total charged by CheckGeneratedSize; ParseLines resets it to zero at the start
		/// of each parse.
		/// </summary>
		private int generatedSize;

		/// <summary>
		/// Unclipped lines across the box for the record being processed. It exists only while
		/// ParseLines runs and is set to null afterwards.
		/// </summary>
		private CADCollection<LineWithBaseP> hatchLines;

		/// <summary>
		/// Working endpoints and base point of the line being built; AddCurrentLine copies them
		/// into a new stored entry.
		/// </summary>
		private DPoint lineStart;

		private DPoint lineEnd;

		private DPoint lineBase;

		private LineWithBaseP currentLine;

		/// <summary>
		/// Offset between neighbouring hatch lines, taken from the pattern record; absStep holds
		/// the magnitudes of its components.
		/// </summary>
		private DPoint step;

		private DPoint absStep;

		/// <summary>
		/// Point on the hatch line through the box's top-left corner; the base point is pulled
		/// toward it.
		/// </summary>
		private DPoint anchor;

		/// <summary>
		/// Base point moved by whole pattern lengths forward and backward along the line; the one
		/// nearer the top-left corner becomes the new base point.
		/// </summary>
		private DPoint shiftedForward;

		private DPoint shiftedBackward;

		/// <summary>
		/// X limits at which the diagonal sweeps stop. InitDiagonal sets them to the box's right
		/// and left edges and swaps them for the reversed direction.
		/// </summary>
		private double endX;

		private double startX;

		/// <summary>
		/// Sum of absolute dash lengths. For solid lines it holds the distance from the anchor to
		/// the base point instead.
		/// </summary>
		private double patternLength;

		private double tangent;

		/// <summary>
		/// Intercept of the line at the hatch angle through the box's top-left corner.
		/// </summary>
		private double intercept;

		/// <summary>
		/// Count of whole steps, later of whole pattern lengths; it is reused with both meanings
		/// inside GenerateHatch.
		/// </summary>
		private double stepCount;

		private double sine;

		private double cosine;

		/// <summary>
		/// True when the diagonal sweep runs with swapped X limits. It selects which end of each
		/// diagonal line is tested against those limits.
		/// </summary>
		private bool swapped;

		/// <summary>
		/// Realizes resource clean up.
		/// </summary>
		public override void Dispose()
		{
			this.hatchName = null;

			// Both collections are disposed before their references are dropped, and base disposal
			// runs last.
			CADConst.DisposeObject(this.patternData);

			CADConst.DisposeObject(this.parsedLines);

			this.patternData = null;

			this.parsedLines = null;

			this.lineType = null;

			base.Dispose();
		}

		public override CADLineType LineType
		{
			get
			{
				return this.lineType;
			}
			set
			{
				this.lineType = value;
			}
		}

		/// <summary>
		/// Assigns properties of specified CADEntity to this instance of CADHatch
		/// or does nothing if incompatible type is specified.
		/// </summary>
		/// <param name="source">A CADEntity object to assign properties from.</param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);

			if (source is CADHatch)
			{
				CADHatch obj = source as CADHatch;

				this.hatchName = obj.hatchName;

				// This hatch gets its own clone of the source's pattern list rather than sharing
				// it.
				this.patternData = (CADCollection<HatchPatternData>)obj.patternData.Clone();

				this.hatchStyle = obj.hatchStyle;

				this.lineType = obj.lineType;

				if (this.parsedLines != null)
				{
					this.parsedLines = (CADCollection<DPoint>)obj.parsedLines.Clone();
				}

				this.pttBaseP = obj.pttBaseP;

				this.pttLineAngle = obj.pttLineAngle;

				this.pttNumLines = obj.pttNumLines;

				this.pttOffset = obj.pttOffset;

				this.lineWeight = obj.lineWeight;
			}
		}

		/// <summary>
		/// Adds json serializable CAD data structure marker description
		/// to specified collection of markers. This method must be used only by CADImage class.
		/// </summary>
		/// <param name="markers"></param>
		internal override void AddMarkers(CADCollection<CADImport.Professional.Marker> markers)
		{
			if (CADImage.GetMarkersProIsDisabled())
			{
				return;
			}

			// A single marker is placed at the centre of the bounding box.
			markers.Add(new CADImport.Professional.Marker(this, (Byte)10, 0,
				DPoint.Middle(this.Box.TopLeft, this.Box.BottomRight)));
		}

		/// <summary>
		/// Returns the CADEntityType.Hatch constant.
		/// </summary>
		public override EntityType EntType
		{
			get
			{
				return EntityType.Hatch;
			}
		}

		/// <summary>
		/// Initializes new instance of CADHatch class.
		/// </summary>
		public CADHatch() : base()
		{
			// Both collections start empty, and ParseLines uses them without creating them.
			this.parsedLines = new CADCollection<DPoint>();

			this.patternData = new CADCollection<HatchPatternData>();
		}

		/// <summary>
		/// Gets or sets the line weight.
		/// </summary>
		public override double LineWeight
		{
			get
			{
				return this.lineWeight;
			}
			set
			{
				this.lineWeight = value;
			}
		}

		/// <summary>
		/// Gets the collection of hatch pattern data.
		/// </summary>
		public CADCollection<HatchPatternData> HatchPatternData
		{
			get
			{
				return this.patternData;
			}
		}

		/// <summary>
		/// Gets or sets the pattern name.
		/// </summary>
		public string HatchName
		{
			get
			{
				return this.hatchName;
			}
			set
			{
				this.hatchName = value;
			}
		}

		/// <summary>
		/// Gets or sets the hatch style.
		/// </summary>
		public CADHatchStyle HatchStyle
		{
			get
			{
				return this.hatchStyle;
			}
			set
			{
				this.hatchStyle = value;
			}
		}

		/// <summary>
		/// Gets the lines of the line type of this hatch entity.
		/// </summary>
		public SGLines Lines
		{
			get
			{
				if (this.lineType == null)
				{
					// Without a line type, a shared empty line set is returned rather than null.
					return CADConst.EmptyLines;
				}

				return this.lineType.Lines;
			}
		}

		/// <summary>
		/// Gets the collection of parsed line path postion data for this hatch entity.
		/// </summary>
		public CADCollection<DPoint> ParsedLines
		{
			get
			{
				return this.parsedLines;
			}
		}

		/// <summary>
		/// Gets or sets the pattern base point.
		/// </summary>
		public DPoint PttBaseP
		{
			get
			{
				return this.pttBaseP;
			}
			set
			{
				this.pttBaseP = value;
			}
		}

		/// <summary>
		/// Gets or sets the number of pattern lines.
		/// </summary>
		public int PttNumLines
		{
			get
			{
				return this.pttNumLines;
			}
			set
			{
				this.pttNumLines = value;
			}
		}

		/// <summary>
		/// Gets or sets the angle of pattern lines.
		/// </summary>
		public float PttLineAngle
		{
			get
			{
				return this.pttLineAngle;
			}
			set
			{
				this.pttLineAngle = value;
			}
		}

		/// <summary>
		/// Gets or sets the pattern offset.
		/// </summary>
		public DPoint PttOffset
		{
			get
			{
				return this.pttOffset;
			}
			set
			{
				this.pttOffset = value;
			}
		}

		/// <summary>
		/// Destroys the CADHatch class instance.
		/// </summary>
		public override void Destroy()
		{
			if (this.patternData != null)
			{
				this.patternData.Clear();
			}

			if (this.parsedLines != null)
			{
				this.parsedLines.Clear();
			}

			base.Destroy();
		}

		/// <summary>
		/// Accumulates the size of generated hatch data and stops the generation
		/// when the limit is exceeded.
		/// </summary>
		/// <param name="size"></param>
		private void CheckGeneratedSize(int size)
		{
			// Callers pass a fixed charge per line or per point, and the total only grows until
			// ParseLines resets it.
			this.generatedSize += size;

			if (this.generatedSize > 46137344)
			{
				// ParseLines catches this exception, which ends generation. Points already added
				// to parsedLines stay there.
				throw new ArgumentException();
			}
		}

		private void AddCurrentLine()
		{
			// A new object is made for each line, so later changes to lineStart, lineEnd and
			// lineBase do not touch entries already stored.
			this.currentLine = new LineWithBaseP();

			this.currentLine.P1.X = this.lineStart.X;

			this.currentLine.P1.Y = this.lineStart.Y;

			this.currentLine.P2.X = this.lineEnd.X;

			this.currentLine.P2.Y = this.lineEnd.Y;

			this.currentLine.BP.X = this.lineBase.X;

			this.currentLine.BP.Y = this.lineBase.Y;

			this.hatchLines.Add(this.currentLine);

			this.CheckGeneratedSize(72);
		}

		private double Distance(DPoint first, DPoint second)
		{
			return Math.Sqrt(CADMath.Sqr(first.X - second.X) + CADMath.Sqr(first.Y - second.Y));
		}

		private void ShiftToAnchor(int axis, ref DPoint point)
		{
			// Moves one coordinate of point by stepCount steps toward the anchor, flipping the
			// step when it points away. Example: step.X = 2, point.X = 10, anchor.X = 3, stepCount
			// = 3. Since (3 - 10) * 2 < 0, delta becomes -2 and X becomes 4.
			double delta = this.step[axis];

			if ((this.anchor[axis] - point[axis]) * delta <= 0d)
			{
				delta = -delta;
			}

			point[axis] += delta * this.stepCount;
		}

		private void ComputeShiftedPoints(double count, ref DPoint point)
		{
			// count is turned into a distance in whole pattern lengths. The two shifted points lie
			// on the line through point at the hatch angle, one on each side.
			count *= this.patternLength;

			this.shiftedForward.X = point.X + this.cosine * count;

			this.shiftedForward.Y = point.Y + this.sine * count;

			this.shiftedBackward.X = point.X - this.cosine * count;

			this.shiftedBackward.Y = point.Y - this.sine * count;
		}

		private int InitDiagonal(bool reverse, DPoint origin)
		{
			// Yields 1 when reverse is true and -1 otherwise. GenerateDiagonalLines uses this sign
			// to orient its X comparisons.
			int result = (Convert.ToInt32(reverse) - Convert.ToInt32(!reverse));

			this.endX = this.box.right;

			this.startX = this.box.left;

			if (reverse)
			{
				CADMath.SwapDouble(ref this.endX, ref this.startX);

				// GenerateHatch clears swapped first, so after this call swapped equals reverse.
				this.swapped = !this.swapped;
			}

			this.lineBase = origin;

			return result;
		}

		private void GenerateAxisLines(int axis, DPoint first, DPoint second, DPoint origin)
		{
			// other is the axis the lines run along, and axis is the one the lines are spaced on.
			int other = axis ^ 1;

			// If the step has no component across the lines, the loop below could not advance, so
			// no lines are made.
			if (Math.Abs(this.step[axis]) > 1E-06)
			{
				int count;

				double minValue = Math.Min(first[axis], second[axis]);

				double maxValue = Math.Max(first[axis], second[axis]);

				this.absStep = new DPoint(Math.Abs(this.step.X), Math.Abs(this.step.Y), 0d);

				// The first line is placed an even number of steps past the origin, at or beyond
				// maxValue, and the loop then walks down to minValue. Example: origin 0, step 2,
				// range 1..9 gives count = ceil(9/4)*2 = 6. Lines are made at 12, 10, ..., 2, and
				// those past the box are still added.
				count = (int)Math.Ceiling((maxValue - origin[axis]) / (this.absStep[axis] * 2d)) << 1;

				// sign is -1 when the step's components have opposite signs. This keeps the base
				// point moving along the step's actual direction although only magnitudes are
				// used.
				double sign = 1 - (Convert.ToInt32((this.step.X * this.step.Y < 0d)) << 1);

				// In the horizontal case (axis 1), the start is one step less.
				this.lineBase[axis] = origin[axis] + (count - axis) * this.absStep[axis];

				this.lineBase[other] = origin[other] + (count - axis) * this.absStep[other] * sign;

				while (this.lineBase[axis] >= minValue)
				{
					this.lineStart[axis] = this.lineBase[axis];

					// Each line spans the whole box along the other axis, from second to first.
					this.lineStart[other] = second[other];

					this.lineEnd[axis] = this.lineBase[axis];

					this.lineEnd[other] = first[other];

					this.AddCurrentLine();

					this.lineBase[axis] = this.lineBase[axis] - this.absStep[axis];

					this.lineBase[other] = this.lineBase[other] - this.absStep[other] * sign;
				}
			}
		}

		private void ComputeDiagonalEnds(double endY, double startY)
		{
			// Crosses the line through lineBase, at slope tangent, with the horizontals at startY
			// and endY, using x = base.X + (y - base.Y) / tangent. It is only reached when both
			// sine and cosine are at least 0.001, so tangent is finite and nonzero.
			this.lineStart.Y = startY;

			this.lineStart.X = this.lineBase.X + (startY - this.lineBase.Y) / this.tangent;

			this.lineEnd.Y = endY;

			this.lineEnd.X = this.lineBase.X + (endY - this.lineBase.Y) / this.tangent;
		}

		/// <summary>
		/// Generates diagonal hatch lines; direction is either -1 or 1.
		/// </summary>
		/// <param name="direction"></param>
		/// <param name="startY"></param>
		/// <param name="endY"></param>
		/// <param name="origin"></param>
		private void GenerateDiagonalLines(double direction, double startY, double endY, DPoint origin)
		{
			// First sweep: moves forward from origin by step until the line's crossing at endY (at
			// startY when swapped) passes startX.
			while (true)
			{
				this.ComputeDiagonalEnds(endY, startY);

				if (!this.swapped)
				{
					if (direction * (this.startX - this.lineEnd.X) <= 0)
					{
						break;
					}
				}
				else
				{
					if (direction * (this.startX - this.lineStart.X) <= 0)
					{
						break;
					}
				}

				this.AddCurrentLine();

				this.lineBase.X = this.lineBase.X + this.step.X;

				this.lineBase.Y = this.lineBase.Y + this.step.Y;
			}

			// Second sweep: starts one step behind origin so the origin line is not added twice.
			// It moves backward until the crossing at startY (at endY when swapped) passes endX.
			this.lineBase = origin;

			this.lineBase.X = this.lineBase.X - this.step.X;

			this.lineBase.Y = this.lineBase.Y - this.step.Y;

			do
			{
				this.ComputeDiagonalEnds(endY, startY);

				if (!this.swapped)
				{
					if (direction * (this.lineStart.X - this.endX) > 0)
					{
						this.AddCurrentLine();

						this.lineBase.X = this.lineBase.X - this.step.X;

						this.lineBase.Y = this.lineBase.Y - this.step.Y;
					}
					else
					{
						return;
					}
				}
				else
				{
					if (direction * (this.lineEnd.X - this.endX) > 0)
					{
						this.AddCurrentLine();

						this.lineBase.X = this.lineBase.X - this.step.X;

						this.lineBase.Y = this.lineBase.Y - this.step.Y;
					}
					else
					{
						return;
					}
				}
			}
			while (true);
		}

		private void NextIndex(ref int index, int count)
		{
			// Cycles index through 0 to count - 1.
			index++;

			if (index > count - 1)
			{
				index = 0;
			}
		}

		private void BuildDashes(Double[] pattern, DPoint startPoint, DPoint endPoint, DPoint origin, CADCollection<DPoint> points)
		{
			int index = 0;

			int patternIndex = 0;

			// An odd trailing element is ignored; for example, a length of 5 gives 4.
			int patternCount = (pattern.Length >> 1 << 1);

			float startDistance, endDistance, angle;

			Double dx, dy, length;

			DPoint temp;

			float accumulated;

			int periods;

			DPoint first = startPoint;

			Double period = 0;

			for (index = 0; index < patternCount; index++)
			{
				period += Math.Abs(pattern[index]);
			}

			dx = endPoint.X - first.X;

			dy = endPoint.Y - first.Y;

			length = Math.Sqrt(CADMath.Sqr(dx) + CADMath.Sqr(dy));

			// A segment that is too short, or that would hold too many periods, is stored solid as
			// its two endpoints. Example: length 100 with period 0.01 gives 10000 > 8000. A zero
			// period always ends here, because any length not under the threshold divides to
			// infinity.
			if (Math.Abs(length) < 0.0001f || length / period > 8000.0f)
			{
				if (length == 0)
				{
					endPoint = first;
				}

				points.Add(first);

				points.Add(endPoint);

				return;
			}

			// The angle lies in (-π/2, π/2], with π/2 for vertical segments, so its cosine is
			// never negative.
			if (first.X != endPoint.X)
			{
				angle = (float)(Math.Atan((endPoint.Y - first.Y) / (endPoint.X - first.X)));
			}
			else
			{
				angle = (float)(Math.PI / 2);
			}

			// Unless the segment lies on the horizontal through origin, origin is slid along the
			// line by whole periods toward the endpoint with the lower Y, which keeps the dash
			// phase.
			if (!(Math.Abs(origin.Y - first.Y) < 1E-06 && Math.Abs(origin.Y - endPoint.Y) < 1E-06))
			{
				if (first.Y < endPoint.Y)
				{
					startDistance = (float)(Math.Sqrt(CADMath.Sqr(first.X - origin.X) + CADMath.Sqr(first.Y - origin.Y)));
				}
				else
				{
					startDistance = (float)(Math.Sqrt(CADMath.Sqr(endPoint.X - origin.X) + CADMath.Sqr(endPoint.Y - origin.Y)));
				}

				if (origin.Y > first.Y || origin.Y > endPoint.Y)
				{
					// When origin is above an endpoint, one extra period moves it down the line by
					// more than its distance to that end.
					periods = SGLines.FloorToInt(startDistance / period) + 1;

					if (Math.Abs(angle - Math.PI / 2) > 1E-06)
					{
						if (Math.Tan(angle) >= 0)
						{
							origin.X = (float)(origin.X - period * periods * Math.Cos(angle));

							origin.Y = (float)(origin.Y - period * periods * Math.Sin(angle));
						}
						else
						{
							origin.X = (float)(origin.X + period * periods * Math.Cos(angle));

							origin.Y = (float)(origin.Y + period * periods * Math.Sin(angle));
						}
					}
					else
					{
						origin.Y = origin.Y - period * periods;
					}
				}
				else
				{
					// Otherwise origin moves up the line by the whole periods that fit, stopping
					// within one period of that end.
					periods = SGLines.FloorToInt(startDistance / period);

					if (Math.Abs(angle - Math.PI / 2) > 1E-06)
					{
						if (Math.Tan(angle) >= 0)
						{
							origin.X = (float)(origin.X + period * periods * Math.Cos(angle));

							origin.Y = (float)(origin.Y + period * periods * Math.Sin(angle));
						}
						else
						{
							origin.X = (float)(origin.X - period * periods * Math.Cos(angle));

							origin.Y = (float)(origin.Y - period * periods * Math.Sin(angle));
						}
					}
					else
					{
						origin.Y = origin.Y + period * periods;
					}
				}
			}
			else
			{
				// For a horizontal segment through origin, the same whole-period shift is applied
				// along X only.
				if (first.X < endPoint.X)
				{
					startDistance = (float)(Math.Sqrt(CADMath.Sqr(first.X - origin.X) + CADMath.Sqr(first.Y - origin.Y)));
				}
				else
				{
					startDistance = (float)(Math.Sqrt(CADMath.Sqr(endPoint.X - origin.X) + CADMath.Sqr(endPoint.Y - origin.Y)));
				}

				if (origin.X > first.X || origin.Y > endPoint.Y)
				{
					periods = SGLines.FloorToInt(startDistance / period) + 1;

					origin.X = origin.X - period * periods;
				}
				else
				{
					periods = SGLines.FloorToInt(startDistance / period);

					origin.X = origin.X + period * periods;
				}
			}

			startDistance = (float)(Math.Sqrt(CADMath.Sqr(first.X - origin.X) + CADMath.Sqr(first.Y - origin.Y)));

			endDistance = (float)(Math.Sqrt(CADMath.Sqr(endPoint.X - origin.X) + CADMath.Sqr(endPoint.Y - origin.Y)));

			// Dashes are laid from the endpoint nearer the shifted origin, so the endpoints are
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

			// Rounding can leave the start a hair past a whole period, where no element would be
			// found; the phase is taken within one period.
			startDistance = (float)(startDistance % period);

			Double position = 0d;

			if (period != startDistance)
			{
				index = -1;

				accumulated = 0;

				// Finds the element whose span contains the start phase. Example: with pattern [2,
				// -1] and phase 2.5, accumulated reaches 3 at index 1, which is a gap.
				while (true)
				{
					index++;

					if (index > patternCount - 1)
					{
						return;
					}

					accumulated += (float)Math.Abs(pattern[index]);

					if (accumulated >= startDistance)
					{
						break;
					}
				}

				// Elements that are zero or positive are dashes, where zero is a dot, and negative
				// elements are gaps. A dash at the start opens with a point at position 0.
				if (pattern[index] >= 0)
				{
					this.AddDashPoint(first, position, length, dx, dy, points, ref patternIndex, patternCount);
				}

				position = accumulated - startDistance;

				if (position >= length)
				{
					position = length;

					if (pattern[index] >= 0)
					{
						this.AddDashPoint(first, position, length, dx, dy, points, ref patternIndex, patternCount);
					}

					return;
				}

				// A point is added only where the sign changes to the next element, or from the
				// last element back to the first. Runs of elements with the same sign therefore
				// join into one dash or one gap.
				if (index == patternCount - 1 || !(pattern[index] * pattern[index + 1] > 0))
				{
					if (!(index == patternCount - 1) || (pattern[index] * pattern[0] <= 0))
					{
						this.AddDashPoint(first, position, length, dx, dy, points, ref patternIndex, patternCount);
					}
				}

				index++;

				for (; index <= patternCount - 1; index++)
				{
					position += Math.Abs(pattern[index]);

					if (position >= length)
					{
						position = length;

						if (pattern[index] >= 0)
						{
							this.AddDashPoint(first, position, length, dx, dy, points, ref patternIndex, patternCount);
						}

						return;
					}

					if (index == patternCount - 1 || !(pattern[index] * pattern[index + 1] > 0))
					{
						if (!(index == patternCount - 1) || (pattern[index] * pattern[0] <= 0))
						{
							this.AddDashPoint(first, position, length, dx, dy, points, ref patternIndex, patternCount);
						}
					}
				}
			}
			else
			{
				if (pattern[0] >= 0)
				{
					this.AddDashPoint(first, position, length, dx, dy, points, ref patternIndex, patternCount);
				}
			}

			// The partial first period was consumed up to the end of the pattern, so the steady
			// loop restarts at element 0. AddDashPoint had advanced patternIndex, which is why it
			// is reset here.
			patternIndex = 0;

			// Example: pattern [2, -1], length 7 and phase 0 give points at 0, 2, 3, 5, 6 and 7,
			// that is, dashes 0–2, 3–5 and 6–7. The end is clamped to length and closes a dash
			// only if the last element reached is a dash.
			while (true)
			{
				position += Math.Abs(pattern[patternIndex]);

				if (Math.Abs(position - length) < 1E-06 || position > length)
				{
					position = length;

					if (pattern[patternIndex] >= 0)
					{
						this.AddDashPoint(first, position, length, dx, dy, points, ref patternIndex, patternCount);
					}

					return;
				}

				if (patternIndex == patternCount - 1 || !(pattern[patternIndex] * pattern[patternIndex + 1] > 0))
				{
					if (!(patternIndex == patternCount - 1) || (pattern[patternIndex] * pattern[0] <= 0))
					{
						this.AddDashPoint(first, position, length, dx, dy, points, ref patternIndex, patternCount);
						// AddDashPoint has already advanced the index, so NextIndex is skipped.
						continue;
					}
				}

				this.NextIndex(ref patternIndex, patternCount);
			}
		}

		private void AddDashPoint(DPoint first, Double position, Double length, Double dx, Double dy, CADCollection<DPoint> points, ref int patternIndex, int patternCount)
		{
			DPoint point;

			point = new DPoint();

			// Places the point position/length of the way along (dx, dy) from first.
			point.X = first.X + dx * position / length;

			point.Y = first.Y + dy * position / length;

			point.Z = 0;

			points.Add(point);

			this.NextIndex(ref patternIndex, patternCount);
		}

		/// <summary>
		/// Hatch lines.
		/// </summary>
		/// <param name="aList">A list of coefficients: gap, dash, gap, dash.</param>
		/// <param name="Pt1">The start point.</param>
		/// <param name="Pt2">The end point.</param>
		/// <param name="BasePt">The p-base point of the hatch.</param>
		/// <param name="DottedSingPts">The list of points.</param>
		public void HatchLine(CADCollection<Double> aList, DPoint Pt1, DPoint Pt2,
			DPoint BasePt, CADCollection<DPoint> DottedSingPts)
		{
			// The output list must start empty; the points are appended as dash start/end pairs.
			if (DottedSingPts.Count > 0)
			{
				throw new Exception("sgLines.Line: DottedSingPts.Count > 0");
			}

			this.BuildDashes(aList.ToArray(), Pt1, Pt2, BasePt, DottedSingPts);
		}

		internal void GenerateHatch(ref DPoint basePoint, ref DPoint offset, Double angle, CADCollection<Double> pattern)
		{
			// Cleared so that InitDiagonal's toggle reflects only this call.
			this.swapped = false;

			// A flat box has no area to fill.
			if (this.box.top == this.box.bottom || this.box.left == this.box.right)
			{
				return;
			}

			this.step = offset;

			this.tangent = Math.Tan(angle);

			// Returns without lines when the step is zero or runs parallel to the lines. This also
			// guarantees a nonzero step.X in the vertical-angle branch below.
			if (this.step.X != 0)
			{
				if (!(Math.Abs(Math.PI / 2 - angle) < 1E-06) &&
					(Math.Abs(this.step.Y / this.step.X - this.tangent) < 1E-05))
				{
					return;
				}
			}
			else
			{
				if (Math.Abs(Math.PI / 2 - angle) < 1E-06 || this.step.Y == 0)
				{
					return;
				}
			}

			this.sine = Math.Sin(angle);

			this.cosine = Math.Cos(angle);

			if (!(Math.Abs(Math.PI / 2 - angle) < 1E-06))
			{
				// The line at the hatch angle through the top-left corner is y = tangent·x +
				// intercept. The anchor is where the line through basePoint along step meets it.
				this.intercept = this.box.top - this.tangent * this.box.left;

				if (this.step.X == 0)
				{
					this.anchor.X = this.box.left;
				}
				else
				{
					this.anchor.X = (basePoint.Y - basePoint.X * this.step.Y / this.step.X -
						this.intercept) / (this.tangent - this.step.Y / this.step.X);
				}

				this.anchor.Y = this.tangent * this.anchor.X + this.intercept;
			}
			else
			{
				// For vertical lines, the anchor is where the step line through basePoint crosses
				// x = box.left.
				this.anchor.X = this.box.left;

				this.anchor.Y = this.step.Y * this.anchor.X / this.step.X +
					basePoint.Y - basePoint.X * this.step.Y / this.step.X;
			}

			// Whole steps between basePoint and the anchor. ShiftToAnchor then moves basePoint
			// that many steps per axis toward the anchor.
			this.stepCount = Math.Floor(this.Distance(this.anchor, basePoint) /
				this.Distance(this.step, DPoint.Empty));

			this.ShiftToAnchor(0, ref basePoint);

			this.ShiftToAnchor(1, ref basePoint);

			this.patternLength = 0;

			if (pattern != null)
			{
				for (int index = 0; index < pattern.Count; index++)
				{
					this.patternLength += Math.Abs(pattern[index]);
				}
			}

			// With dashes, the base point is slid along the line by floor(distance from top-left
			// to anchor / patternLength) pattern lengths, which leaves the dash phase unchanged.
			if (this.patternLength != 0)
			{
				this.stepCount = Math.Floor(this.Distance(this.box.TopLeft, this.anchor) /
					this.patternLength);

				this.ComputeShiftedPoints(this.stepCount, ref basePoint);
			}
			else
			{
				// For solid lines, the base point is shifted once each way by the anchor-to-base
				// distance.
				this.patternLength = this.Distance(this.anchor, basePoint);

				this.ComputeShiftedPoints(1d, ref basePoint);
			}

			if (this.Distance(this.box.TopLeft, this.shiftedForward) < this.Distance(this.box.TopLeft, this.shiftedBackward))
			{
				basePoint = this.shiftedForward;
			}
			else
			{
				basePoint = this.shiftedBackward;
			}

			// Near-vertical and near-horizontal angles use axis-aligned lines. In every branch,
			// hatchStyle is overwritten with the kind chosen.
			if (Math.Abs(this.cosine) < 0.001)
			{
				this.hatchStyle = CADHatchStyle.Vertical;

				this.GenerateAxisLines(0, this.box.TopLeft, this.box.BottomRight, basePoint);
			}
			else if (Math.Abs(this.sine) < 0.001)
			{
				this.hatchStyle = CADHatchStyle.Horizontal;

				this.GenerateAxisLines(1, this.box.BottomRight, this.box.TopLeft, basePoint);
			}
			else if (this.cosine > 0 && this.sine > 0 || this.cosine < 0 && this.sine < 0)
			{
				// Positive slope: lines are swept from the bottom to the top crossing, and the
				// reverse flag depends on which side of the line the step points.
				this.hatchStyle = CADHatchStyle.FDiagonal;

				this.GenerateDiagonalLines(this.InitDiagonal((this.step.Y < this.step.X * this.tangent), basePoint),
					this.box.bottom, this.box.top, basePoint);
			}
			else
			{
				// Negative slope: the same sweep is made with the Y limits exchanged and the
				// reverse test inverted.
				this.hatchStyle = CADHatchStyle.BDiagonal;

				this.GenerateDiagonalLines(this.InitDiagonal((this.step.Y > this.step.X * this.tangent), basePoint),
					this.box.top, this.box.bottom, basePoint);
			}
		}

		protected override void ParseLines()
		{
			int index, lineIndex = 0, turns, pointIndex;

			DPoint startPoint, endPoint;

			DPoint basePoint, point;

			DPoint copy;

			startPoint = new DPoint();

			endPoint = new DPoint();

			basePoint = new DPoint();

			point = new DPoint();

			copy = new DPoint();

			if (this.parsedLines.Count != 0)
			{
				this.parsedLines.Clear();
			}

			// The size limit applies to each parse as a whole, not to each pattern record.
			this.generatedSize = 0;

			this.hatchLines = new CADCollection<LineWithBaseP>();

			CADCollection<DPoint> dashPoints = new CADCollection<DPoint>();

			CADCollection<LineWithBaseP> clippedLines = new CADCollection<LineWithBaseP>();

			CADCollection<CAD2DPoint> intersections = new CADCollection<CAD2DPoint>();

			try
			{
				for (int x = 0; x < this.patternData.Count; x++)
				{
					this.hatchLines.Clear();

					clippedLines.Clear();

					// baseP is passed by ref, so GenerateHatch stores the shifted base point back
					// into the pattern record.
					this.GenerateHatch(ref this.patternData[x].baseP, ref this.patternData[x].offset,
						CADMath.Radian(this.patternData[x].lineAngle), this.patternData[x].lines);

					for (int y = 0; y < this.hatchLines.Count; y++)
					{
						intersections.Clear();

						// Each line is clipped by the boundaries. The intersections are taken in
						// pairs as inside pieces, and an odd last point is left unused.
						BSplines.PolygonClipper.GetIntersectionPoints(this.boundaries, this.hatchLines[y], intersections);

						this.CheckGeneratedSize(72 * intersections.Count);

						for (index = 0; index <= intersections.Count - 2; index += 2)
						{
							this.currentLine = new LineWithBaseP();

							this.currentLine.P1.X = intersections[index].X;

							this.currentLine.P1.Y = intersections[index].Y;

							this.currentLine.P2.X = intersections[index + 1].X;

							this.currentLine.P2.Y = intersections[index + 1].Y;

							this.currentLine.BP.X = this.hatchLines[y].BP.X;

							this.currentLine.BP.Y = this.hatchLines[y].BP.Y;

							clippedLines.Add(this.currentLine);
						}
					}

					if (this.patternData[x].isDash)
					{
						if (clippedLines.Count != 0)
						{
							// Angles in [180, 360), after whole turns are removed, reverse the
							// dash order. Example: 540 gives turns = 1 with 180 left, so the order
							// is reversed.
							turns = (int)Math.Floor(this.patternData[x].lineAngle / 360);

							// Reverse runs on a copy of the stored list, so the stored dash pattern
							// keeps its order for later parses.
							CADCollection<Double> dashPattern = this.patternData[x].lines;

							if (this.patternData[x].lineAngle - turns * 360 >= 180)
							{
								dashPattern = (CADCollection<Double>)this.patternData[x].lines.Clone();

								dashPattern.Reverse();
							}

							startPoint.Z = 0;

							endPoint.Z = 0;

							basePoint.Z = 0;

							for (lineIndex = 0; lineIndex < clippedLines.Count; lineIndex++)
							{
								dashPoints.Clear();

								startPoint.X = clippedLines[lineIndex].P1.X;

								startPoint.Y = clippedLines[lineIndex].P1.Y;

								endPoint.X = clippedLines[lineIndex].P2.X;

								endPoint.Y = clippedLines[lineIndex].P2.Y;

								basePoint.X = clippedLines[lineIndex].BP.X;

								basePoint.Y = clippedLines[lineIndex].BP.Y;

								// A single-element pattern produces a solid piece.
								if (dashPattern.Count > 1)
								{
									this.HatchLine(dashPattern, startPoint, endPoint, basePoint, dashPoints);

									this.CheckGeneratedSize(24 * dashPoints.Count);

									for (pointIndex = 0; pointIndex < dashPoints.Count; pointIndex++)
									{
										this.parsedLines.Add(dashPoints[pointIndex]);
									}
								}
								else
								{
									copy = startPoint;

									this.parsedLines.Add(copy);

									copy = endPoint;

									this.parsedLines.Add(copy);
								}
							}
						}
					}
					else
					{
						// Non-dashed records store each clipped piece as its two endpoints.
						for (lineIndex = 0; lineIndex < clippedLines.Count; lineIndex++)
						{
							point = new DPoint();

							point.X = clippedLines[lineIndex].P1.X;

							point.Y = clippedLines[lineIndex].P1.Y;

							point.Z = 0;

							this.parsedLines.Add(point);

							point = new DPoint();

							point.X = clippedLines[lineIndex].P2.X;

							point.Y = clippedLines[lineIndex].P2.Y;

							point.Z = 0;

							this.parsedLines.Add(point);
						}
					}
				}
			}
			catch (Exception) { }
			finally
			{
				// Temporary collections are released whether or not generation finished, while
				// parsedLines keeps what was produced.
				clippedLines.Clear();

				this.hatchLines.Clear();

				dashPoints.Clear();

				intersections.Clear();

				clippedLines = null;

				this.hatchLines = null;

				dashPoints = null;

				intersections = null;
			}
		}
	}
}
