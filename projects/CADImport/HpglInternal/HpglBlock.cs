using CADImport;
using CADImport.KernelObject;

namespace HpglInternal
{
											 /*    SPECIAL     */


	/// <summary>
	/// Summary description for HPGLConverter_CBLOCK.
	/// </summary>
	internal class HpglBlock : CADImport.CADBlock
	{
		
		public HpglBlock()
		{
		}
	}


}
