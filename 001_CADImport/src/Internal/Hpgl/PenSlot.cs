/*
 * Holds one pen's color and width, both left at their default values.
 */
namespace Internal.Hpgl {
    internal class PenSlot {
        private System.Drawing.Color color;
        private double width;
        public PenSlot() {
        }
    }
}
