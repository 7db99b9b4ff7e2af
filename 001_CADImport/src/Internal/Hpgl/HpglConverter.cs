/*
 * HPGL converter that holds a reader, which it disposes before its base. Initialize runs the base
 * setup, then InitializeSections, then cke.
 */
namespace Internal.Hpgl
{
	/// <summary>
	/// Summary description for HPGLConverter.
	/// </summary>
	internal partial class HpglConverter : CADImport.CADConverter    
	{
		private HpglReader reader;

		public HpglConverter() {}
		
		public override void Dispose()
		{
			CADImport.CADConst.DisposeObject(this.reader);
			this.reader = null;
			base.Dispose();
		}

		public override void Initialize()
		{
			base.Initialize();
			this.InitializeSections();
			cke();
		}
	}
}
