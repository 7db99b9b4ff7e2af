namespace HpglInternal
{
	/// <summary>
	/// The converter's link to the reader that fills it.
	/// </summary>
	internal partial class HpglConverter
	{
		/// <summary>
		/// The reader that is loading into this converter; the reader sets it on itself when it is
		/// created, and the converter disposes it with itself.
		/// </summary>
		internal HpglReader HPReader
		{
			get { return this.HpFile; }
			set { this.HpFile = value; }
		}

		/// <summary>
		/// Brings the reader's state (pens, scaling, text and fill settings) back to the start of a
		/// plot, as when a new file is read into the re-initialized converter.
		/// </summary>
		private void ClearStruct()
		{
			if (this.HpFile != null)
			{
				this.HpFile.Reset();
				this.HpFile.ForgetTables();
			}
		}
	}
}
