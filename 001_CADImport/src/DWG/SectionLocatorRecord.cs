/*
 * Represents a 9-byte record made of an ID byte and two Int32 values. After ReadFrom, the record
 * keeps the source array and index, and each property setter writes its new value straight back
 * into that array. ToBytes copies those 9 bytes when an array is attached and serializes the
 * fields otherwise.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace CADImport.DWG
{
	[StructLayout(LayoutKind.Sequential, Size = 9)]
	internal struct SectionLocatorRecord
	{
		private byte recordID;
		private int seeker;
		private int size;
		private byte[] arr_ref;
		private int _index;

		/// <summary>
		/// A record built here has no backing array, so setters change only the fields until
		/// ReadFrom attaches one.
		/// </summary>
		public SectionLocatorRecord(byte id, int seeker, int size)
		{
			recordID=id;
			this.seeker=seeker;
			this.size=size;
			arr_ref=null;
			_index=-1;
		}

		public byte RecordID
		{
			get
			{
				return recordID;
			}
			set
			{
				recordID=value;
				if(arr_ref!=null)
				{
					Buffer.SetByte(arr_ref,_index,recordID);
				}
			}
		}
		public int Seeker
		{
			get
			{
				return seeker;
			}
			set
			{
				seeker=value;
				if(arr_ref!=null)
				{
					// Seeker occupies bytes _index+1 to _index+4 and Size bytes _index+5 to
					// _index+8; for _index 18, seeker goes to 19 through 22.
					Buffer.BlockCopy(BitConverter.GetBytes(seeker),0,arr_ref,_index+1,4);
				}
			}
		}
		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				size=value;
				if(arr_ref!=null)
				{
					Buffer.BlockCopy(BitConverter.GetBytes(size),0,arr_ref,_index+5,4);
				}
			}
		}
		public void ReadFrom(byte[] source,int index)
		{
			// A copy of this struct keeps the same array reference, so its setters write into the
			// same bytes.
			arr_ref=source;
			_index=index;
			recordID=source[index];
			index++;
			seeker=BitConverter.ToInt32(source,index);
			index+=4;
			size=BitConverter.ToInt32(source,index);
		}
		public byte[] ToBytes()
		{
			if(arr_ref!=null)
			{
				byte[] arr=new byte[9];
				Buffer.BlockCopy(arr_ref,_index,arr,0,arr.Length);
				return arr;
			}
			else
			{
				MemoryStream stream=new MemoryStream(9);
				stream.WriteByte(recordID);
				stream.Write(BitConverter.GetBytes(seeker),0,4);
				stream.Write(BitConverter.GetBytes(size),0,4);
				return stream.ToArray();
			}
		}
	}
}
