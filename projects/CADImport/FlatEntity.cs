using System;
using System.Drawing;

namespace CADImport
   {
   /// <summary>
   /// Stores 2D points as consecutive float X/Y pairs in points, with strip sizes in counts. Z is
   /// never stored.
   /// </summary>
   [Serializable]
   public class FlatEntity : CADPlotEntity
      {
      /// <summary>
      /// Starts as BadRect and grows by Union as subclasses add contours.
      /// </summary>
      internal DRect Bounds = DRect.BadRect;
      private CADCollection<float> points = new CADCollection<float>();
      private CADCollection<int> counts = new CADCollection<int>();
      private Color entityColor;
      private double entityLineWeight;

      /// <summary>
      /// Deallocate all embedded objects.
      /// </summary>
      public override void Dispose()
         {
         CADConst.DisposeObject(points);
         CADConst.DisposeObject(counts);
         points = null;
         counts = null;
         base.Dispose();
         }

      /// <summary>
      /// Assigns an entity to this.
      /// </summary>
      /// <param name="source">
      /// Entity, source containing the assigned data.
      /// </param>
      public override void AssignEntity(CADEntity source)
         {
         base.AssignEntity(source);
         if (source is FlatEntity)
            {
            FlatEntity flatSource = source as FlatEntity;
            // Cloned rather than shared, so later Add calls on either entity leave the other's
            // data unchanged.
            this.counts = (CADCollection<int>)flatSource.counts.Clone();
            this.points = (CADCollection<float>)flatSource.points.Clone();
            this.entityColor = flatSource.entityColor;
            this.Bounds = flatSource.Bounds;
            }
         }

      /// <summary>
      /// Returns the point with the specified index.
      /// </summary>
      /// <param name="index">
      /// Index of required point.
      /// </param>
      /// <returns>
      /// DPoint in the collection. DPoint members.
      /// </returns>
      public DPoint GetXY(int index)
         {
         //NOTE! Z is set to zero!
         DPoint Value;
         Value = new DPoint();
         // Point n lives at floats 2n and 2n+1, so point 3 reads indexes 6 and 7.
         index += index;
         Value.X = points[index];
         Value.Y = points[index + 1];
         Value.Z = 0;
         return Value;
         }

      /// <summary>
      /// Get or sets the lineweight with by-block or by-layer override.
      /// </summary>
      public override double LineWeight
         {
         get
            {
            return this.entityLineWeight;
            }
         set
            {
            this.entityLineWeight = value;
            }
         }

      /// <summary>
      /// Defines thickness for base property.
      /// </summary>
      internal override double Thickness
         {
         get
            {
            return entityLineWeight;
            }
         set
            {
            base.Thickness = value;
            }
         }

      /// <summary>
      /// Sets the point with the specified index.
      /// </summary>
      /// <param name="index">
      /// Index of point.
      /// </param>
      /// <param name="val">
      /// DPoint member.
      /// </param>
      public void SetXY(int index, DPoint val)
         {
         index += index;
         // Coordinates are narrowed to float, so values beyond about seven significant digits lose
         // precision.
         points[index] = (float)val.X;
         points[index + 1] = (float)val.Y;
         }

      /// <summary>
      /// Gets storage box of the entity.
      /// </summary>
      public override DRect Box
         {
         get
            {
            return Bounds;
            }
         }

      /// <summary>
      /// Gets and sets RGB color.
      /// </summary>
      public override Color Color
         {
         get
            {
            return entityColor;
            }
         set
            {
            entityColor = value;
            }
         }

      /// <summary>
      /// Returns points pairs count.
      /// </summary>
      public int PCount()
         {
         // Two floats per point, so 10 stored floats give 5 points.
         return (points.Count >> 1);
         }

      /// <summary>
      /// Gets points collection.
      /// </summary>
      public CADCollection<float> Points
         {
         get
            {
            return points;
            }
         }

      /// <summary>
      /// Gets strips count.
      /// </summary>
      public CADCollection<int> Counts
         {
         get
            {
            return counts;
            }
         }

      /// <summary>
      /// Flat entity type.
      /// </summary>
      public override EntityType EntType
         {
         get
            {
            return EntityType.FlatEntity;
            }
         }

      /// <summary>
      /// Sets handle to any entity.
      /// </summary>
      /// <param name="handle">
      /// Handle value.
      /// </param>
      protected override void SetHandle(ulong handle)
         {
         }
      }
   }
