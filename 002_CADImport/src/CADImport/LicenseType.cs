using SlimDX;
namespace CADImport
{
	/// <summary>
	/// Starts at 1, so 0 is not a license type.
	/// </summary>
	public enum LicenseType 
	{
		Register = 1,
		Floating = 2
	}
}
