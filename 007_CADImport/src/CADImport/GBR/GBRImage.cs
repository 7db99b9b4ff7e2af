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

			parser.ParseCADData();
			// The region list is updated before extents are computed, after all parsed data is in
			// place.
			UpdateRegionList();
			GetExtents();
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
		protected void DrawAperture(Aperture aper, DPoint loc, Brush brush)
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
		}
		protected void DrawPolygonAperture(ArrayList values, DPoint loc, Brush brush)
		{
		}
		protected void DrawRectangleAperture(ArrayList values, DPoint loc, Brush brush)
		{
		}
		protected void DrawCircleAperture(ArrayList values, DPoint loc, Brush brush)
		{
		}
	}
}
