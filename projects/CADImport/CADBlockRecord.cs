namespace CADImport
{
	using CADImport.FaceModule;
    /// <summary>
    /// Summary description for CADBlockRecord.
    /// </summary>
    [System.Serializable]
	public class CADBlockRecord : CADPenTableItem
	{
		/// <summary>
		/// Create block record
		/// </summary>
		public CADBlockRecord():base()
		{
		}
	}

    /// <summary>
    /// Summary description for CADSeqend.
    /// </summary>
    [System.Serializable]
	public class CADSeqend : CADEntity
	{
		/// <summary>
		/// Create Seqend entity
		/// </summary>
		public CADSeqend():base()
		{
		}
	}
}
