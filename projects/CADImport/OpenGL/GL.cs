using System;
using System.Runtime.InteropServices;

namespace OpenGL
{
    /// <summary>
    /// The OpenGL entry points the tesselator calls (opengl32).
    /// </summary>
    public static class GL
    {
        [DllImport("opengl32.dll", EntryPoint = "glShadeModel", ExactSpelling = true)]
        public static extern void glShadeModel(ShadingModel mode);
    }

    /// <summary>
    /// The GLU entry points the tesselator calls beside its own (glu32).
    /// </summary>
    public static class GLU
    {
        /// <summary>
        /// A pointer to the ANSI text that describes the error code.
        /// </summary>
        [DllImport("glu32.dll", EntryPoint = "gluErrorString", ExactSpelling = true)]
        public static extern IntPtr gluErrorString(GluErrorCode errorCode);
    }

    /// <summary>
    /// The primitives the GLU tesselator hands to the begin callback (GL_LINE_LOOP only when it
    /// gives boundaries).
    /// </summary>
    public enum BeginMode
    {
        LineLoop = 0x0002,
        Triangles = 0x0004,
        TriangleStrip = 0x0005,
        TriangleFan = 0x0006
    }

    public enum ShadingModel
    {
        Flat = 0x1D00,
        Smooth = 0x1D01
    }

    /// <summary>
    /// The codes the GLU tesselator passes to the error callback.
    /// </summary>
    public enum GluErrorCode
    {
        TessMissingBeginPolygon = 100151,
        TessMissingBeginContour = 100152,
        TessMissingEndPolygon = 100153,
        TessMissingEndContour = 100154,
        TessCoordTooLarge = 100155,
        TessNeedCombineCallback = 100156,
        OutOfMemory = 100902
    }

    /// <summary>
    /// gluTessProperty's properties.
    /// </summary>
    public enum TessParameter
    {
        TessWindingRule = 100140,
        TessBoundaryOnly = 100141
    }

    /// <summary>
    /// gluTessCallback's callbacks.
    /// </summary>
    public enum TessCallback
    {
        TessBegin = 100100,
        TessVertex = 100101,
        TessEnd = 100102,
        TessError = 100103,
        TessEdgeFlag = 100104,
        TessCombine = 100105
    }

    /// <summary>
    /// The winding rules of the TessWindingRule property.
    /// </summary>
    public enum TessWinding
    {
        Odd = 100130,
        NonZero = 100131,
        Positive = 100132,
        Negative = 100133,
        AbsGeqTwo = 100134
    }
}
