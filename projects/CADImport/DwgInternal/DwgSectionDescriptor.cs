/*
 * Describes a section with private position fields, a name and a Pages list.
 */
using System;
using System.Collections;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgSectionDescriptor
	{
		private int height;
		private int locganchor;
		private int start_pos_data;
		private int start_pos2_data;
		private int end_pos_data;
		private string name_ref;
		private int num_region;
		public ArrayList Pages;

		public DwgSectionDescriptor()
		{
			// Pages is created empty here, so it is never null after construction.
			Pages=new ArrayList();
		}
	}
}
