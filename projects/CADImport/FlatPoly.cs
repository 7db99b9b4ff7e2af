using System;

namespace CADImport
   {
   /// <summary>
   /// Polyline lines.
   /// </summary>
   [Serializable]
   public class FlatPoly : FlatEntity
      {
      private double width;
      /// <summary>
      /// Polyline width, if IsWide property defined.
      /// </summary>
      public double Width
         {
         get
            {
            return width;
            }
         set
            {
            width = value;
            }
         }

      /// <summary>
      /// Defines the thickness.
      /// </summary>
      internal override double Thickness
         {
         get
            {
            return width;
            }
         // Assignments through Thickness are dropped; it always reads Width.
         set
            {
            }
         }

      /// <summary>
      /// Defines whether the polyline can be encompassed in the flat polyline.
      /// </summary>
      /// <param name="p">
      /// Polyline.
      /// </param>
      /// <returns>
      /// True if accepts the polyline.
      /// </returns>
      public bool Accepts(CADPolylineBase p)
         {
         // The point-count limit is checked first. Color and line weight are compared only once
         // points exist, because the first Add adopts them.
         bool FResult = PCount() + p.DottedSingPoints.Count < 16384;
         if (FResult && Points.Count > 0)
            FResult = Color == p.Color && LineWeight == p.LineWeight;
         return FResult;
         }

      /// <summary>
      /// Adds a polyline to this.
      /// </summary>
      /// <param name="p">
      /// Polyline.
      /// </param>
      public void Add(CADPolylineBase p)
         {
         if (Points.Count == 0)
            {
            Color = p.Color;
            LineWeight = p.LineWeight;
            Layer = p.Layer;
            }
         Bounds.Union(p.pointsBox);
         int i = p.DottedSingPoints.Count; // count
         for (int FIndex = 0; FIndex < i; FIndex++)
            {
            Points.Add((float)p.DottedSingPoints[FIndex].X);
            Points.Add((float)p.DottedSingPoints[FIndex].Y);
            }
         // A closed polyline repeats its first point, so the strip returns to its start. For
         // example, 4 points become 5.
         if (p.Closed)
            {
            Points.Add((float)p.DottedSingPoints[0].X);
            Points.Add((float)p.DottedSingPoints[0].Y);
            i++;
            }
         // One Counts entry per polyline: the number of points in its strip.
         Counts.Add(i);
         }

      /// <summary>
      /// Polyline entity type.
      /// </summary>
      public override EntityType EntType
         {
         get
            {
            return EntityType.FlatPoly;
            }
         }
      /// <summary>
      /// Default class constructor.
      /// </summary>
      public FlatPoly()
         : base()
         {
         }
      }
   }
