/*
 * Serializable enum saying whether something is 2D, 3D or undefined.
 */
using System;
namespace CADImport
{
	[Serializable()]
	public enum CADSpace 
	{
		S2D, 
		S3D, 
		Undefined
	}
}
