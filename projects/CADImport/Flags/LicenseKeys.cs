namespace Flags
{
    /// <summary>
    /// Names used in the floating licence exchange.
    /// </summary>
    internal static class LicenseKeys
    {
        /// <summary>
        /// App value of CADImport itself, the first application of the floating licence dialog.
        /// </summary>
        public const string m_cadReg = "CADImport";

        /// <summary>
        /// Keys of the sync buffer FloatLicForm sends: its time stamp and the application names.
        /// The values carry the same names in front ("datetime=...", "apps=...").
        /// </summary>
        public const string m_fltDtmTicks = "datetime";
        public const string m_fltApps = "apps";
    }
}
