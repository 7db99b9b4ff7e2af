/*
 * Stores a SortedList as text and reads it back. The file holds a fixed header line, a blank line,
 * then one key=value line per entry. Loading returns null when the file is missing or the header
 * differs, otherwise the parsed list.
 */
namespace CADImport.FaceModule
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;

	public class SaveSettings
	{
		private string fileName;

		private readonly string sPrefix = "#CADImport .Net file of settings";

		public SaveSettings( string aName )
		{
			this.fileName = aName;
		}
		public void SaveOptions( SortedList sr1 )
		{

			// Overwrites rather than appends, using the system ANSI code page, which LoadOptions
			// reads with too.
			StreamWriter sw = new StreamWriter(this.fileName, false, Encoding.Default );

			sw.WriteLine( sPrefix );
			sw.WriteLine();
			for ( int i = 0 ; i < sr1.Count ; i++ )
			{
				sw.Write( sr1.GetKeyList()[i] + "=" );
				sw.Write( sr1.GetValueList()[i] );
				sw.WriteLine();
			}
			sw.Close();
		}
		public SortedList LoadOptions()
		{
			if ( !File.Exists( this.fileName ) ) 
			{				
				// A missing file gives null, not an empty list.
				return null;
			}
			StreamReader sr = new StreamReader( this.fileName , Encoding.Default );
			string s;
			s = sr.ReadLine();
			if ( s != sPrefix )
			{
				MessageBox.Show( "Error in to file settings" );
				sr.Close();
				return null;
			}
			int i;
			SortedList sl = new SortedList();
			while ( true )
			{
				s = sr.ReadLine();
				if ( s == null ) 
				{
					break;
				}
				// Lines without '=', such as the blank line after the header, are skipped. The
				// split is at the first '=', so key "a" with value "b=c" round-trips.
				i = s.IndexOf( "=" );
				if ( i != -1 )
				{					
					string label = s.Substring( 0 , i );
					string val = s.Substring( i + 1 , s.Length - i - 1 );
					if ( sl.ContainsKey( label ) ) 
					{
						// For a duplicate key the first value is kept and a message is shown.
						MessageBox.Show( "Error in lng file:" + this.fileName + " [" + label + "]" );
					}
					else
					{						
						sl.Add( label , val );
					}
				}				
			}
			sr.Close();
			return sl;
		}
	}
}
