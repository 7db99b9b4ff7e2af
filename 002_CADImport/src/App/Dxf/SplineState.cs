using CADImport;



namespace App.Dxf
{
    internal class SplineState : ScaledState
    {
        // Fields
        private int knotIndex;
        private float knotTolerance;
        private int controlIndex;
        private double controlTolerance;
        private int fitIndex;
        private float fitTolerance;
        private double weight;
        private int weightIndex;
        private ulong firstHandle;
        private ulong secondHandle;
        private ulong thirdHandle;

        // Constructors
        public SplineState()
        {
            // knotIndex and weightIndex start at -1, while controlIndex and fitIndex stay at 0.
            weight = 0;
            this.weightIndex = -1;
            this.knotIndex = -1;
        }
    }
}
