/*
 * Byte-backed enum of drawing modes: None, GDIPlus, Export, OpenGL and WPF.
 */
namespace CADImport
{
	public enum DrawGraphicsMode : byte 
	{
		None, 
		GDIPlus, 
		Export, 
		OpenGL, 
		WPF
	}

}
