using System;

namespace CADImport
{
    /// <summary>
    /// Provides of version of the importing component.
    /// </summary>
    [Serializable]
    public class AssemblyVersion
    {
        /// <summary>
        /// The version of the current importing engine.
        /// </summary>
        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }
        /// <summary>
        /// Constructor in the class.
        /// </summary>
        public AssemblyVersion()
        {
            // Records the version of the assembly that called the constructor, not necessarily
            // this library's own.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetCallingAssembly();
            System.Reflection.AssemblyName Name = assembly.GetName();
            _version = Name.Version;
        }
        /// <summary>
        /// Check the version with the current.
        /// </summary>
        /// <param name="val">Version to be checked.</param>
        /// <returns>True if version euqls else false.</returns>
        public Boolean CheckVersion(AssemblyVersion val)
        {
            // A null argument returns false. Throws if this instance's version was set to null.
            return val != null && _version.Equals(val.Version);
        }

        private Version _version;
    }
}
