using CADImport;

namespace CgmSupport
{
    internal class ParamEqArc : CADArc
    {
        protected override bool paramEq
        {
            // Parameters count as equal when arl and arm match.
            get { return arl == arm; }
        }
    }
}
