/*
 * An entity subclass with no members beyond a parameterless constructor.
 */
using CADImport.FaceModule;
namespace CADImport {
	
	[System.Serializable]
	public class CADSeqend : CADEntity {
		public CADSeqend() : base() {
		}
	}
}
