using System;
using System.Drawing;
using CADImport;

namespace CADImport
{
	/// <summary> 
	/// CADMLineEntry API class
	/// </summary>
	[Serializable]
	public class CADMLineEntry:CADEntity
	{
		double _OF;
		Color _CR;
		CADEntity _LT;

		/// <summary>
		/// Disposing the entry
		/// </summary>
		public override void Dispose()
		{
			_LT = null;
			base.Dispose();
		}
 		
		/// <summary>
		/// Offs set
		/// </summary>
		public double Offset
		{
			get
			{
				return _OF;
			}
			set
			{
				_OF = value;
			}
		}

		/// <summary>
		/// Gets or sets the color
		/// </summary>
		public override Color Color
		{
			get
			{
				return _CR;
			}
			set
			{
				_CR = value;
			}
		} 

		/// <summary>
		/// Gets the entity refering to line type
		/// </summary>
		public CADEntity LineType
		{
			get
			{
				return _LT;
			}
			set
			{
				_LT = value;
			}
		} 
	}

	[Serializable]
	/// <summary> 
	/// Summary description for CADMLineStyle.
	/// </summary>
	public class CADMLineStyle:CADLineType
	{
		CADEntityCollection _LE;
 
		/// <summary>
		/// Overrided destructor
		/// </summary>
		public override void Dispose()
		{
			CADConst.DisposeObject (_LE);
			_LE = null;
			base.Dispose();
		}
	
		/// <summary>
		/// Creates new instance
		/// </summary>
		public CADMLineStyle():base()
		{
			_LE = new CADEntityCollection();
		}

		/// <summary>
		/// Counts the number of entries
		/// </summary>
		public override int Count
		{
			get
			{
				return _LE.Count;
			}
		}

		/// <summary>
		/// Adds the entry
		/// </summary>
		/// <param name="offset"></param>
		/// <param name="color"></param>
		/// <param name="linetype"></param>
		/// <param name="vers"></param>
		public void NewEntry(double offset, Color color, CADEntity linetype, byte vers)
		{
			var entry = new CADMLineEntry ();
			entry.Offset = offset ;
			entry.Color = color;
			entry.LineType = linetype;
			_LE.Add (entry);

		}

		/// <summary>
		/// Insert the entry
		/// </summary>
		/// <param name="E"></param>
		/// <returns></returns>
		public override bool AddEntity(CADEntity E)
		{
			if (E is CADMLineEntry) {
				_LE.Add (E);
				return true;
			}
			return false;
		}
  
		/// <summary>
		/// Gets or sets the collection of style entries
		/// </summary>
		public CADEntityCollection Entries
		{
			get
			{
				return _LE;
			}
			set
			{
				_LE = value;
			}
		}
	
		/// <summary>
		/// Assignes the entity value
		/// </summary>
		/// <param name="source"></param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity (source);
			var tags = (source as CADMLineStyle);
			if (tags != null) {
				Flags = tags.Flags;
				Entries.Clear();
				for (var i = 0; i <= tags.Count - 1; i++) {
					var sour = (tags.Entries[i] as CADMLineEntry);
					// Copies go through NewEntry so this style owns new entries, not the source's
					// instances.
					if (sour != null)
						NewEntry(sour.Offset, sour.Color, sour.LineType, converter.headerVars.Version);
				}
			}
		}

		/// <summary>
		/// Inverts the entry
		/// </summary>
		public void Invert()
		{
			CADMLineEntry dummy;
			// Reverses entry order by swapping pairs up to half the count; a middle entry stays
			// put.
			for (var i = 0; i < _LE.Count >> 1; i++) {
				dummy = (_LE[i] as CADMLineEntry);
				if (dummy != null) {
					_LE[i] = _LE[_LE.Count - i - 1];
					_LE[_LE.Count - i - 1] = dummy;
				}
			}
		}
  
		/// <summary>
		/// Loads the entry
		/// </summary>
		/// <param name="AConverter"></param>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded (AConverter);
			// The converter is kept because AssignEntity reads its header version.
			converter = AConverter;
        
		}
	}
}
