/*
 * DwgEntity subclass with protected fields for attachment, text height and width, a content
 * handle, an optional arrowhead handle and a line count.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgMultiLeaderEntity : DwgEntity
	{
		protected int attachment;
		protected double textHeight;
		protected double textWidth;
		protected ulong contentHandle;
		protected bool hasArrowhead;
		protected ulong arrowheadHandle;
		protected int lineCount;
	}
}
