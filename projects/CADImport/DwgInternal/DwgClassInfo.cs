/*
 * Pairs ten class names with numeric codes at the same positions. The code list has one extra
 * trailing 0, so it is one entry longer than the name list. The remaining fields are private.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgClassInfo
	{
		private string[] foi_lienzo = new string[] {
			"LWPOLYLINE",
			"HATCH",
			"LAYOUT",
			"IMAGE",
			"IMAGEDEF",
			"SORTENTSTABLE",
			"OLE2FRAME",
			"ACAD_TABLE",
			"WIPEOUT",
			"WIPEOUTVARIABLES"
		};
		/// <summary>
		/// When adding a class, insert its code before the final 0, at the same index as its name
		/// in foi_lienzo, so the two arrays stay in step.
		/// </summary>
		private int[] objectTypes=new int[]{
			                                   77,  //lwpolyline
												   78,  //hatch
												   82,  //layout
												   54,  //image
												   55,  //imagedef
												   58,  //sortentstable	
			                                   74,  //ole2frame
			                                   84,  //a_table
			                                   85,  //wipeout
			                                   86,  // wipeout_var
			                                   0};
		private int sizeInBytes;
		private string linetypeName;
		private string linetypeScale;
		private string plotStyleScale;
		private byte linewidth;
		private int linecolor;
	}

}
