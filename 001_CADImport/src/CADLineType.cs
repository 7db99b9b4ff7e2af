/*
 * A pen table item that owns a list of pattern lines, copies that list when assigned from another
 * line type, and loads it with the converter.
 */
namespace CADImport {

	[System.Serializable]
	public class CADLineType : CADPenTableItem {
		public override void Dispose() {
			CADConst.DisposeObject(patternLines); patternLines = null; base.Dispose();
		}

		public SGLines Lines {
			get { return patternLines; }
		}

		public CADLineType() : base() {
			patternLines = new SGLines();
		}
		internal SGLines patternLines;

		public double MaxSizeOfPatterns {
			get { return Lines.MaxSize; }
		}

		public override void Loaded(CADConverter AConverter) {
			base.Loaded(AConverter);
			patternLines.Loaded(AConverter);
			// When bat, upper-cased, equals CONTINUOUS, the freshly loaded pattern elements are
			// cleared, leaving an empty list.
			if (bat.ToUpper() == "CONTINUOUS")
				patternLines.Elements.Clear();
		}

		public override void AssignEntity(CADEntity source) {
			base.AssignEntity(source);
			if (source is CADLineType) {
				Lines.Assign( ((CADLineType)source).Lines);
			}
		}
	}
}
