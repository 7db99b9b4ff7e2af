using System;

namespace OpenGL.Tesselator
{
    public partial class OpenGLTesselator
    {
        internal static partial class TessNative
        {
            /// <summary>
            /// The tessellator object all instances share: made by gluNewTess when first asked for,
            /// again after ReleaseTess.
            /// </summary>
            internal static IntPtr tessObj
            {
                get
                {
                    if (tessHandle == IntPtr.Zero)
                        tessHandle = NewTess();
                    return tessHandle;
                }
            }

            internal static void ReleaseTess()
            {
                if (tessHandle == IntPtr.Zero)
                    return;
                DeleteTess(tessHandle);
                tessHandle = IntPtr.Zero;
            }
        }
    }
}
