namespace CADImport
{
  using System;
  using CADImport.FaceModule;

  /// <summary>
  /// CAD2DCurve class.
  /// <para><b>2D</b></para>
  /// </summary>
  [Serializable]
  public abstract class CAD2DCurve : ICloneable, IDisposable
  {
    /// <summary>
    ///		Method that interface ICloneable uses.
    /// </summary>
    public abstract object Clone();

    /// <summary>
    ///	Returns the count of CAD2DPoint instances for this curve.
    /// </summary>
    internal virtual int Count
    {
      // Zero means the base curve has no sampled points. Subclasses override this with their own
      // fixed counts.
      get
      {
        return(0);
      }
    }
    /// <summary>
    ///	Assigns the ending point for this curve.
    /// </summary>
    public virtual CAD2DPoint EndPoint
    {
      // The base getter always returns CAD2DPoint.Empty and the base setter discards the value.
      // CAD2DArc overrides only the getters, so assigning StartPoint or EndPoint on an arc has no
      // effect.
      get
      {
        return(CAD2DPoint.Empty);
      }
      set
      {
      }
    }
    /// <summary>
    ///	Geometry edge type.
    /// </summary>
    internal virtual byte EdgeType
    {
      get
      {
        return(255);
      }
    }
    /// <summary>
    ///	Gets a value at the specified index on this curve.
    /// </summary>
    internal virtual CAD2DPoint GetPointAt(int index)
    {
      return(new CAD2DPoint());
    }
    /// <summary>
    ///	Assigns the starting point for this curve.
    /// </summary>
    public virtual CAD2DPoint StartPoint
    {
      get
      {
        return(CAD2DPoint.Empty);
      }
      set
      {
      }
    }
    /// <summary>
    ///	Assign some properties from given source.
    /// </summary>
    internal virtual void CopyFrom(CAD2DCurve source)
    {
    }
    /// <summary>
    ///	Clears the calculated points.
    /// </summary>
    internal virtual void ClearCachedPoints()
    {
    }
    /// <summary>
    ///	Calculates the points of this curve.
    /// </summary>
    internal virtual void BuildPoints()
    {
    }
    /// <summary>
    ///	Resets the calculated points.
    /// </summary>
    internal virtual void ResetPoints()
    {
    }
    /// <summary>
    ///	Dispose.
    /// </summary>
    public virtual void Dispose()
    {
    }
  }

  /// <summary>
  /// CAD2DArc class.
  /// <para><b>2D</b></para>
  /// </summary>
  [Serializable]
  public class CAD2DArc : CAD2DCurve
  {
    private CAD2DPoint center;
    private double endParam;
    /// <summary>
    /// Bit 0 holds CounterClockWise and bit 1 holds IsAngleInParam, which CAD2DEllipse uses. Each
    /// setter masks only its own bit.
    /// </summary>
    internal byte arcFlags;
    /// <summary>
    /// This is null until BuildPoints runs. StartPoint, EndPoint and GetPointAt index into it
    /// without a null check, so BuildPoints must be called first.
    /// </summary>
    private CADCollection<CAD2DPoint> points;
    internal double arcRadius;
    private double startParam;

    /// <summary>
    ///	Dispose.
    /// </summary>
    public override void Dispose()
    {
      CADConst.DisposeObject(points);
      points = null;
    }

    /// <summary>
    ///	Constructs a new CAD2DArc instance.
    /// </summary>
    public CAD2DArc()
    {
      points = null;
    }

    /// <summary>
    ///	Resets the calculated points.
    /// </summary>
    internal override void ResetPoints()
    {
      ClearCachedPoints();
    }

    /// <summary>
    ///	Coordinates of the center point.
    /// </summary>
    public CAD2DPoint CenterPoint
    {
      get
      {
        return(center);
      }
      set
      {
        center = value;
      }
    }
    /// <summary>
    ///	Ending parameter of the arc.
    /// </summary>
    public double EndParam
    {
      get
      {
        return(endParam);
      }
      set
      {
        endParam = value;
      }
    }
    /// <summary>
    ///	Arc radius.
    /// </summary>
    public double Radius
    {
      get
      {
        return(arcRadius);
      }
      set
      {
        arcRadius = value;
      }
    }
    /// <summary>
    ///	Starting parameter of the arc.
    /// </summary>
    public double StartParam
    {
      get
      {
        return(startParam);
      }
      set
      {
        startParam = value;
      }
    }
    /// <summary>
    ///	Returns the count of CAD2DPoint instances for this CAD2DArc.
    ///	<para> This is implementation of abstract class CAD2DCurve.</para>
    /// </summary>
    internal override int Count
    {
      get
      {
        // This is a fixed sample count. BuildPoints spaces the samples (Count - 1) = 46 steps
        // apart, so index 0 is the start angle and index 46 is the end angle.
        return(47);
      }
    }
    /// <summary>
    /// Counterclockwise of revolution.
    /// </summary>
    public bool CounterClockWise
    {
      get
      {
        return((arcFlags & 0x01) != 0);
      }
      set
      {
        // Mask 0xfe clears only bit 0, so the ellipse bit survives. For example, flags 0x02 set to
        // true give 0x03.
        arcFlags = (byte)((arcFlags & 0xfe) | Convert.ToByte(value));
      }
    }
    /// <summary>
    ///	Gets the ending point for this CAD2DArc.
    ///	<para> This is implementation of abstract class CAD2DCurve.</para>
    /// </summary>
    public override CAD2DPoint EndPoint
    {
      get
      {
        return(points[Count - 1]);
      }
    }
    /// <summary>
    ///	Geometry edge type.
    ///	<para> This is implementation of abstract class CAD2DCurve.</para>
    /// </summary>
    internal override byte EdgeType
    {
      get
      {
        return(2);
      }
    }
    /// <summary>
    ///	Transforms an angle with some method.
    /// </summary>
    internal virtual double NormalizeParam(double angle)
    {
      // This is the identity for a circular arc. CAD2DEllipse overrides it to turn angles into
      // ellipse parameters.
      return(angle);
    }
    /// <summary>
    ///	Gets a value at the specified index on this CAD2DArc.
    ///	<para> This is implementation of abstract class CAD2DCurve.</para>
    /// </summary>
    internal override CAD2DPoint GetPointAt(int index)
    {
      return(points[index]);
    }
    /// <summary>
    ///	Gets the starting point for this CAD2DArc.
    ///	<para> This is implementation of abstract class CAD2DCurve.</para>
    /// </summary>
    public override CAD2DPoint StartPoint
    {
      get
      {
        return(points[0]);
      }
    }
    /// <summary>
    ///	Assign some properties from given source.
    /// </summary>
    internal override void CopyFrom(CAD2DCurve source)
    {
      // The source must be a CAD2DArc or a subclass; any other curve gives null here and the next
      // line throws. Cached points are not copied.
      CAD2DArc s = (source as CAD2DArc);
      center = s.CenterPoint;
      arcFlags = s.arcFlags;
      endParam = s.endParam;
      arcRadius = s.arcRadius;
      startParam = s.startParam;
    }

    /// <summary>
    ///	Clears the calculated points.
    /// </summary>
    internal override void ClearCachedPoints()
    {
      if (points != null)
        points.Clear();
    }

    /// <summary>
    ///	Retrieves elements of this CAD2DArc.
    /// </summary>
    internal virtual void GetAxisParams(out double a, out double b, out double c, out double d)
    {
      // For a circle both semi-axes equal the radius, with rotation sine 0 and cosine 1, so no
      // rotation is applied.
      a = arcRadius; b = arcRadius; c = 0; d = 1;
    }

    /// <summary>
    ///	Calculates the points of this arc.
    /// </summary>
    internal override void BuildPoints()
    {
      ClearCachedPoints();
      points = new CADCollection<CAD2DPoint>(Count);
      // The names are crossed: sP holds the end parameter and eP holds the start. For clockwise
      // arcs both are negated and exchanged below.
      double sP = endParam;
      double eP = startParam;
      double aX, aY, c, s, t, l, temp, deltaParam, currParam, uLimit;
      double vD = 1d;
      double zero = 0.0;
      if (!CounterClockWise)
      {
        temp = sP; sP = -eP; eP = -temp;
      }
      // Truncate keeps the sign, so results lie in (-360, 360). For example, 400 becomes 40 and
      // -450 becomes -90.
      eP -= Math.Truncate(eP / 360.0) * 360.0;
      sP -= Math.Truncate(sP / 360.0) * 360.0;
      GetAxisParams(out aX, out aY, out c, out s);
      // This runs after the 360 reduction and before the sweep comparison, so for an ellipse the
      // comparison sees parameters rather than angles.
      eP = NormalizeParam(eP);
      sP = NormalizeParam(sP);
      // This forces a positive sweep. Start 90 and end 30 give end 390, a 300-degree sweep; equal
      // values give a full 360-degree circle.
      if (sP <= eP)
        sP += 360.0;
      uLimit = Count;
      eP *= Math.PI / 180.0;
      sP *= Math.PI / 180.0;
      // This is the angular step in radians. For example, a 60-degree sweep gives about 1.30
      // degrees per step.
      temp = (sP - eP) / (uLimit - 1);
      // Clockwise arcs walk down from sP; counterclockwise arcs walk up from eP.
      if (!CounterClockWise)
      {
        vD = -1.0; zero = sP;
      }
      else
        zero = eP;
      for (int count = 0; count <= uLimit; count++)
      {
        t = Math.Sin(zero);
        l = Math.Cos(zero);
        zero += vD * temp;
        currParam = aX * l;
        deltaParam = aY * t;
        // This rotates the axis-aligned point (aX cos, aY sin) by the axis angle; s holds its
        // cosine and c holds its sine.
        points.Add(new CAD2DPoint(center.X + currParam * s - deltaParam * c, center.Y + currParam * c + deltaParam * s));
      }
    }
    
    /// <summary>
    ///	Method that interface ICloneable uses.
    /// </summary>
    public override object Clone()
    {
      CAD2DArc curve = new CAD2DArc();
      curve.CopyFrom(this);
      // Points are cloned only when already built; otherwise the copy also needs BuildPoints.
      if (points != null)
        curve.points = (CADCollection<CAD2DPoint>)points.Clone();
      return(curve);
    }
  }

  /// <summary>
  /// CAD2DEllipse class.
  /// <para><b>2D</b></para>
  /// </summary>
  [Serializable]
  public class CAD2DEllipse : CAD2DArc
  {
    /// <summary>
    /// This is the vector from the center to the major axis end. Its length is the major semi-axis
    /// and its direction is the ellipse rotation.
    /// </summary>
    internal CAD2DPoint majorAxisPoint;

    /// <summary>
    ///	Major axis end point.
    /// </summary>
    public CAD2DPoint MajorPoint
    {
      get
      {
        return(majorAxisPoint);
      }
      set
      {
        majorAxisPoint = value;
      }
    }

    /// <summary>
    ///	Constructs a new CAD2DEllipse instance.
    /// </summary>
    public CAD2DEllipse() : base()
    {
      // New ellipses treat StartParam and EndParam as angles, which NormalizeParam converts to
      // parameters.
      IsAngleInParam = true;
    }

    /// <summary>
    ///	Geometry edge type.
    ///	<para> This is implementation of abstract method EdgeType in CAD2DCurve.</para>
    /// </summary>
    internal override byte EdgeType
    {
      get
      {
        return(3);
      }
    }
    /// <summary>
    /// Is angle?
    /// </summary>
    public bool IsAngleInParam
    {
      get
      {
        return((arcFlags & 0x02) != 0);
      }
      set
      {
        // This touches bit 1 only; mask 0xfd preserves the CounterClockWise bit.
        arcFlags = (byte)((arcFlags & 0xfd) | Convert.ToByte(value) << 1);
      }
    }

    /// <summary>
    ///	Method that interface ICloneable uses.
    /// </summary>
    public override object Clone()
    {
      // Cached points are not copied here, so call BuildPoints on the clone before reading points.
      CAD2DEllipse curve = new CAD2DEllipse();
      curve.CopyFrom(this);
      curve.majorAxisPoint = majorAxisPoint;
      return(curve);
    }

    /// <summary>
    ///	Transforms an angle with some method.
    /// </summary>
    internal override double NormalizeParam(double angle)
    {
      double a, b, c;
      if (IsAngleInParam)
      {
        b = CADMath.Radian(angle);
        a = Math.Sin(b);
        c = Math.Cos(b);
        // Near 90 or 270 degrees the tangent is unbounded, so the angle is kept unchanged.
        if (Math.Abs(c) > 1E-6)
        {
          // The tangent divided by the axis ratio gives the parameter. For example, ratio 0.5 and
          // 45 degrees give atan(2), about 63.43 degrees.
          double angle1 = a / c;
          b = CADMath.Abs(Math.Atan(angle1 / arcRadius)) * 180.0 / Math.PI;
          // The key is 2·(sin < 0) + (cos < 0). Keys 1 and 3, where the cosine is negative, add
          // 180 and wrap into [0, 360).
          switch (((Convert.ToInt32((a < 0.0))) << 1) + Convert.ToInt32((c < 0.0)))
          {
            case 1:
            case 3:
            {
              b += 180d; b -= 360 * Math.Floor(b / 360);
            }
            break;
          }
        }
        else
          b = angle;
      }
      else
        b = angle;
      return(b);
    }

    /// <summary>
    ///	Assign properies from given source.
    /// </summary>
    internal override void CopyFrom(CAD2DCurve source)
    {
      base.CopyFrom(source);
      majorAxisPoint = (source as CAD2DEllipse).majorAxisPoint;
    }

    /// <summary>
    ///	Retrieves elements of the ellipse.
    /// </summary>
    internal override void GetAxisParams(out double a, out double b, out double c, out double d)
    {
      a = Math.Sqrt(CADMath.Sqr(majorAxisPoint.X) + CADMath.Sqr(majorAxisPoint.Y)); 
      // For an ellipse arcRadius is the minor/major ratio. For example, major 10 and ratio 0.5
      // give a minor semi-axis of 5.
      b = a * arcRadius;
      double angle = Math.Atan2(majorAxisPoint.Y, majorAxisPoint.X);
      c = Math.Sin(angle);
      d = Math.Cos(angle);
    }
  }

  /// <summary>
  /// CAD2DLine class.
  /// <para><b>2D</b></para>
  /// </summary>
  [Serializable]
  public class CAD2DLine : CAD2DCurve
  {
    /// <summary>Ending point.</summary>
    private CAD2DPoint endPoint;
    /// <summary>Starting point.</summary>
    private CAD2DPoint startPoint;
    /// <summary>
    ///	Returns the count of CAD2DPoint instances for this CAD2DLine.
    ///	<para> This is implementation of abstract class CAD2DCurve.</para>
    /// </summary>
    internal override int Count
    {
      get
      {
        return(2);
      }
    }
    /// <summary>
    ///	Geometry edge type.
    ///	<para> This is implementation of abstract method EdgeType in CAD2DCurve.</para>
    /// </summary>
    internal override byte EdgeType
    {
      get
      {
        return(1);
      }
    }
    /// <summary>
    ///	Gets the ending point for this CAD2DLine.
    ///	<para> This is implementation of abstract class CAD2DCurve.</para>
    /// </summary>
    public override CAD2DPoint EndPoint
    {
      get
      {
        return(endPoint);
      }
      set
      {
        endPoint = value;
      }
    }

    /// <summary>
    ///	Gets the starting point for this CAD2DLine.
    ///	<para> This is implementation of abstract class CAD2DCurve.</para>
    /// </summary>
    public override CAD2DPoint StartPoint
    {
      get
      {
        return(startPoint);
      }
      set
      {
        startPoint = value;
      }
    }

    /// <summary>
    ///	Gets a value at the specified index on this CAD2DLine.
    ///	<para> This is implementation of abstract class CAD2DCurve.</para>
    /// </summary>
    internal override CAD2DPoint GetPointAt(int index)
    {
      // Any index other than 0 returns the end point.
      if (index == 0)
        return(startPoint);
      return(endPoint);
    }
    /// <summary>
    ///	Assign properties from given source.
    ///	<para> This is implementation of abstract method CopyFrom in CAD2DCurve.</para>
    /// </summary>
    internal override void CopyFrom(CAD2DCurve source)
    {
      CAD2DLine entity = source as CAD2DLine;
      endPoint = entity.endPoint;
      startPoint = entity.startPoint;
    }
    /// <summary>
    ///	Method that interface ICloneable uses.
    /// </summary>
    public override object Clone()
    {
      CAD2DLine curve = new CAD2DLine();
      curve.CopyFrom(this);
      return(curve);
    }
    /// <summary>
    ///	Constructs a new CAD2DLine instance.
    /// </summary>
    public CAD2DLine()
    {
    }
  }
}
