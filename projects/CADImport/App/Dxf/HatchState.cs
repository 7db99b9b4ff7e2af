/*
 * Reads a HATCH in three phases. Before group 91, pairs go to the EntityState slots. During the
 * paths, a shared BoundaryState turns them into CAD2DBoundaryList entries. After the paths, the
 * pattern lines are collected, and pairs left over reach base.ReadCode. Apply names the hatch,
 * copies the paths and chooses a solid or pattern style.
 */
using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ShapeState, so its defaults match EntityState.
    /// </summary>
    internal class HatchState : ShapeState
    {
        // Constructors
        public HatchState()
        {
        }

        /// <summary>
        /// One BoundaryState serves all paths, so its Loops count grows across them and shows when
        /// pathCount paths are done.
        /// </summary>
        private BoundaryState boundary = new BoundaryState();
        private CADImport.CADCollection<CADImport.CAD2DBoundaryList> paths = new CADImport.CADCollection<CADImport.CAD2DBoundaryList>();
        private CADImport.CADCollection<CADImport.HatchPatternData> lines = new CADImport.CADCollection<CADImport.HatchPatternData>();
        private CADImport.HatchPatternData line;
        /// <summary>0 before the paths (91), 1 in the paths, 2 after them (pattern, seeds).</summary>
        private int phase;
        private int pathCount;

        /// <summary>
        /// A HATCH: pattern name 2, solid fill 70, path count 91 and the paths (BoundaryState),
        /// then style 75, pattern type 76, angle 52, scale 41 and the pattern lines (53 angle,
        /// 43/44 base point, 45/46 offset, 79 dash count, 49 dashes).
        /// </summary>
        internal override void ReadCode(DxfReader r)
        {
            int code = r.Code;
            if (phase == 0 && code == 91)
            {
                pathCount = r.IntValue;
                // A count of 0 skips straight to the pattern phase.
                phase = pathCount > 0 ? 1 : 2;
                return;
            }
            // Source-object pairs 97 and 330 are dropped. Any pair that neither ReadPath nor the
            // phase-ending codes 75, 76 and 98 claim is dropped too, so nothing from inside the
            // paths reaches base.ReadCode.
            if (phase == 1)
            {
                if (code == 92)
                {
                    // Example: with pathCount 2, the first two 92s start paths (Loops 1, then 2).
                    // A third 92 finds Loops 2 ≥ 2, ends the paths and falls through to the base
                    // slots.
                    if (boundary.Loops >= pathCount)
                        phase = 2;
                    else
                    {
                        boundary.ReadPath(r);
                        // Each 92 makes a new list inside boundary, so the list is taken here,
                        // right after that 92.
                        paths.Add(boundary.Boundary);
                        return;
                    }
                }
                else if (code == 97 || code == 330)
                    return;
                else if (code == 75 && boundary.Loops >= pathCount)
                    phase = 2;
                else if (boundary.ReadPath(r))
                    return;
                else if (code == 75 || code == 76 || code == 98)
                    phase = 2;
                else
                    return;
            }
            if (phase == 2)
            {
                switch (code)
                {
                    case 53:
                        line = new CADImport.HatchPatternData();
                        line.lineAngle = r.FloatValue;
                        line.lines = new CADImport.CADCollection<double>();
                        lines.Add(line);
                        return;
                    // Pattern values read before any 53 break out of the switch and land in the
                    // base slots instead.
                    case 43: if (line != null) { line.baseP.X = r.DoubleValue; return; } break;
                    case 44: if (line != null) { line.baseP.Y = r.DoubleValue; return; } break;
                    case 45: if (line != null) { line.offset.X = r.DoubleValue; return; } break;
                    case 46: if (line != null) { line.offset.Y = r.DoubleValue; return; } break;
                    case 79: if (line != null) { line.dashNum = r.IntValue; line.isDash = r.IntValue > 0; return; } break;
                    case 49: if (line != null) { line.lines.Add(r.DoubleValue); return; } break;
                    // Seed point X and Y are dropped here. Pairs 10/20/30 read before group 91
                    // reach base and fill Points[0], which Apply uses as the elevation point.
                    case 10:
                    case 20:
                        // Seed points.
                        return;
                }
            }
            base.ReadCode(r);
        }

        internal override CADEntity CreateEntity()
        {
            return new CADHatch();
        }

        internal override void Apply(DxfReader r)
        {
            CADHatch hatch = Entity as CADHatch;
            if (hatch == null)
                return;
            string name = Str(2).Trim();
            // Solid fill flag 1 or a blank pattern name gives SOLID.
            if (Ints[10] == 1 || name == string.Empty)
                name = "SOLID";
            hatch.HatchName = name;
            hatch.Elevation = Points[0];
            hatch.Extrusion = Position;
            for (int i = 0; i < paths.Count; i++)
                hatch.BoundaryData.Add(paths[i]);
            // The pattern style needs both a non-solid fill and at least one pattern line;
            // otherwise the hatch is solid.
            if (Ints[10] != 1 && lines.Count > 0)
            {
                hatch.HatchStyle = CADHatchStyle.PatternData;
                for (int i = 0; i < lines.Count; i++)
                    hatch.HatchPatternData.Add(lines[i]);
            }
            else
                hatch.HatchStyle = CADHatchStyle.Solid;
        }
    }
}
