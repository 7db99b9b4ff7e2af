using System;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// KeysRequiredEventArgs
	/// </summary> 
	public class KeysRequiredEventArgs : EventArgs
	{
		/// <summary>
		/// KeysRequiredEventArgs
		/// </summary> 
		public KeysRequiredEventArgs( string name )
		{
			fileName = name;
		}
		
		/// <summary>
		/// KeysRequiredEventArgs
		/// </summary> 
		public KeysRequiredEventArgs( string name, byte[] keyValue )
		{
			fileName = name;
			key = keyValue;
		}
		
		/// <summary>
		/// KeysRequiredEventArgs
		/// </summary> 
		public string FileName { get { return fileName; } }

		/// <summary>
		/// KeysRequiredEventArgs
		/// </summary> 
		public byte[] Key { get { return key; } set { key = value; } }
		
		string fileName;
		byte[] key;
	}
		
	/// <summary>
	/// TestStatus
	/// </summary> 
	public class TestStatus
	{
		/// <summary>
		/// TestStatus
		/// </summary> 
		public TestStatus( ZipFile file )
		{
			this.file_ = file;
		}
		
		/// <summary>
		/// TestStatus
		/// </summary> 
		public TestOperation Operation
		{
			get { return operation_; }
		}
		
		/// <summary>
		/// TestStatus
		/// </summary> 
		public ZipFile File
		{
			get { return file_; }
		}
		
		/// <summary>
		/// TestStatus
		/// </summary> 
		public ZipEntry Entry
		{
			get { return entry_; }
		}
		
		/// <summary>
		/// TestStatus
		/// </summary> 
		public int ErrorCount
		{
			get { return errorCount_; }
		}
		
		/// <summary>
		/// TestStatus
		/// </summary> 
		public long BytesTested
		{
			get { return bytesTested_; }
		}
		
		/// <summary>
		/// TestStatus
		/// </summary> 
		public bool EntryValid
		{
			get { return entryValid_; }
		}
	
		/// <summary>
		/// TestStatus
		/// </summary> 
		internal void RecordError()
		{
			errorCount_++;
			entryValid_ = false;
		}
		
		/// <summary>
		/// TestStatus
		/// </summary> 
		internal void SetOperation( TestOperation operation )
		{
			operation_ = operation;
		}
		
		/// <summary>
		/// TestStatus
		/// </summary> 
		internal void StartEntry( ZipEntry entry )
		{
			this.entry_ = entry;
			entryValid_ = true;
			bytesTested_ = 0;
		}
		
		/// <summary>
		/// TestStatus
		/// </summary> 
		internal void SetBytesTested( long bytes )
		{
			bytesTested_ = bytes;
		}
		
		ZipFile file_;
		ZipEntry entry_;
		bool entryValid_;
		int errorCount_;
		long bytesTested_;
		/// <summary>
		/// Holds the enum's default value until SetOperation is called.
		/// </summary>
		TestOperation operation_;
	}
}
