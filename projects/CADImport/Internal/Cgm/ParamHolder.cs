using CADImport.CGM;

namespace Internal.Cgm
{
	internal class ParamHolder
	{
		/// <summary>
		/// The field is a struct, so changes through Parameters act on this holder's own copy.
		/// </summary>
		internal ParametrsFld Parameters = new ParametrsFld();

		/// <summary>
    /// Initializes a new instance of the <see cref="ParamHolder"/> class.
    /// </summary>
		public ParamHolder()
		{
		}
	}
}
