using System;

using CADImport;

namespace CadImport.Core
{
    /// <summary>
    /// The seven subclasses below add nothing and differ only by type.
    /// </summary>
    [Serializable]
    internal class ObjectBaseWithRef : ProxyEntityWithOwner
    {
        internal UInt64 ReferencedHandle;
    }

    [Serializable]
    internal class ObjectRefOne : ObjectBaseWithRef
    {
        internal ObjectRefOne() { }
    }

    [Serializable]
    internal class ObjectRefTwo : ObjectBaseWithRef
    {
        internal ObjectRefTwo() { }
    }

    [Serializable]
    internal class ObjectRefThree : ObjectBaseWithRef
    {
        internal ObjectRefThree() { }
    }

    [Serializable]
    internal class ObjectRefFour : ObjectBaseWithRef
    {
        internal ObjectRefFour() { }
    }
    [Serializable]
    internal class ObjectRefFive : ObjectBaseWithRef
    {
        internal ObjectRefFive() { }
    }

    [Serializable]
    internal class ObjectRefSix : ObjectBaseWithRef
    {
        internal ObjectRefSix() { }
    }

    [Serializable]
    internal class ObjectRefSeven : ObjectBaseWithRef
    {
        internal ObjectRefSeven() { }
    }
}
