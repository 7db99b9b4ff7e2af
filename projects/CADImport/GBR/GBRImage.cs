using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using Parsing;

namespace CADImport.GBR
{
	/// <summary>
	/// Default colors are LightSkyBlue for dark polarity and Sienna for clear polarity. By default
	/// apertures are drawn, but not as hatch.
	/// </summary>
	public class GBRImage : CADImage
	{
		internal bool leadingZeroes;
		internal bool incrementalCoordinates;
		internal bool inchesMode;
		internal GBRDrawStatus programStatus;
		internal SortedList apertureList;
		internal Color darkPolarityColor;
		internal Color clearPolarityColor;
		internal bool aperturesAsHatch;
		internal bool aperturesDrawingMode;

		protected bool EnableAperturesDrawingMode
		{
			get
			{
				return aperturesDrawingMode;
			}
			set
			{
				aperturesDrawingMode = value;
			}
		}

		protected bool EnableAperturesAsHatch
		{
			get
			{
				return aperturesAsHatch;
			}
			set
			{
				aperturesAsHatch = value;
			}
		}

		public event EndGBRProgramEventHandler EndGBRProgram;

		/// <summary>
		/// Constructor.
		/// </summary>
		public GBRImage()
		{
			darkPolarityColor	= Color.LightSkyBlue;
			clearPolarityColor	= Color.Sienna;
			aperturesAsHatch	= false;
			aperturesDrawingMode	= true;
		}

		/// <summary>
		/// Get or set a plarity (dark) color.
		/// </summary>
		protected Color DarkPolarityColor
		{
			get
			{
				return darkPolarityColor;
			}
			set
			{
				darkPolarityColor = value;
			}
		}

		/// <summary>
		/// Get or set a plarity (clear) color.
		/// </summary>
		protected Color ClearPolarityColor
		{
			get
			{
				return clearPolarityColor;
			}
			set
			{
				clearPolarityColor = value;
			}
		}

		/// <summary>
		/// OnEndGBRProgram
		/// </summary> 
		public void OnEndGBRProgram( GBRDrawStatus status )
		{
			if( null != this.EndGBRProgram )
			{
				this.EndGBRProgram( status );
			}
		}

		/// <summary>
		/// Get GBRDrawStatus
		/// </summary> 
		protected GBRDrawStatus ProgramStatus
		{
			get
			{
				return ( this.programStatus );
			}
		}

		/// <summary>
		/// Get a varliable that indicates whether the inches mode is accepted.
		/// </summary>
		protected bool InchesMode
		{
			get
			{
				return inchesMode;
			}
		}

		/// <summary>
		/// Get a varliable that indicates whether the millimeters mode is accepted.
		/// </summary>
		protected bool MillimetersMode
		{
			get
			{
				return ( !inchesMode );
			}
		}

		/// <summary>
		/// Get a varliable that indicates whether the coordinate mode is
		/// incremental.
		/// </summary>
		protected bool IncrementalCoordinate
		{
			get
			{
				return incrementalCoordinates;
			}
		}

		/// <summary>
		/// Get a varliable that indicates whether the mode contains leading
		/// zeroes.
		/// </summary>
		protected bool LeadingZeroes
		{
			get
			{
				return leadingZeroes;
			}
		}

		/// <summary>
		/// Get a varliable that indicates whether the mode contains trailing
		/// zeroes.
		/// </summary>
		protected bool TrailingZeroes
		{
			get
			{
				return ( !leadingZeroes );
			}
		}

		/// <summary>
		/// Loads a CAD file from stream.
		/// </summary>
		/// <param name="str">Stream from which CAD data is loaded</param>
		public override void LoadFromStream( Stream str )
		{
			Encoding enc;
			// A code page of 0 selects the system default ANSI encoding; any other value is looked
			// up as a code page number.
			if( CADConverter.DefaultCodePage == 0x00 )
				enc = Encoding.Default;
			else
				enc = Encoding.GetEncoding( CADConverter.DefaultCodePage );
			
			StreamReader sr = new StreamReader( str, enc );

			GbrParser parser = new GbrParser( sr, this );
			if( CADImage.IsSupportingOurPlatformPath() )
			{
				// Set before parsing begins, so the parsed data is handled with the region flag
				// already on.
				this.UsedRegion_Changed = true;
			}

			try
			{
				parser.ParseCADData();
			}
			finally
			{
				// The region list is updated before extents are computed, after all parsed data is in
				// place - also when the parser stops at an error, so what was read before it shows.
				UpdateRegionList();
				GetExtents();
			}
		}

		public void DrawPoint( object sender )
		{
		}

		public void DrawArc( object sender )
		{
		}

		public void DrawLine( object sender )
		{
		}

		/// <summary>
		/// Aperture types other than these four fall through the switch and draw nothing.
		/// </summary>
		protected internal void DrawAperture(Aperture aper, DPoint loc, Brush brush)
		{
			switch( aper.type )
			{
				case ApertureType.Circle:
					DrawCircleAperture( aper.values, loc, brush );
					break;
				case ApertureType.Obround:
					DrawObroundAperture( aper.values, loc, brush );
					break;
				case ApertureType.Rectangle:
					DrawRectangleAperture( aper.values, loc, brush );
					break;
				case ApertureType.RegularPolygon:
					DrawPolygonAperture( aper.values, loc, brush );
					break;
			}
		}
		protected void DrawObroundAperture(ArrayList values, DPoint loc, Brush brush)
		{
			// A stadium: two straight sides and two half circles (bulge 1) across the shorter size.
			double w = Convert.ToDouble( values[0] ) / 2.0;
			double h = Convert.ToDouble( values[1] ) / 2.0;
			double r = Math.Min( w, h );
			double dx = w - r;
			double dy = h - r;
			DPoint[] pts;
			if( dx >= dy )
				pts = new DPoint[] { new DPoint( loc.X - dx, loc.Y - r, 0 ), new DPoint( loc.X + dx, loc.Y - r, 0 ),
					new DPoint( loc.X + dx, loc.Y + r, 0 ), new DPoint( loc.X - dx, loc.Y + r, 0 ) };
			else
				pts = new DPoint[] { new DPoint( loc.X + r, loc.Y - dy, 0 ), new DPoint( loc.X + r, loc.Y + dy, 0 ),
					new DPoint( loc.X - r, loc.Y + dy, 0 ), new DPoint( loc.X - r, loc.Y - dy, 0 ) };
			AddAperture( PolylineBoundary( pts, new float[] { 0f, 1f, 0f, 1f } ), values, 2, loc, brush, 2 * Math.Max( w, h ) );
		}
		protected void DrawPolygonAperture(ArrayList values, DPoint loc, Brush brush)
		{
			double r = Convert.ToDouble( values[0] ) / 2.0;
			int n = ( values.Count > 1 ) ? Convert.ToInt32( values[1] ) : 3;
			double rot = ( values.Count > 2 ) ? Convert.ToDouble( values[2] ) : 0.0;
			if( n < 3 )
				n = 3;
			DPoint[] pts = new DPoint[n];
			for( int i = 0; i < n; i++ )
			{
				double a = ( rot + 360.0 * i / n ) * Math.PI / 180.0;
				pts[i] = new DPoint( loc.X + r * Math.Cos( a ), loc.Y + r * Math.Sin( a ), 0 );
			}
			AddAperture( PolylineBoundary( pts, null ), values, 3, loc, brush, 2 * r );
		}
		protected void DrawRectangleAperture(ArrayList values, DPoint loc, Brush brush)
		{
			double w = Convert.ToDouble( values[0] ) / 2.0;
			double h = Convert.ToDouble( values[1] ) / 2.0;
			DPoint[] pts = new DPoint[] { new DPoint( loc.X - w, loc.Y - h, 0 ), new DPoint( loc.X + w, loc.Y - h, 0 ),
				new DPoint( loc.X + w, loc.Y + h, 0 ), new DPoint( loc.X - w, loc.Y + h, 0 ) };
			AddAperture( PolylineBoundary( pts, null ), values, 2, loc, brush, 2 * Math.Max( w, h ) );
		}
		protected void DrawCircleAperture(ArrayList values, DPoint loc, Brush brush)
		{
			double r = Convert.ToDouble( values[0] ) / 2.0;
			AddAperture( CircleBoundary( loc, r ), values, 1, loc, brush, 2 * r );
		}

		/// <summary>
		/// A closed boundary of one full circle.
		/// </summary>
		internal static CAD2DBoundaryList CircleBoundary( DPoint center, double radius )
		{
			CAD2DBoundaryList boundary = new CAD2DBoundaryList();
			boundary.boundaryFlags = 1;
			CAD2DArc arc = new CAD2DArc();
			arc.CenterPoint = new CAD2DPoint( center.X, center.Y );
			arc.Radius = radius;
			arc.StartParam = 0.0;
			arc.EndParam = 360.0;
			arc.CounterClockWise = true;
			boundary.Add( arc );
			return boundary;
		}

		/// <summary>
		/// A closed polyline boundary; bulges (may be null) belong to the segment that starts at the
		/// vertex of the same index.
		/// </summary>
		internal static CAD2DBoundaryList PolylineBoundary( DPoint[] pts, float[] bulges )
		{
			CAD2DBoundaryList boundary = new CAD2DBoundaryList();
			boundary.boundaryFlags = 7;
			CAD2DPolyline poly = new CAD2DPolyline();
			for( int i = 0; i < pts.Length; i++ )
			{
				poly.AddVertex( new CAD2DPoint( pts[i].X, pts[i].Y ) );
				if( bulges != null )
					poly.AddBulge( bulges[i] );
			}
			poly.Closed = true;
			boundary.Add( poly );
			return boundary;
		}

		/// <summary>
		/// Makes the flash of an aperture: its outline, less the round hole that the modifier at
		/// holeIndex gives (if any), filled with the brush color - or, when apertures are drawn as
		/// hatch, hatched with 45 degree lines, eight across the aperture size.
		/// </summary>
		private void AddAperture( CAD2DBoundaryList outline, ArrayList values, int holeIndex, DPoint loc, Brush brush, double size )
		{
			CADCurvePolygon polygon;
			if( aperturesAsHatch && size > 0 )
			{
				CADHatch hatch = new CADHatch();
				HatchPatternData pattern = new HatchPatternData();
				double step = size / 8.0;
				pattern.baseP = loc;
				pattern.lineAngle = 45f;
				pattern.offset = new DPoint( -step * Math.Sqrt( 0.5 ), step * Math.Sqrt( 0.5 ), 0 );
				hatch.HatchPatternData.Add( pattern );
				polygon = hatch;
			}
			else
				polygon = new CADCurvePolygon();
			polygon.BoundaryData.Add( outline );
			if( values.Count > holeIndex && Convert.ToDouble( values[holeIndex] ) > 0 )
				polygon.BoundaryData.Add( CircleBoundary( loc, Convert.ToDouble( values[holeIndex] ) / 2.0 ) );
			SolidBrush solid = brush as SolidBrush;
			AddGerberEntity( polygon, ( solid != null ) ? solid.Color : darkPolarityColor );
		}

		/// <summary>
		/// Adds an entity made from the Gerber data to the drawing, in the given color, on the
		/// current layer (the header's layer name, which %LN sets).
		/// </summary>
		internal void AddGerberEntity( CADEntity entity, Color color )
		{
			entity.Color = color;
			entity.Layer = Converter.LayerByName( Converter.HeadStruct.layer );
			Converter.OnCreate( entity );
			Converter.Loads( entity );
			Converter.GetSection( CADImport.FaceModule.ConvSection.Entities ).AddEntity( entity );
		}
	}
}
