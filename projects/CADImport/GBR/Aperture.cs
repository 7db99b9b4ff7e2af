using System.Collections;

namespace CADImport.GBR
{
    /// <summary>
    /// An aperture defined by a %AD command: its shape and its modifiers in file units, in the
    /// order the file gives them. Circle: diameter [, hole diameter]; Rectangle and Obround:
    /// X size, Y size [, hole diameter]; RegularPolygon: outer diameter, number of vertices
    /// [, rotation in degrees [, hole diameter]]. An aperture made from a macro of the file
    /// (FromFile) holds the macro name first and the macro parameters after it.
    /// </summary>
    public class Aperture
    {
        public ApertureType type;
        public ArrayList values;

        public Aperture(ApertureType type)
        {
            this.type = type;
            this.values = new ArrayList();
        }
    }
}
