/*
 * Holds fixed PDF 1.4 text, set once in the static constructor: header lines for catalog object 1
 * and page tree object 2 up to its kids, and trailer lines.
 */
using System;


namespace ExportContracts
{
	/// <summary>
	/// Summary description for PDf_dico.
	/// </summary>
	internal  abstract class PdfTemplate
	{
		public static readonly string[] HeaderLines;
		public static readonly string[] TrailerLines;
		static PdfTemplate()
		{
			HeaderLines = new string[] 
			{
				"%PDF-1.4", 
				"1 0 obj",
				"<< /Type /Catalog",
				"/Pages 2 0 R" ,
				">>",
				"endobj",
				"2 0 obj",
				"<< /Type /Pages",
				"/Kids"
			};
			TrailerLines = new string[] 
			{
				"trailer"
				,""
				,"/Root 1 0 R"
				,"/Info 3 0 R"
				,">>" 
				,"startxref" 
				,""
				,"%%EOF"
			};
		}
	}
}
