/*
 * Extends the solid entity with an integer flags field, reports the 3D face entity type, and
 * copies the flags when assigned from another 3D face.
 */
namespace CADImport {

	[System.Serializable]
	public class CAD3dFace : CADSolid {		
		private int flags;
		public override void AssignEntity(CADEntity source) {
			base.AssignEntity(source);
			if (source is CAD3dFace) {
				CAD3dFace ne = source as CAD3dFace;
				flags = ne.flags;
			}
		}
		public override EntityType EntType {
			get { return CADImport.EntityType._3DFace; }
		}

		public int Flags {
			get { return flags; }
			set { flags = value; }
		}
	}
}
