/*
 * Wraps one ParametrsFld value in a class so holders share it by reference.
 */
using CADImport.CGM;

namespace CgmSupport
{
    class ParameterHolder
    {
        internal ParametrsFld Parameters;

        public ParameterHolder()
        {
            Parameters = new ParametrsFld();
        }
    }
}
