/*
 * Triangulates one or more planar outlines with the GLU tessellator and gathers the resulting
 * vertices in vertexTess. Each constructor copies its input into _contours as one three-double
 * array per point, then configures the static TessNative.tessObj (winding rule, filled output, +Z
 * normal) and registers the managed callbacks on it. Tesselate feeds every contour to GLU; during
 * TessEndPolygon GLU calls back, appending each output point to vertexTess and recording the
 * primitive type in mode. Every array handed to native code is pinned by a GCHandle in m_pinned
 * until Tesselate ends, when the pins are freed and ReleaseTess is called. Because tessObj is
 * static, build and tessellate one instance before constructing the next, or its callbacks are
 * replaced.
 */
using System;
using System.Runtime.InteropServices;
using OpenGL.Math;
using CADImport;

namespace OpenGL.Tesselator
{
    public partial class OpenGLTesselator : IDisposable
    {
        internal static partial class TessNative
        {
            private const string GluLibrary = "glu32.dll";
            private static IntPtr tessHandle;

            /// <summary>
            /// Contour type codes for NextContour; the numbers are the values GLU defines for each
            /// type, so they must stay as they are.
            /// </summary>
            internal enum TessContour
            {
                Exterior = 100123,
                Ccw = 100121,
                Interior = 100122,
                Unknown = 100124,
                Cw = 100120
            }

            /// <summary>
            /// Each import binds one glu32 export by its exact name; ExactSpelling stops the
            /// runtime trying suffixed variants, and SuppressUnmanagedCodeSecurity skips the
            /// security stack walk on every call.
            /// </summary>
            [DllImport("glu32.dll", EntryPoint = "gluDeleteTess", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern void DeleteTess(IntPtr tess);

            [DllImport("glu32.dll", EntryPoint = "gluNewTess", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern IntPtr NewTess();

            [DllImport("glu32.dll", EntryPoint = "gluNextContour", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern void NextContour(IntPtr tess, TessContour type);

            [DllImport("glu32.dll", EntryPoint = "gluTessBeginContour", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern void TessBeginContour(IntPtr tess);

            [DllImport("glu32.dll", EntryPoint = "gluTessBeginPolygon", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern void TessBeginPolygon(IntPtr tess, IntPtr polygonData);

            [DllImport("glu32.dll", EntryPoint = "gluTessCallback", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern void TessCallback(IntPtr tess, TessCallback which, Delegate fn);

            [DllImport("glu32.dll", EntryPoint = "gluTessEndContour", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern void TessEndContour(IntPtr tess);

            [DllImport("glu32.dll", EntryPoint = "gluTessEndPolygon", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern void TessEndPolygon(IntPtr tess);

            [DllImport("glu32.dll", EntryPoint = "gluTessNormal", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern void TessNormal(IntPtr tess, double valueX, double valueY, double valueZ);

            [DllImport("glu32.dll", EntryPoint = "gluTessProperty", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern void TessProperty(IntPtr tess, TessParameter which, double data);

            /// <summary>
            /// GLU stores the data pointer and returns it later to the vertex and combine
            /// callbacks, so the array behind it must not move until the polygon ends.
            /// </summary>
            [DllImport("glu32.dll", EntryPoint = "gluTessVertex", ExactSpelling = true)]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern void TessVertex(IntPtr tess, double[] location, double[] data);

            /// <summary>
            /// GLU calls the combine callback when edges cross or points coincide: coordinates
            /// holds the new point, vertexData the data pointers of the neighbouring vertices,
            /// weight their blend factors, and outData[0] must receive the data pointer for the new
            /// vertex.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public unsafe delegate void CombineCallback([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] coordinates,
                                                [In] double*[] vertexData,
                                                [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] float[] weight,
                                                [Out] double*[] outData);

            /// <summary>
            /// All callback delegates use StdCall so their native function pointers match the
            /// calling convention glu32 expects.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void BeginCallback(int type);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void BeginDataCallback(int type, [In] IntPtr polygonData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void CombineIndexedCallback([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] coordinates,
              [In] IntPtr[] vertexData,
              [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] float[] weight,
              [Out] IntPtr[] outData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void CombineDoubleCallback([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] coordinates,
              [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] double[] vertexData,
              [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] float[] weight,
              [Out] IntPtr[] outData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void CombineWithDataCallback([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] coordinates,
              [In] IntPtr[] vertexData,
              [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] float[] weight,
              [Out] IntPtr[] outData,
              [In] IntPtr polygonData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void EdgeFlagCallback(int flag);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void EdgeFlagDataCallback(int flag, [In] IntPtr polygonData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void EndCallback();

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void EndDataCallback(IntPtr polygonData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void ErrorCallback(int errorCode);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void ErrorDataCallback(int errorCode, [In] IntPtr polygonData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void VertexDataCallback([In] IntPtr vertexData);

            /// <summary>
            /// The data pointer is read back as three doubles, so every vertex data array given to
            /// GLU must start with x, y and z.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void VertexCallback([In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] vertexData);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void VertexPolygonCallback([In] IntPtr vertexData, [In] IntPtr polygonData);
        }

        /// <summary>
        /// The delegates live in fields so the garbage collector keeps them while native code holds
        /// their function pointers; a collected delegate would leave GLU calling freed code.
        /// </summary>
        private TessNative.BeginCallback m_beginCallBack;
        private TessNative.EndCallback m_endCallBack;
        private TessNative.VertexCallback m_vertexCallBack;
        private TessNative.CombineCallback m_combineCallBack;
        private TessNative.EdgeFlagCallback m_edgeFlagCallBack;
        private TessNative.ErrorCallback m_errorCallBack;
        /// <summary>
        /// Pins for contour point arrays and combine-made vertices; all are freed together in the
        /// finally block of Tesselate.
        /// </summary>
        private System.Collections.Generic.List<GCHandle> m_pinned = new System.Collections.Generic.List<GCHandle>();
        /// <summary>
        /// Set by the begin callback to the primitive GLU is emitting; with several begin calls
        /// only the last type is kept.
        /// </summary>
        public BeginMode mode;
        private double[][][] _contours;
        /// <summary>
        /// Receives every vertex GLU outputs, in emission order, across all primitives.
        /// </summary>
        public CADImport.DynamicArray<Vector3d> vertexTess = new DynamicArray<Vector3d>();

        /// <summary>
        /// Drops the output and contour arrays; vertexTess is null afterwards, so read results
        /// before disposing, and a later Tesselate on this instance yields nothing.
        /// </summary>
        public void Dispose()
        {
            this.vertexTess.Clear();
            this.vertexTess = null;
            this._contours = null;
            GC.Collect();
        }

        /// <summary>
        /// Returns the internal array itself, indexed [contour][point][x, y, z]; changing it
        /// changes what Tesselate sends.
        /// </summary>
        internal double[][][] Contours
        {
            get { return _contours; }
        }

        /// <summary>
        /// Builds a single contour from boundary, keeping the Z of each point.
        /// </summary>
        public OpenGLTesselator(DynamicArray<Vector3d> boundary)
		{
            // Copies the first three doubles of the data pointer; a combine-made array has six,
            // and its blended tail is not read here.
            m_vertexCallBack = delegate(double[] vertex)
            {
                vertexTess.Add(new Vector3d(vertex[0], vertex[1], vertex[2]));
            };
            // GLU passes the GL primitive code, which is cast straight to BeginMode.
            m_beginCallBack = delegate(int type)
            {
                this.mode = (BeginMode)type;
            };
            m_endCallBack = delegate()
            {
            };
            // Turns the GLU error code into its message text through gluErrorString.
            m_errorCallBack = delegate(int errorCode)
            {
                String estring;
                estring = Marshal.PtrToStringAnsi(GLU.gluErrorString((GluErrorCode)errorCode));
            };
            // Registering an edge-flag callback, even an empty one, makes GLU emit independent
            // triangles only, never fans or strips, so vertexTess reads as consecutive triples.
            m_edgeFlagCallBack = delegate(int flag)
            {
            };
            unsafe
            {
                m_combineCallBack = delegate(double[] coordinates, double*[] vertexData, float[] weight, double*[] outData)
                {
                    double[] vertex = new double[6];
                    int i;
                    for (i = 0; i < 3; i++)
                        vertex[i] = coordinates[i];
                    // Neighbour slots start as zero arrays, so a slot not filled from vertexData
                    // adds nothing to the blend.
                    double[][] vertprop = new double[4][];
                    for (i = 0; i < 4; i++)
                        vertprop[i] = new double[3];
                    double* dptr = null;
                    for (int k = 0; k < vertexData.Length; k++)
                    {
                        vertprop[k] = new double[3];
                        dptr = vertexData[k];
                        for (int ii = 0; ii < vertprop[k].Length; ii++)
                        {
                            vertprop[k][ii] = dptr[ii];
                        }
                    }
                    // Slots 3 to 5 blend the first three neighbours by weight; for example,
                    // neighbours (0,0,0) and (2,2,0) with weights 0.5, 0.5 and 0 give (1,1,0).
                    for (i = 3; i < 6; i++)
                    {
                        vertex[i] = weight[0] * vertprop[0][i - 3] +
                          weight[1] * vertprop[1][i - 3] +
                          weight[2] * vertprop[2][i - 3];
                    }
                    // The array stays pinned by a handle until Tesselate finishes, so the
                    // pointer handed out remains valid.
                    fixed (double* dblPtr = &vertex[0])
                    {
                        m_pinned.Add(GCHandle.Alloc(vertex, GCHandleType.Pinned));
                        // GLU later passes this pointer to the vertex callback, which reads its
                        // first three doubles as the new point's coordinates.
                        outData[0] = dblPtr;
                    }
                };
            }
            // The finally block configures the tessellator and registers the callbacks even if
            // copying the boundary throws.
            try
            {
                _contours = new double[1][][];
                _contours[0] = new double[boundary.Length][];
                for (int itr = 0; itr < _contours[0].Length; itr++)
                {
                    _contours[0][itr] = new double[3] { boundary[itr].X, boundary[itr].Y, boundary[itr].Z };
                }

            }
            finally
            {
                // gluTessProperty takes every value as a double, hence the cast; the winding rule
                // can be changed later through TessWindingRule.
                TessNative.TessProperty(TessNative.tessObj, TessParameter.TessWindingRule, (double)100131);
                // A boundary-only value of 0 asks GLU for filled primitives rather than outline
                // loops.
                TessNative.TessProperty(TessNative.tessObj, TessParameter.TessBoundaryOnly, 0);
                // A fixed +Z normal tells GLU the outlines lie in the XY plane, so it skips
                // computing a normal and judges orientation from above.
                TessNative.TessNormal(TessNative.tessObj, 0, 0, 1);
                GL.glShadeModel(ShadingModel.Smooth);
                // Must run after the delegate fields are set, since it passes them to GLU.
                InitializeData();
            }
		}

        /// <summary>
        /// Each inner collection becomes one contour, with Z set to 0 for every point.
        /// </summary>
        public OpenGLTesselator(CADCollection<CADCollection<CAD2DPoint>> boundaries)
        {
            m_vertexCallBack = delegate(double[] vertex)
            {
                vertexTess.Add(new Vector3d(vertex[0], vertex[1], vertex[2]));
            };
            m_beginCallBack = delegate(int type)
            {
                this.mode = (BeginMode)type;
            };
            m_endCallBack = delegate()
            {
            };
            m_errorCallBack = delegate(int errorCode)
            {
                String estring;
                estring = Marshal.PtrToStringAnsi(GLU.gluErrorString((GluErrorCode)errorCode));
            };
            m_edgeFlagCallBack = delegate(int flag)
            {
            };
            unsafe
            {
                m_combineCallBack = delegate(double[] coordinates, double*[] vertexData, float[] weight, double*[] outData)
                {
                    double[] vertex = new double[6];
                    int i;
                    for (i = 0; i < 3; i++)
                        vertex[i] = coordinates[i];
                    double[][] vertprop = new double[4][];
                    for (i = 0; i < 4; i++)
                        vertprop[i] = new double[3];
                    double* dptr = null;

                    for (int k = 0; k < vertexData.Length; k++)
                    {
                        vertprop[k] = new double[3];
                        dptr = vertexData[k];
                        for (int ii = 0; ii < vertprop[k].Length; ii++)
                        {
                            vertprop[k][ii] = dptr[ii];
                        }
                    }
                    for (i = 3; i < 6; i++)
                    {
                        vertex[i] = weight[0] * vertprop[0][i - 3] +
                          weight[1] * vertprop[1][i - 3] +
                          weight[2] * vertprop[2][i - 3];
                    }
                    fixed (double* dblPtr = &vertex[0])
                    {
                        m_pinned.Add(GCHandle.Alloc(vertex, GCHandleType.Pinned));
                        outData[0] = dblPtr;
                    }
                };
            }
            try
            {
                // For example, collections of 4 and 3 points give _contours of length 2, holding 4
                // and 3 point arrays.
                _contours = new double[boundaries.Count][][];

                for (int j = 0; j < _contours.Length; j++)
                {
                    var boundary = boundaries[j];
                    _contours[j] = new double[boundary.Count][];
                    for (int itr = 0; itr < _contours[j].Length; itr++)
                    {
                        _contours[j][itr] = new double[3] { boundary[itr].X, boundary[itr].Y, 0 };
                    }
                }

            }
            finally
            {
                TessNative.TessProperty(TessNative.tessObj, TessParameter.TessWindingRule, (double)100131);
                TessNative.TessProperty(TessNative.tessObj, TessParameter.TessBoundaryOnly, 0);
                TessNative.TessNormal(TessNative.tessObj, 0, 0, 1);
                GL.glShadeModel(ShadingModel.Smooth);
                InitializeData();
            }
        }

        /// <summary>
        /// intPoints holds all contours back to back, and counts gives the length of each contour.
        /// </summary>
        public OpenGLTesselator(Vector3d[] intPoints, int[] counts)
		{
            m_vertexCallBack = delegate(double[] vertex)
            {
                vertexTess.Add(new Vector3d(vertex[0], vertex[1], vertex[2]));
            };
            m_beginCallBack = delegate(int type)
            {
                this.mode = (BeginMode)type;
            };
            m_endCallBack = delegate()
            {
            };
            m_errorCallBack = delegate(int errorCode)
            {
                String estring;
                estring = Marshal.PtrToStringAnsi(GLU.gluErrorString((GluErrorCode)errorCode));
             };
            m_edgeFlagCallBack = delegate(int flag)
            {
            };
            unsafe
            {
                m_combineCallBack = delegate(double[] coordinates, double*[] vertexData, float[] weight, double*[] outData)
                {
                    double[] vertex = new double[6];
                    int i;
                    for (i = 0; i < 3; i++)
                        vertex[i] = coordinates[i];
                    double[][] vertprop = new double[4][];
                    for (i = 0; i < 4; i++)
                        vertprop[i] = new double[3];
                    double* dptr=null;
                    for (int k = 0; k < vertexData.Length; k++)
                    {
                        vertprop[k] = new double[3];
                        dptr = vertexData[k];
                        for (int ii = 0; ii < vertprop[k].Length; ii++)
                        {
                            vertprop[k][ii] = dptr[ii];
                        }
                    }
                    for (i = 3; i < 6; i++)
                    {
                        vertex[i] = weight[0] * vertprop[0][i - 3] +
                          weight[1] * vertprop[1][i - 3] +
                          weight[2] * vertprop[2][i - 3];
                    }
                    fixed (double* dblPtr = &vertex[0])
                    {
                        m_pinned.Add(GCHandle.Alloc(vertex, GCHandleType.Pinned));
                        outData[0] = dblPtr;
                    }                     
                };
            }
            try
            {
                // j walks intPoints continuously across contours: counts {4, 3} send points 0 to 3
                // to contour 0 and points 4 to 6 to contour 1; if the counts sum past
                // intPoints.Length, indexing throws, and the exception leaves the constructor once
                // the finally block has run.
                int j = 0;
                _contours = new double[counts.Length][][];
                for (int itr = 0; itr < _contours.Length; itr++)
                {
                     _contours[itr] = new double[counts[itr]][];
                    for (int itr1 = 0; itr1 < _contours[itr].Length; itr1++)
                    {
                         _contours[itr][itr1] =
                            new double[3]
                                    {
                                        intPoints[j].X,intPoints[j].Y,intPoints[j].Z
                                    };
                        j++;
                    }
                }
               
            }
            finally
            {
                TessNative.TessProperty(TessNative.tessObj, TessParameter.TessWindingRule, (double)100131);
                TessNative.TessProperty(TessNative.tessObj, TessParameter.TessBoundaryOnly, 0);
                TessNative.TessNormal(TessNative.tessObj, 0, 0, 1);
                GL.glShadeModel(ShadingModel.Smooth);
                InitializeData();
            }
		}

        /// <summary>
        /// Write-only; applies to the static tessObj at once, so set it after construction and
        /// before Tesselate, or the constructor's value replaces it.
        /// </summary>
        public TessWinding TessWindingRule
        {
            set
            {
                TessNative.TessProperty(TessNative.tessObj, TessParameter.TessWindingRule, (double)value);
            }
        }

        /// <summary>
        /// Binds the six stored delegates to the shared tessObj; a later instance calling this
        /// replaces them.
        /// </summary>
        private void InitializeData()
        {
            TessNative.TessCallback(TessNative.tessObj, TessCallback.TessBegin, m_beginCallBack);
            TessNative.TessCallback(TessNative.tessObj, TessCallback.TessVertex, m_vertexCallBack);
            TessNative.TessCallback(TessNative.tessObj, TessCallback.TessCombine, m_combineCallBack);
            TessNative.TessCallback(TessNative.tessObj, TessCallback.TessEnd, m_endCallBack);
            TessNative.TessCallback(TessNative.tessObj, TessCallback.TessError, m_errorCallBack);
            TessNative.TessCallback(TessNative.tessObj, TessCallback.TessEdgeFlag, m_edgeFlagCallBack);
        }

		/// <summary>
		/// Sends all contours to GLU and lets it tessellate; results arrive in vertexTess through
		/// the callbacks.
		/// </summary>
		public void Tesselate()
		{
			try
			{
                // With no contours, no GLU polygon is started and vertexTess stays empty, while
                // the pins are still freed and ReleaseTess is still called.
                if (this._contours.Length > 0)
                {
                    // No polygon data is passed, matching the registered callbacks, which take
                    // none.
                    TessNative.TessBeginPolygon(TessNative.tessObj, IntPtr.Zero);
                    // The nested finally blocks pair every Begin with its End, keeping the GLU
                    // begin/end nesting balanced when a call throws.
                    try
                    {
                        for (int i = 0; i < _contours.Length; i++)
                        {
                            TessNative.TessBeginContour(TessNative.tessObj);
                            try
                            {
                                for (int itr = 0; itr < _contours[i].Length; itr++)
                                {
                                    // The point array is pinned because GLU keeps its address
                                    // until TessEndPolygon, where the callbacks read it; the same
                                    // array serves as both location and data.
                                    m_pinned.Add(GCHandle.Alloc(_contours[i][itr], GCHandleType.Pinned));
                                    TessNative.TessVertex(TessNative.tessObj, _contours[i][itr], _contours[i][itr]);
                                }
                            }
                            finally
                            {
                                TessNative.TessEndContour(TessNative.tessObj);
                            }
                        }
                    }
                    finally
                    {
                        // GLU does the tessellation here and fires the begin, vertex, combine and
                        // end callbacks before returning.
                        TessNative.TessEndPolygon(TessNative.tessObj);
                    }
                }
			}
			catch (Exception)
			{
                
			}
			finally
			{
                // Frees the pins only after TessEndPolygon, so no callback touches a moved array;
                // exceptions caught above are not rethrown, so callers see only what vertexTess
                // gathered.
                foreach (GCHandle pin in m_pinned)
                    pin.Free();
                m_pinned.Clear();
                TessNative.ReleaseTess();
            }
		}
	}

}
