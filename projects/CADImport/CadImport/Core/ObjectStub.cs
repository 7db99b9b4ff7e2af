using System;

namespace CadImport.Core
{
    /// <summary>
    /// Inherits CanApplyED, which always returns false.
    /// </summary>
    [Serializable]
    internal class ObjectStub : DwgObjectBase
    {
    }
}
