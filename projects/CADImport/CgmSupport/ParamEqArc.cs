using CADImport;

namespace CgmSupport
{
    internal class ParamEqArc : CADArc
    {
        protected override bool paramEq
        {
            // Parameters count as equal when curveStartAngle and curveEndAngle match.
            get { return curveStartAngle == curveEndAngle; }
        }
    }
}
