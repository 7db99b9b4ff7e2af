/*
 * CGM import constants: a default margin, page size in millimetres, 16-bit word limits, a
 * fixed-point unit and profile name strings.
 */
namespace Internal.Cgm
{
	internal abstract class CgmProfiles
	{
		public const double DefaultMargin = 30.0;
		public const int MaxPositiveWord = 32704;
		/// <summary>
		/// 49152 is 0xC000, the top two bits of a 16-bit word.
		/// </summary>
		public const int NegativeFlagMask = 49152;
		public const double PageWidthMm = 105;
    public const double PageHeightMm = 297; 
    /// <summary>
    /// Equals 1/16384, which is 2^-14.
    /// </summary>
    public const double FixedPointUnit = 0.00006103515625;

		public static readonly string MilD28003Profile;
		public static readonly string Ug180Profile;
		public static readonly string WebCgmProfile;
		public static readonly string IsoDrawProfile;
		public static readonly string MilBasicProfile;
		public static readonly string ProfileIdPrefix;
		static CgmProfiles()
		{
      MilD28003Profile = "MIL-D-28003";
      Ug180Profile = "UG180";
      WebCgmProfile = "WEBCGM";
      IsoDrawProfile = "ISODRAW";
      MilBasicProfile = "MIL-D-28003A/BASIC-1.2";
      ProfileIdPrefix = "PROFILEID:";
		}
	}
}
