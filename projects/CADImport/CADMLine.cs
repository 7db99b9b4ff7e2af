/*
 * Builds the drawn geometry of a multiline inside its own block. For each style entry, every
 * vertex's parameters become polyline pieces offset along the vertex miter. When style flag bit 1
 * is set, a filled polygon over the outer offsets is added as well. Loaded rebuilds the block from
 * Style and Items on every call, then loads it through the insert base with Point temporarily set
 * to empty. Items accepts MVertex entities through AddEntity, and AssignEntity copies them into
 * new objects.
 */
using System;
using System.Drawing;
using CADImport;

namespace CADImport
{
	[Serializable]
	/// <summary>
	/// Summary description for CADMLine.
	/// </summary>
	public class CADMLine: CADInsert
	{
		/// <summary>
		/// Flag value 2 makes each generated polyline closed in parPol.
		/// </summary>
		UInt16 _FL;
		byte _JU;
		CADMLineStyle _ST;
		double _SF;
		CADCollection<MVertex> _ITE;

		/// <summary>
		/// Overrided Disposing method
		/// </summary>
		public override void Dispose()
		{
			_ST = null;
			CADConst.DisposeObject (BlockDefinition);
			CADConst.DisposeObject (_ITE);
			BlockDefinition = null;
			_ITE = null;
			base.Dispose();
		}
  
		/// <summary>
		/// Creates new instance
		/// </summary>
		public CADMLine()
			:base()
		{
			// Each instance owns its vertex list and a private block that Loaded fills.
			_ITE = new CADCollection<MVertex>();
			BlockDefinition = new CADBlock();
		}
  
		/// <summary>
		/// Flags
		/// </summary>
		public UInt16 Flags
		{
			get
			{
				return _FL;
			}
			set
			{
				_FL = value;
			}
		}
 		
		/// <summary>
		/// Justify symbol
		/// </summary>
		public byte Justify
		{
			get
			{
				return _JU;
			}
			set
			{
				_JU = value;
			}
		}
  
		/// <summary>
		/// Gets the style
		/// </summary>
		public CADMLineStyle Style
		{
			get
			{
				return _ST;
			}
			set
			{
				_ST = value;
			}
		}
  
		/// <summary>
		/// Gets scale factor
		/// </summary>
		public double ScaleFactor
		{
			get
			{
				return _SF;
			}
			set
			{
				_SF = value;
			}
		}
 
		/// <summary>
		/// Retireves a list of Entities
		/// </summary>
		public CADCollection<MVertex> Items
		{
			get
			{
				return _ITE;
			}
			set
			{
				_ITE = value;
			}
		}
  
		/// <summary>
		/// Makes an empty polyline for style entry _lno, with colour and line type from the entry
		/// and layer, extrusion, scale and weight from this multiline; returns null if the entry is
		/// not a CADMLineEntry.
		/// </summary>
		CADPolyLine parPol(int _lno)
		{
			CADPolyLine res = null;
			var mle = (_ST.Entries[_lno] as CADMLineEntry);
			if (mle != null) {
				res = new CADPolyLine();
				res.Color = mle.Color;
				res.LineType = mle.LineType as CADLineType;
				res.Layer = Layer;
				res.Extrusion = Extrusion;
				res.LineTypeScale = LineTypeScale;
				res.LineWeight = LineWeight;
				res.Closed = ((_FL & 2) != 0);
			}
			return res;
		}
  
		/// <summary>
		/// Runs the converter's create and load steps on a finished piece, then inserts it at the
		/// front of the block.
		/// </summary>
		void parsol(ref CADPolyLine _pol)
		{

			converter.OnCreate (_pol);
			converter.Loads (_pol);
			BlockDefinition.Entities.Insert (0, _pol);
		}
  
		/// <summary>
		/// Returns r1 + r3 * r2, the point r3 units along direction r2 from r1.
		/// </summary>
		DPoint cvp(DPoint r1, DPoint r2, double r3)
		{
			return new DPoint(r1.X + r3 * r2.X, r1.Y + r3 * r2.Y, r1.Z + r3 * r2.Z);
		}
  
		/// <summary>
		/// Fill outline: for each vertex, the largest and smallest first parameter across all
		/// entries give the two outer offsets along the miter.
		/// </summary>
		void rfr()
		{
			var pak = new CADPolyPolygon();
			pak.Color = _ST.Color;
			var crd = new CADCollection<CAD2DPoint>(_ITE.Count);
			var mvv = new MVertex();
			for (var i = 0; i <= _ITE.Count - 1; i++) {
				mvv = _ITE[i];
				if (mvv != null) {
					float mx = Single.MinValue;
					float mn = Single.MaxValue;
					float dz;
					for (var j = 0; j <= mvv.Count - 1; j++) {
						dz = (float)mvv.Params[j][0];
						if (mx < dz)
							mx = dz;
						if (mn > dz)
							mn = dz;
					}
					var dda = CAD2DPoint.Empty;
					dda.X = mvv.Point.X + mx * mvv.Miter.X;
					dda.Y = mvv.Point.Y + mx * mvv.Miter.Y;
					// Inserting at i and i+1 keeps max points in order and min points reversed;
					// for vertices A, B, C the list ends as Amax, Bmax, Cmax, Cmin, Bmin, Amin.
					crd.Insert(i, dda);
					dda = CAD2DPoint.Empty;
					dda.X = mvv.Point.X + mn * mvv.Miter.X;
					dda.Y = mvv.Point.Y + mn * mvv.Miter.Y;
					crd.Insert(i + 1, dda);
				}
			}
			pak.Boundaries.Add(crd);
			BlockDefinition.EntityList.Insert(0, pak);
		}
  
		/// <summary>
		/// Loads the entity
		/// </summary>
		/// <param name="AConverter"></param>
		public override void Loaded(CADConverter AConverter)
		{
			// With no style there is nothing to build, and the block is left unchanged.
			if (_ST == null)
				return;
			BlockDefinition.EntityList.Clear();
			CADPolyLine _pol = null;
			// parsol uses this converter field, so it must be set before the loop.
			converter = AConverter;
			for (var i = 0; i <= _ST.Count - 1; i++) {
				_pol = parPol(i);
				if (_pol != null) {
					MVertex mvv = null;
					for (var j = 0; j <= _ITE.Count - 1; j++) {
						mvv = _ITE[j];
						int jmax = 0;
						if (mvv != null) {
							jmax = mvv.CountP(i) - 1;
							// Params[i][0] is this entry's offset along the miter; the later
							// values are distances along Direction.
							var dp0 = cvp(mvv.Point, mvv.Miter, mvv.Params[i][0]);
							CADVertex v = null;
							// Points pair up into pieces: after each even k the piece is finished
							// and a new one started. For example, params [o, 0, 2, 3, 5] emit 0–2
							// as one piece, while 3 and 5 stay open and continue into the next
							// vertex.
							for (var k = 1; k <= jmax; k++) {
								v = new CADVertex();
								v.Point = cvp(dp0, mvv.Direction, (float)mvv.Params[i][k]);
								_pol.AddEntity(v);
								if (k == jmax)
									break;
								else if ((k & 1) == 0) {
									parsol(ref _pol);
									_pol = parPol(i);
								}
							}
						}
					}
					// Finishes the last open piece of this entry after all vertices.
					parsol(ref _pol);
				}
			}
			// Style flag bit 1 requests the fill; rfr put it at index 0, so that is the entity
			// loaded here.
			if ((_ST.Flags & 1) != 0) {
				rfr();
				AConverter.Loads(BlockDefinition.Entities[0]);
			}
			var ptt = Point;
			try {
				// The block is loaded with an empty insertion point; the finally block restores
				// Point even if loading throws.
				Point = DPoint.Empty;
				base.Loaded (AConverter);
			} finally {
				Point = ptt;
			}
		}
  
		/// <summary>
		/// Adds the entity to collection of vertices
		/// </summary>
		/// <param name="E"></param>
		/// <returns></returns>
		public override bool AddEntity(CADEntity E)
		{
			var result = (E is MVertex);
			if (result)
				_ITE.Add(E as MVertex);
			return result;
		}
   
		/// <summary>
		/// Assignes the given entity values
		/// </summary>
		/// <param name="source"></param>
		public override void AssignEntity(CADEntity source)
		{
			// Block is detached during the base copy and put back afterwards, so this multiline
			// keeps its own block.
			var obj = Block;
			try {
				Block = null;
				base.AssignEntity (source);
			} finally {
				Block = obj as CADBlock;
			}
			var sour = (source as CADMLine);
			if (sour != null) {
				Point = sour.Point;
				Scale = sour.Scale;
				Style = sour.Style;
				Flags = sour.Flags;
				Justify = sour.Justify;
				_ITE.Clear();
				// Each vertex is copied into a new MVertex, so the two multilines do not share
				// vertex objects.
				for (var i = 0; i <= sour.Items.Count - 1; i++) {
					var mvv = new MVertex();
					mvv.AssignEntity(sour.Items[i]);
					AddEntity(mvv);
				}
			}
		}
	}
}
