using System;

namespace CADImport
   {
   /// <summary>
   /// Hatch contours, optimized for reduce storage requirements.
   /// </summary>
   [Serializable]
   public class FlatHatch : FlatEntity
      {
      /// <summary>
      /// Defines whether the hatch can be encompassed in the flat hatch.
      /// </summary>
      /// <param name="p">
      /// Hatch to check.
      /// </param>
      /// <returns>
      /// True if accepts the hatch.
      /// </returns>
      public bool Accepts(CADPolyPolygon p)
         {
         // Accepts only the same color, and only while current Counts entries plus the new
         // boundaries stay within 4096.
         return Color == p.Color && Counts.Count + p.boundaries.Count <= 4096;
         }

      /// <summary>
      /// Adds a hatch contour to this.
      /// </summary>
      /// <param name="p">
      /// Hatch to add.
      /// </param>
      public void Add(CADPolyPolygon p)
         {
         int FIndex = 0;
         // The first polygon added sets the color for the whole entity.
         if (Counts.Count == 0)
            Color = p.Color;
         for (int r = 0; r < p.boundaries.Count; r++)
            {
            CADCollection<CAD2DPoint> l = p.boundaries[r];
            if (l.Count > 0)
               ++FIndex;
            }
         // Per polygon, Counts gets the number of non-empty boundaries, then each boundary's size,
         // then their total. Boundaries of 4, 0 and 3 points add 2, 4, 3 and 7.
         Counts.Add(FIndex);

         FIndex = 0;
         Bounds.Union(p.box);
         for (int i = 0; i < p.boundaries.Count; i++)
            {
            CADCollection<CAD2DPoint> l= p.boundaries[i];
            if (l.Count != 0)
               {
               Counts.Add(l.Count);
               for (int j = 0; j < l.Count; j++)
                  {
                  CAD2DPoint Value = l[j];
                  Points.Add((float)Value.X);
                  Points.Add((float)Value.Y);
                  ++FIndex;
                  }
               }
            }
         Counts.Add(FIndex);
         }

      /// <summary>
      /// Hatch entity type.
      /// </summary>
      public override EntityType EntType
         {
         get
            {
            return EntityType.FlatHatch;
            }
         }
      /// <summary>
      /// Default class constructor.
      /// </summary>
      public FlatHatch()
         : base()
         {
         }
      }
   }
