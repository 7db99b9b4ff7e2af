/*
 * Text entity that reports the text type; SetHandle ignores its argument and always stores zero.
 */
using System;

namespace BSplines
{
    [Serializable]
    class TextEntity : CADImport.CADText
    {
        public override CADImport.EntityType EntType
        {
            get
            {
                return CADImport.EntityType.Text;
            }
        }

        protected override void SetHandle(ulong handle)
        {
            Handle = 0;
        }
    }
}
