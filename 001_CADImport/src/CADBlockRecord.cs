/*
 * A pen table item subclass that adds only a parameterless constructor.
 */
using CADImport.FaceModule;
namespace CADImport {

	[System.Serializable]
	public class CADBlockRecord : CADPenTableItem {
		public CADBlockRecord() : base() {
		}
		
	}
}
