/*
 * Enum of file formats named after file extensions, from image types such as Bmp and Png through
 * Dxf and the Plt variants to Pdf and Xaml, ending with Undefined; the values follow declaration
 * order.
 */
using System.ComponentModel.Design;
using System.Drawing.Imaging;

namespace CADImport
{
	public enum FileFormat 
	{
		Bmp, 
		
		Wmf, 
		
		Emf, 
		
		Jpg, 
		
		Jpeg, 
		
		Tif, 
		
		Tiff, 
		
		Gif, 
		
		Png, 
		
		Dxf, 
		
		Dxt, 
		
		Plt, 
		
		Hgl, 
		
		Hg, 
		
		Hpg, 
		
		Plo, 
		
		Hp, 
		
		Hp1, 
		
		Hp2, 
		
		Hp3, 
		
		Hpgl, 
		
		Hpgl2, 
		
		Hpp, 
		
		Gl, 
		
		Gl2, 
		
		Prn, 
		
		Spl, 
		
		Rtl, 
		
		Pcl, 
		
		Cgm, 
		
		Svg, 
		
		Swf, 
		
		Pdf, 
		
		Xaml, 
		
		Undefined
	}
}
