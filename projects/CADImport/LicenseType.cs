namespace CADImport
{
	/// <summary>
	/// Starts at 1, so 0 is not a license type.
	/// </summary>
	public enum LicenseType 
	{
		Register = 1,
		Floating = 2,
		// The other names the code uses, as in the 001 copy, which tests the literals: a plain key
		// (Simple) is the type whose seats are counted on the network (NetFloating, 001's type 1),
		// and a key with the "f" option switches to the floating licence (Float, 001's type 2).
		Simple = Register,
		NetFloating = Register,
		Float = Floating
	}
}
