using System;
using System.Reflection;

namespace CADImport
{
  /// <summary>
  /// Represents the structure of file parameters.
  /// </summary>
  [Serializable]
  public class AssemblyVersion
  {
    Version _version;

    /// <summary>
    /// Gets or sets the version of the assembly.
    /// </summary>
    public Version Version
    {
      get { return _version; }
      set { _version = value; }
    }

    /// <summary>
    /// Creates class instance.
    /// </summary>
    public AssemblyVersion()
    {
      // GetCallingAssembly returns the assembly of the code that calls this constructor, not
      // always this assembly, so the recorded version depends on the caller.
      Assembly asm = Assembly.GetCallingAssembly();
      AssemblyName asmName = asm.GetName();

      _version = asmName.Version;
    }

    /// <summary>
    /// Determines whether the version of the assembly and the specified argument match.
    /// </summary>
    /// <param name="val">Version of the specified assembly.</param>
    /// <returns>true if version match; otherwise, false.</returns>
    public bool CheckVersion(AssemblyVersion val)
    {
      // A null argument gives false, but a null local version throws, for example after Version
      // has been set to null.
      return (val != null && _version.Equals(val.Version));
    }
  }
}
