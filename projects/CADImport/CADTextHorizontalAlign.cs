namespace CADImport
{
	/// <summary>
	/// Horizontal text alignment with explicit values: Left 0, Center 1 and Right 2.
	/// </summary>
	public enum CADTextHorizontalAlign
	{
		Left = 0,
		Center = 1,
		Right = 2
	}
}
