/*
 * Serializable enum of the three progress stages: Starting, Running and Ending.
 */
using System;

namespace CADImport
{
	[Serializable()]
	public enum ProgressStage 
	{
		Starting, 
			
			Running, 
			
			Ending
	}
}
