/*
 * Serializable value type holding points P1 and P2 and a third point, BP.
 */
using System;
using System.ComponentModel.Design;

namespace CADImport
{
	[Serializable()]
	internal struct LineWithBaseP 
	{
		public DPoint P1;
		
		public DPoint P2;
		
		public DPoint BP;
	} 
}
