using CADImport;

namespace CgmSupport
{
    internal class ParamEqArc : CADArc
    {
        protected override bool paramEq
        {
            // Parameters count as equal when atm and atn match.
            get { return atm == atn; }
        }
    }
}
